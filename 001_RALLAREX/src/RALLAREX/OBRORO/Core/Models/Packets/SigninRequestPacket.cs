/*
 * Sign-in request sent synchronously to /Signin with a SigninRequestBody. The base constructor
 * copies the type and priority from these overrides into the metadata when the packet is built.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Body.Requests;
using RALLAREX.OBRORO.Core.Models.Packets.Requests;



namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class SigninRequestPacket : RequestPacketBase<SigninRequestBody>
    {
        private const string URI_PART = "/Signin";

        public SigninRequestPacket()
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
                return PacketType.SigninRequest;
            }
        }

    }
}
