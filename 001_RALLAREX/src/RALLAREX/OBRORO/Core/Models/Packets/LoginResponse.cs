/*
 * Response packet that uses the plain ResponseBody; it adds nothing to its base.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Body.Responses;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class LoginResponse : ResponsePacketBase<ResponseBody>
    {

        public LoginResponse()
        {
        }
    }
}
