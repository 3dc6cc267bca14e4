/*
 * Describes the synchronous admission check sent to /AdmissionControl/CheckObroroAdmission, whose
 * body carries device and app details.
 */
using System.Net.Http;
using SymeFen.Core;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class AdmissionControlRequestPacket : RequestPacketBase<AdmissionControlRequestBody>
    {
        private const string URI_PART = "/AdmissionControl/CheckObroroAdmission";

        public AdmissionControlRequestPacket()
        {
            // Replaces the tick count the envelope took from RallarexDeviceInfo with zero, so this
            // packet's TickCount header is sent as "0".
            Envelope.TickCount = 0;
        }

        internal override string UriPart { get { return URI_PART; } }
        internal override PacketPriority PacketPriority { get { return PacketPriority.Synchronous; } }
        internal override PacketType PacketType { get { return PacketType.AdmissionControlRequest; } }
    }
}
