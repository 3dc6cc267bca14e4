/*
 * Describes the high-priority no-load request posted to /RequestNoLoad for the passenger trip stop
 * identified in its body.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class NoLoadRequestPacket : RequestPacketBase<NoLoadRequestBody>
    {
        private const string URI_PART = "/RequestNoLoad";

        public NoLoadRequestPacket()
        {
        }

        internal override string UriPart { get { return URI_PART; } }
        internal override PacketPriority PacketPriority { get { return PacketPriority.High; } }
        internal override PacketType PacketType { get { return PacketType.NoLoadRequest; } }
    }
}
