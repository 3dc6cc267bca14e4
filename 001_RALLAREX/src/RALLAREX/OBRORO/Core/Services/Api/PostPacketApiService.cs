/*
 * Posts a packet body that the caller has already serialized, using headers the caller supplies,
 * and returns either the client error or the response string in an EntityResultArgs. Analytics
 * start and end events bracket the request, tagged with the given packetID. Only errors that
 * ExceptionIsKnown does not recognise are reported as exceptions. The timeout comes from
 * PostPacketTimeoutSeconds instead of the base default.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace RALLAREX.OBRORO.Core.Services.Api
{
    using RALLAREX.OBRORO.Core.Interfaces;
    using RALLAREX.OBRORO.Core.Models;
    using Symefen.Mobile.Analytics;
    using SymeFen.Core;

    public class PostPacketApiService : RALLAREXApiServiceBase, IPostPacketApiService
    {
        internal override int HttpRequestTimeOut => AppSettings.PostPacketTimeoutSeconds;

        public async Task<EntityResultArgs<string>> PostPacket(string packet, List<KeyValuePair<string, string>> customHeaders, string uriPart, string packetID)
        {
            var url = uriPart;
            var trackHandle = TrackAnalyticsApiStart(url, HttpMethod.Post.ToString());

            // Headers build up on this service's client, so headers with other keys from earlier
            // calls are sent as well.
            AddCustomHeaders(customHeaders);

            var returnValue = await ApiClient.Post(url, packet);

            try
            {
                if (returnValue.Error != null)
                {
                    if (!ExceptionIsKnown(returnValue.Error))
                    {
                        TrackAnalyticsException(returnValue.Error, url, HttpMethod.Post.ToString());
                    }
                    return new EntityResultArgs<string>(returnValue.Error);
                }

                return new EntityResultArgs<string>(returnValue.Result);
            }
            finally
            {
                // packetID only tags the analytics event and is not added as a request header
                // here.
                TrackAnalyticsApiEnd(trackHandle, url, HttpMethod.Post.ToString(), returnValue.Result, new Dictionary<string, string> { { "PacketID", packetID } });
            }
        }
        
    }
}
