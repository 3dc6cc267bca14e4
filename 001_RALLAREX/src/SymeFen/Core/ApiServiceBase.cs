using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core;
using Symefen.Mobile.Analytics;
using SymeFen.Core.Interfaces;

namespace SymeFen.Core
{
    /// <summary>
    /// Base of the API services: one API client per service and the analytics timing of each call
    /// </summary>
    public abstract class ApiServiceBase
    {
        private IApiClient _ApiClient;
        private IAnalyticsService _AnalyticsService;

        public IApiClient ApiClient => _ApiClient ?? (_ApiClient = GetApiClientInstance());

        public RallarexAppSettingsManager AppSettings => SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();

        private IAnalyticsService AnalyticsService => _AnalyticsService ?? (_AnalyticsService = SimpleIoc.Default.GetInstance<IAnalyticsService>());

        internal virtual IApiClient GetApiClientInstance()
        {
            return SimpleIoc.Default.GetInstance<IApiClient>();
        }

        protected ITrackHandle TrackAnalyticsApiStart(string url, string httpMethod)
        {
            return AnalyticsService.ApiCallStart(url, httpMethod);
        }

        protected void TrackAnalyticsApiEnd(ITrackHandle handle, string url, string httpMethod, string responseData, Dictionary<string, string> metaData)
        {
            AnalyticsService.ApiCallEnd(handle, url, httpMethod, responseData, metaData);
        }

        protected void TrackAnalyticsException(Exception e, string url, string httpMethod)
        {
            AnalyticsService.TrackException($"{httpMethod} {url} failed", e, new Dictionary<string, string> { { "Url", url }, { "HttpMethod", httpMethod } });
        }
    }
}
