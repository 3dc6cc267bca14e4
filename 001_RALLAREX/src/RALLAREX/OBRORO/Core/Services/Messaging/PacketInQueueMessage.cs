/*
 * A message carrying a queue count. PostPacketService sends it with the number of async packets
 * waiting.
 */
using System;

namespace RALLAREX.OBRORO.Core.Services.Messaging
{
    public class PacketInQueueMessage: MessageBase
    {
        public Int32 Count { get; set; }
    }
}
