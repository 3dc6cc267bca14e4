/*
 * Response packet whose body is an AdmissionControlResponseBody; it adds nothing to its base.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Body.Responses;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class AdmissionControlResponse : ResponsePacketBase<AdmissionControlResponseBody>
    {
        public AdmissionControlResponse()
        {
        }
    }
}
