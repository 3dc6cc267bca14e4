/*
 * Stores messages received from dispatch and messages sent to dispatch in one table and answers
 * the queries built on it. Incoming messages are inserted unread, with the signature requirement
 * taken from the packet body. Outgoing ones are inserted already read, with no signature
 * requirement and an IRTID of -1. The queries return unsigned messages that need a signature,
 * newest first, and all messages, oldest first. Other methods mark incoming messages that need no
 * signature as read, and count all rows or unread rows by fetching their IDs and counting the
 * list.
 */
namespace RALLAREX.OBRORO.Core.Services.Data
{
    using RALLAREX.OBRORO.Core.Models.DB;
    using RALLAREX.OBRORO.Core.Models.Packets;
    using RALLAREX.OBRORO.Core.Services.DB;
    using System;
    using System.Collections.Generic;

    public class MessageTable : BaseDatabaseTableWithSQLBusyHandling<MessageItem>
    {
        private const string TABLE_NAME = "Messages";

        /// <summary>
        /// Adds an index on IRTID when the table's indexes are created.
        /// </summary>
        internal override void CreateIndexes()
        {
            Connection.CreateIndex(TableName, "IRTID");
        }

        public override string TableName
        {
            get { return TABLE_NAME; }
        }

        public MessageItem AddMessageFromDispatchToTable(IncomingMessageToDriver msg)
        {
            var message = new MessageItem();
            // LocalPacketId takes the envelope's IRTPacketID and IRTID takes its PacketID, which
            // differs from outgoing messages, where LocalPacketId holds the envelope PacketID.
            message.LocalPacketId = msg.Envelope.IRTPacketID;
            message.IRTID = msg.Envelope.PacketID;
            message.IsFromDispatch = true;
            // The local time is when this device stored the message, not a time from the packet;
            // the booked time comes from the body.
            message.ObroroLocalTimeUTC = DateTime.UtcNow;
            message.Message = msg.Body.Message;
            message.MessageBookedTime = msg.Body.MsgBookedTimeUTC;
            message.ReadFlag = false;
            message.SignRequiredFlag = msg.Body.AcknowledgementRequired;
            message.SignSentFlag = false;

            Insert(message);
            return message;
        }

        public MessageItem AddMessageToDispatchToTable(MessageToDispatch msg)
        {
            var message = new MessageItem();
            message.LocalPacketId = msg.Envelope.PacketID;
            // Outgoing rows get -1 in IRTID instead of a packet value.
            message.IRTID = -1;
            message.IsFromDispatch = false;
            message.ObroroLocalTimeUTC = msg.Envelope.LocalTimeUTC;
            message.Message = msg.Body.Message;
            message.MessageBookedTime = msg.Envelope.LocalTimeUTC;
            // Outgoing messages are stored as read, so they never add to UnReadMessageCount.
            message.ReadFlag = true;
            message.SignRequiredFlag = false;
            message.SignSentFlag = false;

            Insert(message);
            return message;
        }

        public List<MessageItem> GetMessagesNotAcknowledged()
        {
            // Selects rows from dispatch that need a signature and have none sent yet, newest
            // first.
            string queryString = $"SELECT * FROM {TableName} WHERE SignRequiredFlag = 1 AND SignSentFlag = 0 AND IsFromDispatch = 1 ORDER BY ObroroLocalTimeUTC DESC";
            return Query<MessageItem>(queryString);
        }

        public List<MessageItem> GetMessages()
        {
            string queryString = $"SELECT * FROM {TableName} ORDER BY ObroroLocalTimeUTC ASC";
            return Query<MessageItem>(queryString);
        }

        public void SetAllToReadStatus()
        {
            // Messages that need a signature are not touched, so they keep counting in
            // UnReadMessageCount until something else sets their ReadFlag.
            string queryString = $"UPDATE {TableName} SET ReadFlag = 1 WHERE SignRequiredFlag = 0 AND IsFromDispatch = 1";
            Query<MessageItem>(queryString);
        }

        public int MessageCount
        {
            get
            {
                string queryString = $"SELECT ID FROM {TableName}";
                // Loads one row per message and counts them in memory; an empty table gives 0.
                return Query<MessageItem>(queryString).Count;
            }
        }

        public int UnReadMessageCount
        {
            get
            {
                string queryString = $"SELECT ID FROM {TableName} WHERE ReadFlag = 0";
                // Counts every row whose ReadFlag is 0, whatever its direction.
                return Query<MessageItem>(queryString).Count;
            }
        }
    }
}
