/*
 * Stores outgoing request packets as a queue. Each packet is flattened into a SendQueueItem that
 * holds envelope and metadata fields plus a full JSON copy, keyed by the packet ID. The counters
 * split the queue by whether Priority equals the high-priority constant. GetTopItemToSend returns
 * the next item that is not high priority, ordered by lowest Priority and then by ID. An index on
 * Priority backs those filters and that ordering.
 */
using System.Linq;
using RALLAREX.OBRORO.Core.Models.DB;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services.DB;
using Newtonsoft.Json;

namespace RALLAREX.OBRORO.Core.Services.Data
{
    public class SendQueueTable : BaseDatabaseTableWithSQLBusyHandling<SendQueueItem>
    {
        private const string TABLE_NAME = "SendQueue";

        internal override void CreateIndexes()
        {
            // Adds an index on Priority, the column the counters and GetTopItemToSend filter and
            // sort on.
            Connection.CreateIndex(TableName, "Priority");
        }

        public override string TableName
        {
            get { return TABLE_NAME; }
        }

        public SendQueueItem AddPacketToTable<TPacket, TPacketBody>(TPacket packet)
            where TPacket : RequestPacketBase<TPacketBody>
            where TPacketBody : RequestBody
        {
            // The row ID is the envelope's PacketID. Body holds the body's ToString result, while
            // Packet holds the whole packet as JSON, body included.
            var message = new SendQueueItem
            {
                ID = packet.Envelope.PacketID,
                MessageVersion = packet.Metadata.Version,
                MessageType = packet.Metadata.Type,
                Priority = packet.Metadata.Priority,
                LocalTimeUTC = packet.Envelope.LocalTimeUTC,
                Ticks = packet.Envelope.TickCount,
                Latitude = packet.Envelope.Latitude,
                Longitude = packet.Envelope.Longitude,
                GpsLock = packet.Envelope.GPSLock,
                GpsAccuracyMeters = packet.Envelope.GPSAccuracyMeters,
                AdmissionToken = packet.Envelope.AdmissionToken,
                ContextCode = packet.Envelope.ContextCode,
                RetryCount = packet.Envelope.RetryCount,
                Body = packet.Body.ToString(),
                Packet = JsonConvert.SerializeObject(packet),
                UriPart = packet.UriPart
            };

            Insert(message);
            return message;
        }

        public int TotalPacketsInQueue
        {
            get
            {
                string queryString = $"SELECT ID FROM {TableName}";
                return Query<SendQueueItem>(queryString).Count;
            }
        }

        public int TotalAsyncPacketsInQueue
        {
            get
            {
                // Counts rows whose Priority differs from the high-priority value; rows with that
                // value are counted by TotalSyncPacketsInQueue instead.
                string queryString = $"SELECT ID FROM {TableName} WHERE Priority <> {HighPriorityRequestPacket.HIGH_PRIORITY_REQUEST_PACKET_METADATA_PRIORITY}";
                return Query<SendQueueItem>(queryString).Count;
            }
        }

        public int TotalSyncPacketsInQueue
        {
            get
            {
                // SQLite accepts == as equality, so this selects only rows with the high-priority
                // value.
                string queryString = $"SELECT ID FROM {TableName} WHERE Priority == {HighPriorityRequestPacket.HIGH_PRIORITY_REQUEST_PACKET_METADATA_PRIORITY}";
                return Query<SendQueueItem>(queryString).Count;
            }
        }

        public SendQueueItem GetTopItemToSend()
        {
            // Lower Priority values come first and ties go to the lower Id, which matches ID
            // because SQLite column names ignore case. Rows with priority 2 and ID 9, priority 2
            // and ID 4, and priority 3 and ID 1 yield ID 4. Returns null when no row qualifies.
            string queryString = $"SELECT * FROM {TableName} WHERE Priority <> {HighPriorityRequestPacket.HIGH_PRIORITY_REQUEST_PACKET_METADATA_PRIORITY} ORDER BY Priority, Id ASC LIMIT 1";
            return Query<SendQueueItem>(queryString).FirstOrDefault();
        }
    }
}
