/*
 * Describes a driver-to-dispatch text message posted to /SendMsg at normal priority, plus a
 * variant that sends the same message synchronously.
 */
using System.Net.Http;
using SymeFen.Core;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class MessageToDispatch : RequestPacketBase<MessageToDispatchBody>
    {
        private const string URI_PART = "/SendMsg";

        public MessageToDispatch()
        {
        }

        internal override string UriPart { get { return URI_PART; } }
        internal override PacketPriority PacketPriority { get { return PacketPriority.Normal; } }
        internal override PacketType PacketType { get { return PacketType.MessageToDispatch; } }
    }

    /// <summary>
    /// Differs only in priority; the URI, packet type and body are inherited unchanged.
    /// </summary>
    public class MessageToDispatchSynchronous : MessageToDispatch
    {
        internal override PacketPriority PacketPriority { get { return PacketPriority.Synchronous; } }
    }
}
