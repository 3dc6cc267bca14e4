using GalaSoft.MvvmLight.Ioc;
using System;
using System.IO;
using System.Linq;

namespace SymeFen.Core.Logging
{
    /// <summary>
    /// Event Log entry
    /// </summary>
    public class EventLogEntry
    {
        public EventLogEntry()
        {
            Id = -1;
            SessionId = LogManager.SessionId.ToString();
            TimeGenerated = DateTime.Now;

            //get a device info for this log session
            DeviceInfo = SimpleIoc.Default.GetInstance<DeviceInfo>();
            EventData = string.Empty;
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the session id.
        /// The Session Id is the Manifest id
        /// </summary>
        public string SessionId { get; internal set; }

        /// <summary>
        /// Gets the time event entry was generated.
        /// </summary>
        public DateTime TimeGenerated { get; private set; }

        /// <summary>
        /// Gets or sets the time event was actually written. This can
        /// be used to identify the time it took to perform the actual
        /// write
        /// </summary>
        public DateTime TimeWritten { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the event data.
        /// </summary>
        public string EventData { get; set; }

        /// <summary>
        /// Gets or sets the type of the event log entry.
        /// </summary>
        public EventLogEntryType EventLogEntryType { get; set; }

        /// <summary>
        /// Determines if the Entry is an unhandled exception
        /// </summary>
        public bool IsUnhandled { get; set; }

        /// <summary>
        /// Device Information
        /// </summary>
        public DeviceInfo DeviceInfo { get; set; }

        /// <summary>
        /// Writes event log entry to stream
        /// </summary>
        /// <param name="writer"></param>
        public void Write(BinaryWriter writer)
        {
            writer.Write(EventLogEntryType.ToString());

            writer.Write(this.Id);
            writer.Write(IsUnhandled.ToString());
            writer.Write(this.Message);
            writer.Write(SessionId);
            writer.Write(this.EventData);

            writer.Write(this.TimeGenerated.ToUniversalTime().Ticks);
            writer.Write(this.TimeWritten.ToUniversalTime().Ticks);

            //Write Device Information
            writer.Write(this.DeviceInfo.Serialize());
        }

        /// <summary>
        /// Reads Event Log entry from stream
        /// </summary>
        /// <param name="reader"></param>
        public void Read(BinaryReader reader)
        {
            EventLogEntryType = (EventLogEntryType)Enum.Parse(typeof(EventLogEntryType), reader.ReadString());

            this.Id = reader.ReadInt32();
            this.IsUnhandled = Boolean.Parse(reader.ReadString());
            this.Message = reader.ReadString();
            SessionId = reader.ReadString();
            this.EventData = reader.ReadString();

            this.TimeGenerated = new DateTime(reader.ReadInt64(), DateTimeKind.Utc).ToLocalTime();
            this.TimeWritten = new DateTime(reader.ReadInt64(), DateTimeKind.Utc).ToLocalTime();

            //Read in device info from serialized text
            this.DeviceInfo = DeviceInfo.Deserialize(reader.ReadString());
        }

        /// <summary>
        /// Returns a string that represents this event log entry
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("**** Debug Output: {0} Message: '{1}' EventLogEntryType: {2}", this.TimeGenerated, this.Message, this.EventLogEntryType);
        }

        /// <summary>
        /// Returns the duration of the event
        /// </summary>
        /// <returns></returns>
        public string TimeTakenToWrite()
        {
            double totalMilliseconds = this.TimeWritten.Subtract(this.TimeGenerated).TotalMilliseconds;

            return string.Format("Total Time Taken to Write: {0}ms", totalMilliseconds);
        }
    }
}
