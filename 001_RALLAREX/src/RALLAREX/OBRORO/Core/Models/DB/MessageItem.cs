/*
 * SQLite row for a driver message in the Messages table. It holds the message text, its
 * timestamps, who sent it, and flags for signing and reading.
 */
using SQLite;
using System;

namespace RALLAREX.OBRORO.Core.Models.DB
{
    [Table("Messages")]
    public class MessageItem
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public DateTime ObroroLocalTimeUTC { get; set; }

        /// <summary>
        /// This property is not stored in the table; it is converted from the stored UTC value to
        /// local time each time it is read.
        /// </summary>
        [Ignore]
        public DateTime ObroroLocalTime { get { return ObroroLocalTimeUTC.ToLocalTime(); } }

        public DateTime MessageBookedTime { get; set; }

        public int LocalPacketId { get; set; }

        public int IRTID { get; set; }

        public string Message { get; set; }

        public bool IsFromDispatch { get; set; }

        public bool SignRequiredFlag { get; set; }

        public bool SignSentFlag { get; set; }

        public bool ReadFlag { get; set; }
    }

}
