/*
 * Describes the high-priority callout request posted to /RequestCallOut, whose body names the
 * passenger trip stop by its ID.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class CalloutRequestPacket : RequestPacketBase<CalloutRequestBody>
    {
        private const string URI_PART = "/RequestCallOut";

        public CalloutRequestPacket()
        {
        }

        internal override string UriPart { get { return URI_PART; } }
        internal override PacketPriority PacketPriority { get { return PacketPriority.High; } }
        internal override PacketType PacketType { get { return PacketType.CalloutRequest; } }
    }
}
