/*
 * A location-type foreground service that keeps the app process alive behind a persistent
 * notification. Each start command recreates the channels, builds the summary notification and
 * promotes the service under the running-in-background id. Sticky asks Android to recreate the
 * service after it is killed, and OnBind returning null means it cannot be bound.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidXNotification = AndroidX.Core.App.NotificationCompat;
using RALLAREX.OBRORO.Droid.Platform;

namespace RALLAREX.OBRORO.Droid.Services
{
    [Service(ForegroundServiceType = ForegroundService.TypeLocation)]
    public class AppIsRunningService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            RBNotificationHelper notificationHelper = new RBNotificationHelper(this);
            notificationHelper.CreateChannels();
            var notification = notificationHelper.BuildSummaryNotification("LanvaTo Driver Application", "Driver application is running.");

            this.StartForeground(LocalNotificationServiceIdentifiers.APP_RUNNING_IN_BACKGROUND_NOTIFICATION_ID, notification);
            return StartCommandResult.Sticky;
        }
    }
}
