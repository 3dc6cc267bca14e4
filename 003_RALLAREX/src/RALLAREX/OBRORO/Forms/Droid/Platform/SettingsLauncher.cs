/*
 * Opens the system location-source settings from MainActivity. Instance is used without a null
 * check, so the activity must already exist. CanOpenLocationSettings always reports true.
 */
using Android.Content;
using Android.Locations;
using AndroidX.AppCompat.App;
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.ViewModels;
using Android.Provider;
using RALLAREX.OBRORO.Forms.Droid;
using SymeFen.Core.Interfaces;
using Android.OS;

namespace RALLAREX.OBRORO.Forms.Droid.Platform
{
	public class SettingsLauncher : ISettingsLauncher
	{
		public void OpenLocationSettings()
		{
                var settingsLaunchIntent = new Intent(Settings.ActionLocationSourceSettings);
                settingsLaunchIntent.SetFlags(ActivityFlags.ClearTop);
                settingsLaunchIntent.AddFlags(ActivityFlags.NewTask);
                MainActivity.Instance.StartActivity(settingsLaunchIntent);
                // Finishes any activity that MainActivity started for a result with request code
                // 1021.
                MainActivity.Instance.FinishActivity(1021);
            }

		public bool CanOpenLocationSettings => CanLaunchLocationSettings();

		public bool CanLaunchLocationSettings()
		{
			return true;
		}

	}
}
