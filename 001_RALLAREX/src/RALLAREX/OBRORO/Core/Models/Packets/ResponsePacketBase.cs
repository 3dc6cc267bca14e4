/*
 * Generic base for server responses: metadata, envelope and a body of type T, filled by JSON
 * deserialization.
 */
using Newtonsoft.Json;
using RALLAREX.OBRORO.Core.Models.Packets.Body.Responses;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public abstract class ResponsePacketBase<T> where T : ResponseBody
    {
        public ResponseMetaData Metadata { get; set; }
        public ResponseEnvelope Envelope { get; set; }
        public T Body { get; set; }
    }
}
