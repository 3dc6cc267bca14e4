/*
 * Defines fixed text for alert titles (new call offer, dispatch message, no-show request) and for
 * the ongoing background notification, with one message for the signed-in state and one for
 * signed-out.
 */
using System.Linq;

namespace RALLAREX.OBRORO.Core.Platform
{
    public class AlertActionConstants
    {
        public const string NEW_CALL_OFFER = "New Call Offer";
        public const string MESSAGE_FROM_DISPATCH = "Message from Dispatch";
        public const string APP_RUNNING_IN_BACKGROUND_NOTIFICATION_MESSAGE_SIGNED_IN = @"Currently signed in.";
        public const string APP_RUNNING_IN_BACKGROUND_NOTIFICATION_MESSAGE_SIGNED_OUT = @"Currently signed out.";
        public const string NO_SHOW_REQUEST = "No Show Request";

    }
}
