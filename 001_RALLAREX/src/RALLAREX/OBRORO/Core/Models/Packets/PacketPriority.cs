namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public enum PacketPriority
    {
        Low,
        Normal,
        High,
        /// <summary>
        /// Wait for this packet to send before
        /// any and all other packets
        /// </summary>
        Synchronous
    }
}
