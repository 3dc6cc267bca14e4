/*
 * Describes the normal-priority poll posted to /CheckForPacket; its body has no fields and
 * serializes as an empty JSON object.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class IncomingPacket : RequestPacketBase<IncomingPacketBody>
    {
        private const string URI_PART = "/CheckForPacket";

        public IncomingPacket()
        {
        }

        internal override string UriPart { get { return URI_PART; } }
        internal override PacketPriority PacketPriority { get { return PacketPriority.Normal; } }
        internal override PacketType PacketType { get { return PacketType.CheckForMessage; } }
    }
}
