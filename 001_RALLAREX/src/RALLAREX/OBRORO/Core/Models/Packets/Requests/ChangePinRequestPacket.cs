/*
 * Change-PIN request sent synchronously to /ChangeDriverPin with a ChangePinRequestBody. The base
 * constructor reads the type and priority set here into the packet metadata.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Body.Requests;

namespace RALLAREX.OBRORO.Core.Models.Packets.Requests
{
    public class ChangePinRequestPacket : RequestPacketBase<ChangePinRequestBody>
    {
        private const string URI_PART = "/ChangeDriverPin";

        public ChangePinRequestPacket()
        {
        }

        internal override string UriPart
        {
            get
            {
                return URI_PART;
            }
        }

        /// <summary>
        /// Marked Synchronous like the sign-in and state-change requests.
        /// </summary>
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
                return PacketType.ChangePINRequest;
            }
        }

    }
}
