/*
 * Derives a starting packet ID from the whole seconds that have passed since a fixed reference
 * date, cast to int.
 */
using System;

namespace RALLAREX.OBRORO.Core.Services.Helpers
{
    public static class PacketIDHelper
    {
        public static int GetInitialPacketID()
        {
            var initialDateTime = new DateTime(2015, 7, 12);
            var tmpPacketID = DateTime.UtcNow - initialDateTime;
            var tmpPacketID2 = new TimeSpan(tmpPacketID.Ticks);
            // The int cast drops the fractional part of the seconds.
            return (int)tmpPacketID2.TotalSeconds;
        }
    }
}
