/*
 * Creates the app's two notification channels and builds notifications that reopen MainActivity
 * when tapped. The helper wraps a Context, so the foreground service passes itself and the local
 * notification service passes the application context. AppIsRunningService and
 * LocalNotificationsServiceAndroid call CreateChannels every time before building, because on API
 * 26+ a notification posted to a channel that doesn't exist is not shown. The summary notification
 * is ongoing and low importance. The default notification is high priority and uses the default
 * sound, vibration and lights.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using RALLAREX.OBRORO.Droid.Services;
using AndroidX.Core.App;
using AndroidXNotification = AndroidX.Core.App.NotificationCompat;
using Rg.Plugins.Popup.Services;

namespace RALLAREX.OBRORO.Droid.Platform
{
    public class RBNotificationHelper : ContextWrapper
    {

        /// <summary>
        /// Channel ids. The default channel is high importance and carries alerts; the summary
        /// channel is low importance and carries the persistent running notice.
        /// </summary>
        public const string DEFAULT_CHANNEL = "rallarex.obroro.droid.default";
        public const string SUMMARY_CHANNEL = "rallarex.obroro.droid.summary";


        private NotificationManager _NotificationManager = null;
        /// <summary>
        /// Fetched from the application context on first use and then cached.
        /// </summary>
        private NotificationManager NotificationManager
        {
            get
            {
                if (_NotificationManager == null)
                {
                    _NotificationManager = (NotificationManager)ApplicationContext.GetSystemService(NotificationService);
                }

                return _NotificationManager;
            }
        }

        public RBNotificationHelper(Context context)
            : base(context)
        {
        }

        public void CreateChannels()
        {

            // Channels exist only from API 26; on earlier systems the builder ignores the channel
            // id. Creating a channel whose id already exists does not reset its importance, so the
            // repeated calls are harmless.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                string name = Application.Context.GetString(Resource.String.action_channel_name);
                NotificationChannel channel = new NotificationChannel(DEFAULT_CHANNEL, name, NotificationImportance.High);
                channel.LockscreenVisibility = NotificationVisibility.Public;
                NotificationManager.CreateNotificationChannel(channel);

                string name2 = Application.Context.GetString(Resource.String.notification);
                NotificationChannel channel2 = new NotificationChannel(SUMMARY_CHANNEL, name2, NotificationImportance.Low);
                channel2.LockscreenVisibility = NotificationVisibility.Public;
                NotificationManager.CreateNotificationChannel(channel2);
            }
        }

        public Notification BuildSummaryNotification(string title, string text)
        {
            // SingleTop brings back the existing MainActivity instead of stacking a new one. The
            // APP_RUNNING_IN_BACKGROUND request code keeps this PendingIntent apart from the alert
            // ones. Immutable is required for apps targeting API 31 and later.
            Intent buttonsIntent = new Intent(this, typeof(RALLAREX.OBRORO.Forms.Droid.MainActivity));
            buttonsIntent.SetFlags(ActivityFlags.SingleTop);
            PendingIntent buttonsPendingIntent = PendingIntent.GetActivity(this, LocalNotificationServiceIdentifiers.APP_RUNNING_IN_BACKGROUND_NOTIFICATION_ID, buttonsIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            // Being ongoing keeps the notice from being swiped away while the foreground service
            // runs.
            return new AndroidXNotification.Builder(this, SUMMARY_CHANNEL)
                .SetAutoCancel(true)
                .SetOngoing(true)
                .SetContentTitle(title)
                .SetContentText(text)
                .SetColor(GetColor(Resource.Color.pink))
                .SetSmallIcon(Resource.Mipmap.ic_launcher_round)
                .SetContentIntent(buttonsPendingIntent)
                .Build();
        }

        public Notification BuildDefaultNotification(string title, string text, int requestCode, string action)
        {

            Intent buttonsIntent = new Intent(this, typeof(RALLAREX.OBRORO.Forms.Droid.MainActivity));
            buttonsIntent.AddFlags(ActivityFlags.SingleTop);
            // The action carries the alert name into MainActivity. An alert with the same request
            // code and action reuses the existing PendingIntent, and UpdateCurrent refreshes it.
            buttonsIntent.SetAction(action);
            PendingIntent buttonsPendingIntent = PendingIntent.GetActivity(this, requestCode, buttonsIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            // PriorityMax and DefaultAll set how the notification alerts on systems before API 26,
            // where channel importance doesn't apply.
            return new AndroidXNotification.Builder(this, DEFAULT_CHANNEL)
                .SetAutoCancel(true)
                .SetOngoing(false)
                .SetContentIntent(buttonsPendingIntent)
                .SetContentTitle(title)
                .SetContentText(text)
                .SetColor(Resource.Color.pink)
                .SetSmallIcon(Resource.Mipmap.ic_launcher_round)
                .SetPriority(NotificationCompat.PriorityMax)
                .SetDefaults(NotificationCompat.DefaultAll)
                .Build();
        }
    }
}
