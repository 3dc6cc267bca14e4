/*
 * Answer to a call offer; Accept is the default, 0.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public enum CallOfferResponseType
    {
        Accept,
        Decline
    }
}
