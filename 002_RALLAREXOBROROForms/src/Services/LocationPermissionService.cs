/*
 * Checks and requests the Always location permission with Xamarin.Essentials and, when location is
 * off or the permission is refused, shows a platform-specific dialog pointing to the right
 * settings screen. Dialogs come from the IMDDDialogService and the settings launcher resolved from
 * SimpleIoc, so both must be registered before these methods run.
 */
using RALLAREX.OBRORO.Core.Core.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Services
{
    public class LocationPermissionService : ILocationPermissionService
    {
        public async Task AskToTurnLocationServicesOn()
        {
            var title = "Location Not Enabled";
            var message = "";

            if (Device.RuntimePlatform == Device.Android)
            {
                message = "The Driver app will not function with location services turned off. Please turn on location services by going to Settings > Location.";
            }
            else
            {
                message = "The Driver app will not function with location services turned off. Please turn on location services by going to Settings > Privacy > Location Services.";
            }

            var settingsLauncher = SimpleIoc.Default.GetInstance<ISettingsLauncher>();

            // Offers a Settings/Cancel choice only when the launcher can open location settings;
            // otherwise the user gets a one-button notice.
            if (settingsLauncher.CanOpenLocationSettings)
            {
                // The two-button ShowMessage returns true for the right-hand Settings button.
                if (await SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowMessage(message, title, "Settings", "Cancel", null))
                {
                    settingsLauncher.OpenLocationSettings();
                }
            }
            else
            {
                await SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowMessage(message, title, "OK", null);
            }
        }

        public async Task<bool> EnsureLocationAlwaysOn()
        {

            // Skips the system prompt when the permission is already Granted.
            if (await IsLocationAlwaysOnEnabled())
            {
                return true;
            }

            var request = await RequestLocationAlwaysOn();

            // After a refusal the two branches differ only in the settings route they describe;
            // choosing Settings opens this app's settings page.
            if (!request)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (await SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowMessage("Please go to Settings > Apps & Notifications > " + AppInfo.Name + " > Permissions > Location > Allow all the time",
                      "Always On Location Required", "Settings", "Cancel", null))
                    {
                        AppInfo.ShowSettingsUI();
                    }
                }
                else
                {
                    if (await SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowMessage("Please go to Settings > " + AppInfo.Name + " > Location > Always",
                      "Always On Location Required", "Settings", "Cancel", null))
                    {
                        AppInfo.ShowSettingsUI();
                    }
                }
                
                
            }

            // Returns the request result, so it stays false even if the user then grants the
            // permission in Settings; callers must check again later.
            return request;
        }

        public async Task<bool> IsLocationAlwaysOnEnabled()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();

            // Any status other than Granted, such as Denied or Unknown, counts as not enabled.
            return status == PermissionStatus.Granted;
        }

        public async Task<bool> RequestLocationAlwaysOn()
        {
            var status = await Permissions.RequestAsync<Permissions.LocationAlways>();

            return status == PermissionStatus.Granted;
        }
    }
}
