/*
 * Declares message types passed between parts of the app. Most carry no data and signal an event
 * by their type alone. Others carry an active flag, an enabled flag, a stop ID with the time it
 * was entered, or a state-change response. StateChangeResponseReceived derives from
 * ProcessableMessage instead of MessageBase.
 */
namespace RALLAREX.OBRORO.Core.Services.Messaging.Messages
{
    using System;
    using RALLAREX.OBRORO.Core.Models.Packets;

    public class AppResumedMessage : MessageBase
    {
    }

    public class CallOfferAcceptedMessage : MessageBase
    {
    }

    public class CallOfferActiveMessage : MessageBase
    {
        public bool IsActive { get; set; }
    }

    public class CovidCleaningDismissedMessage : MessageBase
    {
    }

    public class GeofenceEnteredMessage : MessageBase
    {
        public int VehicleTripStopId { get; set; }

        public DateTime EnteredDateUtc { get; set; }
    }

    public class NavigateToActiveStopMessage : MessageBase
    {
    }

    public class StateChangeResponseReceived : ProcessableMessage
    {
        public StateChangeResponse StateChangeResponse { get; set; }
    }

    public class SetNotPostedEnabledMessage : MessageBase
    {
        public bool SetNotPostedEnabled { get; set; }
    }

    public class TripStopsPageLoadedMessage : MessageBase
    {
    }
}
