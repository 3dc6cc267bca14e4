/*
 * Describes the normal-priority passenger trip stop event posted to /ProcessPtsEvent, whose body
 * names the stop, the event and any client custom fields.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class PassengerTripStopEventPacket : RequestPacketBase<PassengerTripStopEventBody>
    {
        private const string URI_PART = "/ProcessPtsEvent";

        public PassengerTripStopEventPacket()
        {
        }

        internal override string UriPart { get { return URI_PART; } }
        internal override PacketPriority PacketPriority { get { return PacketPriority.Normal; } }
        internal override PacketType PacketType { get { return PacketType.PassengerTripStopEvent; } }
    }
}
