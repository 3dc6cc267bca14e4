/*
 * A message that carries one incoming call offer, stamped by its base with the UTC time it was
 * created.
 */
using RALLAREX.OBRORO.Core.Models.Packets;

namespace RALLAREX.OBRORO.Core.Services.Messaging
{
    public class CallOfferReceivedMessage : MessageBase
    {
        public IncomingCallOffer CallOffer { get; set; }
    }
}
