/*
 * Numbers packet kinds implicitly and in sequence, so adding or reordering members shifts every
 * later value wherever these numbers are stored or sent.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public enum PacketType
    {
        //should always be 0 so that
        //in the response packet it won't
        //trigger an empty response
        ACK,

        /// <summary>
        /// Counting on from ACK, AdmissionControlRequest is 1 and CheckForMessage is 24.
        /// </summary>
        AdmissionControlRequest,
        AdmissionControlResponse,
        CallInformation,
        CallOffer,
        CallOfferResponse,
        CalloutRequest,
        CalloutResponse,
        ChangePINRequest,
        ChangePINResponse,
        ExceptionReport,

        SigninRequest,
        SigninResponse,
        MessageToDispatch,
        MessageToDriver,
        MessageToDriverResponse,
        NoLoadRequest,
        NoLoadResponse,
        PassengerTripStopEvent,
        PushApplicationSettings,
        PushStateChange,
        StateChangeRequest,
        StateChangeResponse,
        VehicleTripStopEvent,
        NoMessage,
        CheckForMessage
    }
}
