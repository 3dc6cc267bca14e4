/*
 * Starts service type T, optionally with an action set on the intent. From API 26 (Oreo) on it
 * uses StartForegroundService, which older systems lack, and plain StartService before that.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace RALLAREX.OBRORO.Droid.Platform
{
	public static class AppCompatHelper
	{
		public static void StartForegroundServiceCompat<T>(Context context, string action = null) where T : Service
		{
			Intent intent = new Intent(context, typeof(T));
			if (action != null)
				intent.SetAction(action);
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
				context.StartForegroundService(intent);
			else
				context.StartService(intent);
		}
	}
}
