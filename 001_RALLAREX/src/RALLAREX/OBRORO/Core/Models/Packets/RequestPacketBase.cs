/*
 * Generic base for outgoing request packets. It builds the envelope, the metadata and a new body
 * of type T. Subclasses supply the URI part, type and priority, which the constructor copies into
 * the metadata.
 */
using System.Collections.Generic;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public abstract class RequestPacketBase<T> where T : RequestBody
    {
        internal abstract string UriPart { get; }

        internal abstract PacketType PacketType { get; }

        internal abstract PacketPriority PacketPriority { get; }

        /// <summary>
        /// This runs before the subclass constructor, so the overridden PacketPriority and
        /// PacketType must not depend on subclass fields.
        /// </summary>
        public RequestPacketBase()
        {
            Envelope = CreateRequestEnvelope();
            Metadata = new RequestMetaData();
            // T needs a public parameterless constructor, or CreateInstance throws.
            Body = (T)System.Activator.CreateInstance(typeof(T));
            Metadata.Priority = PacketPriority;
            Metadata.Type = PacketType;
        }

        internal virtual RequestEnvelope CreateRequestEnvelope()
        {
            return new RequestEnvelope();
        }

        public RequestMetaData Metadata { get; set; }
        public RequestEnvelope Envelope { get; set; }
        public T Body { get; set; }

        public List<KeyValuePair<string,string>> GetRequestEnvelopeForHeaders()
        {
            // The cast works only if RequestEnvelope is, or converts to, a list of string pairs.
            return (List<KeyValuePair<string, string>>)Envelope;
        }
    }
}
