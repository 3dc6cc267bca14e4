/*
 * Fixed notification ids, also used as PendingIntent request codes, so each kind of notification
 * replaces its own earlier one.
 */
namespace RALLAREX.OBRORO.Droid.Platform
{
    public class LocalNotificationServiceIdentifiers
    {
        public const int NEW_CALL_OFFER_NOTIFICATION_ID = 1001;
        public const int MESSAGE_FROM_DISPATCH_NOTIFICATION_ID = 1002;
        public const int APP_RUNNING_IN_BACKGROUND_NOTIFICATION_ID = 1003;
    }
}
