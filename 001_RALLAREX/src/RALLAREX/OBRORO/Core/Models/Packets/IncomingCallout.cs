/*
 * Response packet whose body is an IncomingCalloutBody; it adds nothing to its base.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Body.Responses;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class IncomingCallout : ResponsePacketBase<IncomingCalloutBody>
    {
 
        public IncomingCallout()
        {
        }
    }
}
