/*
 * Response packet whose body is an IncomingCallOfferBody; it adds nothing to its base.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Body.Responses;


namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class IncomingCallOffer : ResponsePacketBase<IncomingCallOfferBody>
    {

        public IncomingCallOffer()
        {
        }
    }
}
