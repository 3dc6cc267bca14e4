using System.Collections.Generic;
using System.Threading.Tasks;
using SymeFen.Core;

namespace RALLAREX.OBRORO.Core.Services.Api
{
    public interface IPostPacketApiService
    {
        /// <summary>
        /// Send data to our api
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="customHeaders"></param>
        /// <param name="uriPart"></param>
        /// <param name="packetID"></param>
        /// <returns></returns>
        Task<EntityResultArgs<string>> PostPacket(string packet, List<KeyValuePair<string, string>> customHeaders, string uriPart, string packetID);
    }
}
