/*
 * Vehicle trip stop event request sent to /ProcessVtsEvent with a VehicleTripStopEventBody. The
 * base constructor copies the type and priority into the metadata.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Body.Requests;


namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class VehicleTripStopEventPacket : RequestPacketBase<VehicleTripStopEventBody>
    {
        private const string URI_PART = "/ProcessVtsEvent";

        public VehicleTripStopEventPacket()
        {
        }

        internal override string UriPart
        {
            get
            {
                return URI_PART;
            }
        }

        internal override PacketPriority PacketPriority
        {
            get
            {
                // Uses Normal priority, unlike the Synchronous sign-in, change-PIN and
                // state-change requests.
                return PacketPriority.Normal;
            }
        }

        internal override PacketType PacketType
        {
            get
            {
                return PacketType.VehicleTripStopEvent;
            }
        }
    }
}
