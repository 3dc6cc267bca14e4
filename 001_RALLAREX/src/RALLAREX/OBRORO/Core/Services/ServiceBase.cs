/*
 * Base for services that gives each one cached access, resolved lazily from SimpleIoc, to logging,
 * analytics, the core database, app settings and messaging. It also provides a LastApiException
 * slot that derived services fill after failed calls.
 */
using RALLAREX.OBRORO.Core.Core;
using RALLAREX.OBRORO.Core.Services.Messaging;
using GalaSoft.MvvmLight.Ioc;
using Symefen.Mobile.Analytics;
using SymeFen.Core;
using SymeFen.Core.Interfaces;

namespace RALLAREX.OBRORO.Core.Services
{
    public abstract class ServiceBase
    {
        private ILogManager _logManager;
        private IAnalyticsService _analyticsService;
        private CoreDatabaseService _CoreDatabaseService;
        private RallarexAppSettingsManager _AppSettingsManager;
        private MessagingService _MessagingService;

        /// <summary>
        /// The setter is internal, so only this assembly can set it. PostPacketService.SendPacket
        /// and StateChangeService.ChangeToState reset it to null at the start of each call.
        /// </summary>
        public ApiException LastApiException { get; internal set; }

        internal ILogManager LogManager
        {
            get
            {
                return _logManager ?? (_logManager = SimpleIoc.Default.GetInstance<ILogManager>());
            }
        }

        internal IAnalyticsService AnalyticsService
        {
            get
            {
                return _analyticsService ?? (_analyticsService = SimpleIoc.Default.GetInstance<IAnalyticsService>());
            }
        }

        public CoreDatabaseService DatabaseService => _CoreDatabaseService ?? (_CoreDatabaseService = SimpleIoc.Default.GetInstance<CoreDatabaseService>());

        public RallarexAppSettingsManager AppSettings => _AppSettingsManager ?? (_AppSettingsManager = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>());

        internal MessagingService MessagingService => _MessagingService ?? (_MessagingService = SimpleIoc.Default.GetInstance<MessagingService>());
    }
}
