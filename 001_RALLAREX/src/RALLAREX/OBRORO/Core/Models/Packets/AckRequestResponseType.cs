/*
 * Acknowledgement outcome; ACK is the default value, 0.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public enum AckRequestResponseType
    {
        ACK,
        NACK
    }
}
