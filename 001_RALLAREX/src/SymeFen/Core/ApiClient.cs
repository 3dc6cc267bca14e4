using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core;
using SymeFen.Core.Interfaces;

namespace SymeFen.Core
{
    /// <summary>
    /// Sends requests to the API at the settings' base URL. A failure comes back as an ApiException
    /// carrying the status code and the raw response; no response at all is (HttpStatusCode)(-1)
    /// </summary>
    public class ApiClient : IApiClient
    {
        private const HttpStatusCode NoResponseStatusCode = (HttpStatusCode)(-1);

        private HttpClient _httpClient;

        public ApiClient()
        {
            HttpRequestTimeOut = 60;
            HttpClientCancellationTokenSource = new CancellationTokenSource();
        }

        private RallarexAppSettingsManager AppSettings => SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();

        public string BaseUrl => AppSettings.ApiUrl;

        public string ApiKey { get; set; }

        public string SessionToken { get; set; }

        public HttpClientHandler CustomHttpClientHandler { get; set; }

        /// <summary>
        /// Seconds to wait for a response
        /// </summary>
        public int HttpRequestTimeOut { get; set; }

        public CancellationTokenSource HttpClientCancellationTokenSource { get; set; }

        public Task<EntityResultArgs<string>> Delete(string url, string json = "", bool saveResponseToFile = false)
        {
            return Send(HttpMethod.Delete, url, string.IsNullOrEmpty(json) ? null : JsonContent(json));
        }

        public Task<EntityResultArgs<string>> Get(string url, bool saveResponseToFile = false)
        {
            return Send(HttpMethod.Get, url, null);
        }

        public Task<EntityResultArgs<string>> Post(string url, string json, bool saveResponseToFile = false, string userAgentOverride = "")
        {
            return Send(HttpMethod.Post, url, JsonContent(json), userAgentOverride);
        }

        public Task<EntityResultArgs<string>> Post(string url, List<KeyValuePair<string, string>> data, bool saveResponseToFile = false)
        {
            return Send(HttpMethod.Post, url, new FormUrlEncodedContent(data));
        }

        public Task<EntityResultArgs<string>> Put(string url, string json, bool saveResponseToFile = false)
        {
            return Send(HttpMethod.Put, url, JsonContent(json));
        }

        /// <summary>
        /// Called for every request before it is sent
        /// </summary>
        internal virtual void AddCustomHeadersToRequest(HttpRequestMessage request)
        {
        }

        private static HttpContent JsonContent(string json)
        {
            return new StringContent(json ?? string.Empty, Encoding.UTF8, "application/json");
        }

        private HttpClient HttpClient
        {
            get
            {
                if (_httpClient == null)
                {
                    var handler = CustomHttpClientHandler ?? new HttpClientHandler();
                    if (AppSettings.UseGzipCompression && handler.SupportsAutomaticDecompression)
                    {
                        handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    }

                    // the time-out is applied per request, so a changed HttpRequestTimeOut counts
                    _httpClient = new HttpClient(handler, CustomHttpClientHandler == null) { Timeout = Timeout.InfiniteTimeSpan };
                }

                return _httpClient;
            }
        }

        private async Task<EntityResultArgs<string>> Send(HttpMethod method, string url, HttpContent content, string userAgentOverride = null)
        {
            var cancellationToken = HttpClientCancellationTokenSource?.Token ?? CancellationToken.None;
            try
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                using (var request = new HttpRequestMessage(method, new Uri(BaseUrl.TrimEnd('/') + "/" + url.TrimStart('/'))))
                {
                    cts.CancelAfter(TimeSpan.FromSeconds(HttpRequestTimeOut));
                    request.Content = content;
                    if (!string.IsNullOrEmpty(userAgentOverride))
                    {
                        request.Headers.TryAddWithoutValidation("User-Agent", userAgentOverride);
                    }

                    AddCustomHeadersToRequest(request);

                    using (var response = await HttpClient.SendAsync(request, cts.Token).ConfigureAwait(false))
                    {
                        var body = await response.Content.ReadAsStringAsync(cts.Token).ConfigureAwait(false);
                        if (response.IsSuccessStatusCode)
                        {
                            return new EntityResultArgs<string>(body);
                        }

                        var message = $"Response status code does not indicate success: {(int)response.StatusCode} ({response.ReasonPhrase}).";
                        return new EntityResultArgs<string>(new ApiException(message, null)
                        {
                            StatusCode = response.StatusCode,
                            ApiError = new ApiError { Code = (long)response.StatusCode, Message = message, RawJson = body }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                var message = ex is OperationCanceledException && !cancellationToken.IsCancellationRequested ? "The request timed out" : ex.Message;
                return new EntityResultArgs<string>(new ApiException(message, ex)
                {
                    StatusCode = NoResponseStatusCode,
                    ApiError = new ApiError { Code = (long)NoResponseStatusCode, Message = message, RawJson = string.Empty }
                });
            }
        }
    }
}
