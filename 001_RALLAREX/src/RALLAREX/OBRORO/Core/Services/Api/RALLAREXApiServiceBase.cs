/*
 * Provides shared plumbing for the API services: a RallarexApiClient created lazily for each
 * service instance, header helpers that forward to it, a log manager resolved lazily, and the
 * known-exception test. The client is built once. It takes an HttpClientHandler from the SimpleIoc
 * container when one is registered and copies HttpRequestTimeOut at creation. A subclass's timeout
 * therefore takes effect through this first build only.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Services.Helpers;
using GalaSoft.MvvmLight.Ioc;
using Symefen.Mobile.Analytics;
using SymeFen.Core;
using SymeFen.Core.Interfaces;

namespace RALLAREX.OBRORO.Core.Services.Api
{
    public class RALLAREXApiServiceBase : ApiServiceBase
    {
        private RallarexApiClient _ApiClientInstance;

        private ILogManager _logManager;

        /// <summary>
        /// Later calls return the cached client unchanged, so the handler and timeout stay as they
        /// were at first creation.
        /// </summary>
        internal override IApiClient GetApiClientInstance()
        {
            if (_ApiClientInstance == null)
            {
                _ApiClientInstance = new RallarexApiClient();
                if (SimpleIoc.Default.IsRegistered<HttpClientHandler>())
                {
                    _ApiClientInstance.CustomHttpClientHandler = SimpleIoc.Default.GetInstance<HttpClientHandler>();
                }

                _ApiClientInstance.HttpRequestTimeOut = HttpRequestTimeOut;
            }

            return _ApiClientInstance;
        }

        /// <summary>
        /// Default returned when a subclass does not override it; subclasses return values from
        /// their settings.
        /// </summary>
        internal virtual int HttpRequestTimeOut
        {
            get { return 60; }
        }

        public void AddCustomHeaders(List<KeyValuePair<string, string>> customHeaders)
        {
            RallarexApiClient.AddCustomHeaders(customHeaders);
        }

        public void AddCustomHeader(KeyValuePair<string, string> header)
        {
            RallarexApiClient.AddCustomHeader(header);
        }

        /// <summary>
        /// The as cast yields null if ApiClient is not a RallarexApiClient, and the header helpers
        /// would then throw NullReferenceException.
        /// </summary>
        internal RallarexApiClient RallarexApiClient => ApiClient as RallarexApiClient;

        /// <summary>
        /// Resolved from the container on first use and cached in the field after that.
        /// </summary>
        internal ILogManager LogManager => _logManager ?? (_logManager = SimpleIoc.Default.GetInstance<ILogManager>());

        internal bool ExceptionIsKnown(Exception e) => ExceptionHelper.ExceptionIsKnown(e);
    }
}
