/*
 * Category of a message sent to dispatch; DRIVER is value 0.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public enum MessageToDispatchType
    {
        DRIVER,
        RTT,
        INCIDENT
    }
}
