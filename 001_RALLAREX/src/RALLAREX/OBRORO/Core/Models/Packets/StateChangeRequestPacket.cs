/*
 * State-change request sent synchronously to /RequestStateChange with a StateChangeRequestBody.
 * The base constructor copies the type and priority from these overrides into the packet metadata
 * when the packet is built.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Body.Requests;
using RALLAREX.OBRORO.Core.Models.Packets.Requests;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class StateChangeRequestPacket : RequestPacketBase<StateChangeRequestBody>
    {
        private const string URI_PART = "/RequestStateChange";

        public StateChangeRequestPacket()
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
                return PacketPriority.Synchronous;
            }
        }

        internal override PacketType PacketType
        {
            get
            {
                return PacketType.StateChangeRequest;
            }
        }

    }
}
