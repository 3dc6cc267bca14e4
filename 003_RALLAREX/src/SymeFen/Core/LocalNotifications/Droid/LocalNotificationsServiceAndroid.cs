/*
 * Shows or schedules local notifications only while the app is in the background; in the
 * foreground it just plays the sound. All of the work runs on the main thread through IDispatcher.
 * Notifications are built with RBNotificationHelper, and the alert title maps to a fixed id that
 * serves as both notification id and request code, so repeated alerts of one kind replace each
 * other. Delayed alerts go to AlarmManager, which later fires NotificationPublisher to post the
 * prepared notification.
 */
using Android.App;
using Android.Content;
using Android.OS;
using RALLAREX.OBRORO.Core.Core.Services;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Droid.Platform;
using AndroidXNotification = AndroidX.Core.App.NotificationCompat;
using GalaSoft.MvvmLight.Ioc;
using SymeFen.Core.Interfaces;

namespace SymeFen.Core.LocalNotifications.Droid
{
    public class LocalNotificationsServiceAndroid : LocalNotificationsServiceBase
    {
        public const string DEFAULT_CHANNEL = "rallarex.obroro.driod.default";

        private NotificationManager _NotificationManager = null;
        private NotificationManager NotificationManager
        {
            get
            {
                if (_NotificationManager == null)
                {
                    _NotificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
                }

                return _NotificationManager;
            }
        }
        public override void ShowLocalNotification(string alertAction, string alertBody, int timeToShowInSeconds, string soundName = null)
        {
            // From a background thread this work is posted, and the method returns before the
            // background check or sound happens.
            SimpleIoc.Default.GetInstance<IDispatcher>().InvokeOnMainThread(() =>
            {
                if (SymeFen.App.IsAppInBackground)
                {
                    if (Application.Context != null)
                    {
                        RBNotificationHelper notificationHelper = new RBNotificationHelper(Application.Context);
                        notificationHelper.CreateChannels();


                        // alertAction serves as both the title and the intent action that
                        // MainActivity receives.
                        var n = notificationHelper.BuildDefaultNotification(alertAction, alertBody, AlertActionToNotificationId(alertAction), alertAction);

                        // This notification is shown immediately.
                        if (timeToShowInSeconds <= 0)
                        {
                            // Posting with the same id as an earlier alert of the same kind
                            // replaces that alert instead of stacking a second one.
                            NotificationManager.Notify(AlertActionToNotificationId(alertAction), n);

                            if (soundName != null)
                                SoundService.PlaySound(soundName, true);
                        }
                        else
                        {
                            // This notification is scheduled to show in the time specified.
                            Application.Context.RegisterReceiver(new NotificationPublisher(), new IntentFilter(NotificationPublisher.NOFICIATION_RECEIVED));

                            // The prepared Notification is parcelled into the extras together with
                            // its id, so the receiver needs nothing else to post it.
                            Intent notificationIntent = new Intent(Application.Context, typeof(NotificationPublisher));
                            notificationIntent.PutExtra(NotificationPublisher.NOTIFICATION_ID, AlertActionToNotificationId(alertAction));
                            notificationIntent.PutExtra(NotificationPublisher.NOTIFICATION, n);

                            // With the alert id as request code, scheduling the same kind again
                            // matches this PendingIntent, and UpdateCurrent refreshes its extras.
                            // Setting an alarm with a matching PendingIntent replaces the earlier
                            // alarm.
                            PendingIntent pendingIntent = PendingIntent.GetBroadcast(Application.Context, AlertActionToNotificationId(alertAction), notificationIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);


                            AlarmManager alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
                            // ElapsedRealtimeWakeup counts time since boot, including sleep, and
                            // wakes the device. For example, 30 seconds fires at now + 30000 ms.
                            // Set is inexact from API 19, so delivery may be delayed.
                            alarmManager.Set(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + (timeToShowInSeconds * 1000), pendingIntent);
                        }
                    }
                }
                else
                {
                    // In foreground, just play the notification sound and let it ride out.
                    if (soundName != null)
                        SoundService.PlaySound(soundName, true);
                }
            });
        }

        /// <summary>
        /// Posts immediately with no sound.
        /// </summary>
        public override void ShowLocalNotification(string alertAction, string alertBody)
        {
            ShowLocalNotification(alertAction, alertBody, 0, null);
        }

        /// <summary>
        /// Matches titles exactly and case-sensitively. "New Call Offer" gives 1001, while "new
        /// call offer", null or an empty string give 1000. Both signed-in and signed-out titles map
        /// to 1003, the same id the foreground service uses for its notification.
        /// </summary>
        private int AlertActionToNotificationId(string alertAction)
        {
            if (string.IsNullOrEmpty(alertAction) == false)
            {
                switch (alertAction)
                {
                    case "New Call Offer":
                        {
                            return LocalNotificationServiceIdentifiers.NEW_CALL_OFFER_NOTIFICATION_ID;
                        }

                    case "Message from Dispatch":
                        {
                            return LocalNotificationServiceIdentifiers.MESSAGE_FROM_DISPATCH_NOTIFICATION_ID;
                        }

                    case "Currently signed in.":
                    case "Currently signed out.":
                        {
                            return LocalNotificationServiceIdentifiers.APP_RUNNING_IN_BACKGROUND_NOTIFICATION_ID;
                        }
                }
            }

            // Every unknown title shares this id, so such alerts replace each other.
            return 1000;
        }
    }
}
