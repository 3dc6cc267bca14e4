/*
 * SQLite row in the SendQueue table for one outgoing packet. Each row carries the packet's type,
 * priority, timestamps, GPS fix, tokens, retry counters and serialized body, plus the URI part
 * used to send it.
 */
using SQLite;
using System;
using Newtonsoft.Json;
using RALLAREX.OBRORO.Core.Models.Packets;

namespace RALLAREX.OBRORO.Core.Models.DB
{
    [Table("SendQueue")]
    public class SendQueueItem
    {
        /// <summary>
        /// The ID is not auto-incremented, so the caller must assign a unique value before
        /// inserting.
        /// </summary>
        [PrimaryKey]
        public int ID { get; set; }
        public string MessageVersion { get; set; }
        public PacketType MessageType { get; set; }
        public PacketPriority Priority { get; set; }
        public DateTime LocalTimeUTC { get; set; }
        public long Ticks { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool GpsLock { get; set; }
        public double GpsAccuracyMeters { get; set; }
        public string AdmissionToken { get; set; }
        public string ContextCode { get; set; }
        public int RetryCount { get; set; }
        public int DeviceLocalRetryCount { get; set; }
        public int IRTID { get; set; }
        public string Body { get; set; }
        public string Packet { get; set; }
        public string UriPart { get; set; }
    }
}
