/*
 * Describes the low-priority exception report posted to /LogException, carrying exception details,
 * the screen and host names, and the app state in its body.
 */
using System.Net.Http;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class ErrorReportRequestPacket : RequestPacketBase<ErrorReportBody>
    {
        private const string URI_PART = "/LogException";

        public ErrorReportRequestPacket()
        {
        }

        internal override string UriPart { get { return URI_PART; } }
        internal override PacketPriority PacketPriority { get { return PacketPriority.Low; } }
        internal override PacketType PacketType { get { return PacketType.ExceptionReport; } }
    }
}
