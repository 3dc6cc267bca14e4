/*
 * Sends packet-check GET requests and acknowledgement POST requests through this service's API
 * client, and wraps the outcome in an EntityResultArgs that carries either the client error or the
 * response string. Each call first adds headers from the packet envelope; CheckForPacket also adds
 * a PacketID header. Analytics start and end events bracket every request, and only errors that
 * ExceptionIsKnown does not recognise are reported as analytics exceptions. A flag is set while a
 * request is awaited, and CancelInProgressRequest cancels the client's token source only while
 * that flag is set. The timeout comes from CheckForMessageTimeOutSeconds instead of the base
 * default.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace RALLAREX.OBRORO.Core.Services.Api
{
    using RALLAREX.OBRORO.Core.Interfaces;
    using RALLAREX.OBRORO.Core.Models;
    using RALLAREX.OBRORO.Core.Models.Packets;
    using Newtonsoft.Json;
    using Symefen.Mobile.Analytics;
    using SymeFen.Core;
    using SymeFen.Core.Interfaces;

    public class CheckPacketApiService : RALLAREXApiServiceBase, ICheckPacketApiService
    {
        private bool _requestInProgress;

        /// <summary>
        /// The base caches the client, but each call of this override gives it a fresh
        /// CancellationTokenSource, so a source cancelled by CancelInProgressRequest is not the one
        /// a later call gets.
        /// </summary>
        internal override IApiClient GetApiClientInstance()
        {
            var apiClient = base.GetApiClientInstance();

            apiClient.HttpClientCancellationTokenSource = new CancellationTokenSource();

            return apiClient;
        }

        public async Task<EntityResultArgs<string>> CheckForPacket(IncomingPacket packet)
        {
            var url = packet.UriPart;
            var trackHandle = TrackAnalyticsApiStart(url, HttpMethod.Get.ToString());

            var packetID = packet.Envelope.PacketID.ToString();
            // Headers go into the client's shared list and are sent on later requests too; a
            // header with an existing key replaces the old value instead of being added twice.
            AddCustomHeaders(packet.GetRequestEnvelopeForHeaders());
            AddCustomHeader(new KeyValuePair<string, string>("PacketID", packetID));

            _requestInProgress = true;
            var returnValue = await ApiClient.Get(url, false);
            _requestInProgress = false;

            // The finally block runs after the result object is built, so the end event is tracked
            // on both the error path and the success path; Result is passed even when Error is
            // set.
            try
            {
                if (returnValue.Error != null)
                {
                    // Known network failures are still returned to the caller but are not reported
                    // as analytics exceptions.
                    if (!ExceptionIsKnown(returnValue.Error))
                    {
                        TrackAnalyticsException(returnValue.Error, url, HttpMethod.Get.ToString());
                    }
                    return new EntityResultArgs<string>(returnValue.Error);
                }

                return new EntityResultArgs<string>(returnValue.Result);
            }
            finally
            {
                TrackAnalyticsApiEnd(trackHandle, url, HttpMethod.Get.ToString(), returnValue.Result, new Dictionary<string, string> { { "PacketID", packetID } });
            }
        }
        
        public async Task<EntityResultArgs<string>> AcknowledgePacket(AckRequestPacket packet)
        {
            var url = packet.UriPart;
            var trackHandle = TrackAnalyticsApiStart(url, HttpMethod.Post.ToString());

            var packetID = packet.Envelope.PacketID.ToString();
            AddCustomHeaders(packet.GetRequestEnvelopeForHeaders());

            // The whole packet object, envelope included, is serialized as the JSON body.
            var body = JsonConvert.SerializeObject(packet);

            _requestInProgress = true;
            var returnValue = await ApiClient.Post(url, body);
            _requestInProgress = false;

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
                TrackAnalyticsApiEnd(trackHandle, url, HttpMethod.Post.ToString(), returnValue.Result, new Dictionary<string, string> { { "PacketID", packetID } });
            }
        }

        public void CancelInProgressRequest()
        {
            // The IsCancellationRequested check keeps an already cancelled source from being
            // cancelled a second time.
            if (_requestInProgress && !ApiClient.HttpClientCancellationTokenSource.IsCancellationRequested)
            {
                ApiClient.HttpClientCancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Overrides the base default of 60, but the base copies the value to the client only when
        /// it first creates it.
        /// </summary>
        internal override int HttpRequestTimeOut => AppSettings.CheckForMessageTimeOutSeconds;
    }
}
