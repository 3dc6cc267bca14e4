/*
 * Holds packet metadata shared by requests and responses: a packet type and priority written as
 * enum names, and a version fixed at "1.0".
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public abstract class PacketMetadataBase
    {
        public PacketMetadataBase()
        {
            Version = "1.0";
        }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public PacketType Type { get; set; }

        /// <summary>
        /// The constructor sets "1.0" and the private setter keeps other code from changing it.
        /// </summary>
        public string Version { get; private set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public PacketPriority Priority { get; set; }
    }

    public class RequestMetaData : PacketMetadataBase
    {
        public RequestMetaData()
        {
        }
    }

    public class ResponseMetaData : PacketMetadataBase
    {
        public ResponseMetaData()
        {
        }
    }
}
