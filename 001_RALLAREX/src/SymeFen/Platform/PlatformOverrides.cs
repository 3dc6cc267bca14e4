/*
 * Holds platform constants as pairs of an override value and a fallback value: AppCenter ids,
 * service URLs, reserved ids and a support URL template. Each public property picks one value of
 * its pair through GetOverride. The override is used unless it still begins with "#{", in which
 * case the fallback is returned.
 */
using System;

namespace SymeFen.Platform
{
    public static class PlatformOverrides
    {
        private static readonly string _androidAppCenterId = @"YOUR_ANDROID_APP_CENTER_ID";
        private static readonly string _androidAppCenterIdOverride = @"YOUR_ANDROID_APP_CENTER_ID_OVERRIDE";
        private static readonly string _iosAppCenterId = @"YOUR_IOS_APP_CENTER_ID";
        private static readonly string _iosAppCenterIdOverride = @"YOUR_IOS_APP_CENTER_ID_OVERRIDE";

        private static readonly string _baseUrl = @"https://test-api.transport.example:30950";
        private static string _baseUrlOverride = @"https://api.transport.example:30000";

        private static readonly string _googleReservedDriverId = @"";
        private static readonly string _googleReservedDriverIdOverride = @"103282";

        private static readonly string _googleReservedDeviceId = @"";
        private static readonly string _googleReservedDeviceIdOverride = @"GOOGLE-DEVICE-ID";

        private static readonly string _googleACUrl = @"";
        private static readonly string _googleACUrlOverride = @"https://reserved-api.transport.example:30000";

        /// <summary>
        /// Format template with three placeholders, {0}, {1} and {2}, which a caller must fill
        /// before using it.
        /// </summary>
        private static readonly string _IMEITechnicalSupportUrl = @"https://helpdesk.example/servicedesk/customer/portal/3/group/12/create/49?customfield_10124={0}&customfield_10123={1}&customfield_10184={2}";
        private static readonly string _IMEITechnicalSupportUrlOverride = @"https://helpdesk.example/servicedesk/customer/portal/3/group/12/create/49?customfield_10124={0}&customfield_10123={1}&customfield_10184={2}";

        public static string AppCenterSecret
        {
            get
            {
                // Each platform's id is resolved separately, so one can fall back while the other
                // keeps its override.
                var overrideAndroidAppCenterSecret = GetOverride(_androidAppCenterIdOverride, _androidAppCenterId);
                var overrideIosAppCenterSecret = GetOverride(_iosAppCenterIdOverride, _iosAppCenterId);

                // Builds a single string of the form ios=<id>;android=<id>. Initializer passes
                // this string to AppCenter.Start.
                return $@"ios={overrideIosAppCenterSecret};android={overrideAndroidAppCenterSecret}";
            }
        }

        public static string BaseUrl
        {
            get
            {
                return GetOverride(_baseUrlOverride, _baseUrl);
            }
        }

        public static string GoogleReservedDriverId
        {
            get
            {
                return GetOverride(_googleReservedDriverIdOverride, _googleReservedDriverId);
            }
        }

        public static string GoogleReservedDeviceId
        {
            get
            {
                return GetOverride(_googleReservedDeviceIdOverride, _googleReservedDeviceId);
            }
        }

        public static string GoogleACUrl
        {
            get
            {
                return GetOverride(_googleACUrlOverride, _googleACUrl);
            }
        }

        public static string IMEITechnicalSupportUrl
        {
            get
            {
                return GetOverride(_IMEITechnicalSupportUrlOverride, _IMEITechnicalSupportUrl);
            }
        }
        
        /// <summary>
        /// Uses an ordinal compare, so only the exact characters #{ at the start count. For
        /// example, GetOverride("#{Value}", "b") returns "b", and GetOverride("a", "b") returns
        /// "a". A null setValue throws NullReferenceException.
        /// </summary>
        public static string GetOverride(string setValue, string fallback)
        {
            if (setValue.StartsWith(@"#{", StringComparison.Ordinal))
            {
                return fallback;
            }

            return setValue;
        }
    }
}
