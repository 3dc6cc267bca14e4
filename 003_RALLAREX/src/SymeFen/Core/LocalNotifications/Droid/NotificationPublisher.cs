/*
 * Broadcast receiver that the alarm from LocalNotificationsServiceAndroid fires. It reads the
 * prepared Notification and its id from the intent extras and posts it, falling back to id 0 when
 * no id is present. The manifest filter, at the lowest priority, also lets matching action
 * broadcasts reach it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;

namespace SymeFen.Core.LocalNotifications.Droid
{
    [BroadcastReceiver]
    [IntentFilter(new[] { NOFICIATION_RECEIVED }, Priority = -1000)]
    public class NotificationPublisher : BroadcastReceiver
    {
        public const string NOFICIATION_RECEIVED = "StocksUpdated";

        public override void OnReceive(Context context, Intent intent)
        {
            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);

            var notification = (Notification)intent.GetParcelableExtra(NOTIFICATION);
            int id = intent.GetIntExtra(NOTIFICATION_ID, 0);
            notificationManager.Notify(id, notification);
        }


        // Extra keys that LocalNotificationsServiceAndroid writes and OnReceive reads.
        public static string NOTIFICATION_ID = "notification-id";
        public static string NOTIFICATION = "notification";
    }
}
