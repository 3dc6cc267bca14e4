namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public static class HighPriorityRequestPacket
    {
        /// <summary>
        /// The stored priority of packets that are sent at once instead of by the send thread
        /// </summary>
        public const int HIGH_PRIORITY_REQUEST_PACKET_METADATA_PRIORITY = (int)PacketPriority.Synchronous;
    }
}
