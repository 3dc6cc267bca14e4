/*
 * Registers the app's view models and core services in the shared SimpleIoc container. Any type
 * already registered is skipped, so registration can run any number of times without adding
 * anything twice. Creating a ViewModelLocator runs RegisterAll at once. Registrations are lazy
 * except for IncomingPacketProcessorService and ConfigService, which are built during the call.
 * Whatever their constructors resolve must already be registered by the time each of them is
 * created.
 */
using RALLAREX.OBRORO.Core;
using RALLAREX.OBRORO.Core.Core.Services;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Services.Messaging;
using RALLAREX.OBRORO.Core.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using SymeFen.Core.Logging;
using RALLAREX.OBRORO.Core.Services;
using RALLAREX.OBRORO.Core.Services.Helpers;
using Symefen.Mobile.Analytics;

namespace SymeFen
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {

            RegisterAll();

        }
		
		/// <summary>
		/// Public, so it can be called again after construction, and the IsRegistered guards make a
		/// repeat call register nothing new.
		/// </summary>
		public void RegisterAll()
        {

            // Types registered by class alone are resolved from the container as singletons on the
            // first GetInstance call.
            if (!SimpleIoc.Default.IsRegistered<LoginViewModel>())
            {
                SimpleIoc.Default.Register<LoginViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<VehicleTripStopViewModel>())
            {
                SimpleIoc.Default.Register<VehicleTripStopViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<MainViewModel>())
            {
                SimpleIoc.Default.Register<MainViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<MessagesViewModel>())
            {
                SimpleIoc.Default.Register<MessagesViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<CallOfferViewModel>())
            {
                SimpleIoc.Default.Register<CallOfferViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<PassengerTripStopDetailsViewModel>())
            {
                SimpleIoc.Default.Register<PassengerTripStopDetailsViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<ChangePinViewModel>())
            {
                SimpleIoc.Default.Register<ChangePinViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<AdmissionControlService>())
            {
                SimpleIoc.Default.Register<AdmissionControlService>();
            }

            if (!SimpleIoc.Default.IsRegistered<CheckForPacketService>())
            {
                SimpleIoc.Default.Register<CheckForPacketService>();
            }

            if (!SimpleIoc.Default.IsRegistered<PostPacketService>())
            {
                SimpleIoc.Default.Register<PostPacketService>();
            }

            if (!SimpleIoc.Default.IsRegistered<MessagingService>())
            {
                SimpleIoc.Default.Register<MessagingService>();
            }

            if (!SimpleIoc.Default.IsRegistered<StateChangeService>())
            {
                SimpleIoc.Default.Register<StateChangeService>();
            }

            if (!SimpleIoc.Default.IsRegistered<IncomingPacketProcessorService>())
            {
                // Built right now. On a first call this happens before LocationMonitorService,
                // SoundService, ConfigService, PromptPasswordService, ReservedDriverService and
                // CoreDatabaseService are registered.
                SimpleIoc.Default.Register<IncomingPacketProcessorService>(createInstanceImmediately: true);
            }

            if (!SimpleIoc.Default.IsRegistered<LocationMonitorService>())
            {
                SimpleIoc.Default.Register<LocationMonitorService>();
            }

            if (!SimpleIoc.Default.IsRegistered<SoundService>())
            {
                SimpleIoc.Default.Register<SoundService>();
            }

            if (!SimpleIoc.Default.IsRegistered<ConfigService>())
            {
                // Also built right now, after every type above it but before the three types
                // registered below it.
                SimpleIoc.Default.Register<ConfigService>(createInstanceImmediately: true);
            }

            if (!SimpleIoc.Default.IsRegistered<PromptPasswordService>())
            {
                SimpleIoc.Default.Register<PromptPasswordService>();
            }

            if (!SimpleIoc.Default.IsRegistered<ReservedDriverService>())
            {
                SimpleIoc.Default.Register<ReservedDriverService>();
            }

            if (!SimpleIoc.Default.IsRegistered<CoreDatabaseService>())
            {
                // Registered last, after both eager creations above have already run.
                SimpleIoc.Default.Register<CoreDatabaseService>();
            }
        }
    }
}
