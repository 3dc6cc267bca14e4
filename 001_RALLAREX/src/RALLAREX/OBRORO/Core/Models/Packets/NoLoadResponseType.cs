/*
 * Answer to a no-load request, with values fixed explicitly at 0 and 1.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public enum NoLoadResponseType
    {
        Wait = 0,
        Approved = 1,
    }
}
