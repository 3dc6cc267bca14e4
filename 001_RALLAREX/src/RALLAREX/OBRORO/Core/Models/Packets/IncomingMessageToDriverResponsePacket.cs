/*
 * Describes the high-priority reply to a message sent to the driver, posted to /SendMsgResponse
 * with an AckRequestBody and the ID of the message packet being answered.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class IncomingMessageToDriverResponsePacket : RequestPacketBase<AckRequestBody>
    {
        private const string URI_PART = "/SendMsgResponse";

        public IncomingMessageToDriverResponsePacket()
        {
        }

        /// <summary>
        /// Requires Envelope to be an AckRequestEnvelope, or the as-cast gives null and this throws
        /// NullReferenceException.
        /// </summary>
        public void SetIrtPacketId(int id)
        {
            (Envelope as AckRequestEnvelope).IRTPacketID = id;
        }

        internal override RequestEnvelope CreateRequestEnvelope()
        {
            return new AckRequestEnvelope();
        }

        internal override string UriPart { get { return URI_PART; } }
        internal override PacketPriority PacketPriority { get { return PacketPriority.High; } }
        internal override PacketType PacketType { get { return PacketType.MessageToDriverResponse; } }
    }
}
