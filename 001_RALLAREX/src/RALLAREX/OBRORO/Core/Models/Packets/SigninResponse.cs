/*
 * Response packet whose body is a SigninResponseBody; it adds nothing to its base.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Body.Responses;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class SigninResponse : ResponsePacketBase<SigninResponseBody>
    {
        public SigninResponse()
        {
        }
    }
}
