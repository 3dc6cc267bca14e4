/*
 * Base for platform notification services: subclasses supply both ShowLocalNotification overloads,
 * while SoundService is resolved from SimpleIoc on first access and then cached.
 */
using RALLAREX.OBRORO.Core.Services;
using GalaSoft.MvvmLight.Ioc;
using SymeFen.Core.Interfaces;

namespace RALLAREX.OBRORO.Core.Core.Services
{
    public abstract class LocalNotificationsServiceBase : ILocalNotificationsService
    {
        private SoundService _SoundService;

        public SoundService SoundService => _SoundService ?? (_SoundService = SimpleIoc.Default.GetInstance<SoundService>());

        public abstract void ShowLocalNotification(string alertAction, string alertBody);

        public abstract void ShowLocalNotification(string alertAction, string alertBody, int timeToShowInSeconds, string soundName = null);
    }
}
