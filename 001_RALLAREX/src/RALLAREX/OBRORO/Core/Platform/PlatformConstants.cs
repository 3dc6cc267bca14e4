namespace RALLAREX.OBRORO.Core.Platform
{
    public static class PlatformConstants
    {
        /// <summary>
        /// Link to our privacy policy
        /// </summary>
        public const string PrivacyPolicyUrl = "https://www.schooltransport.example/privacy-policy/";

        /// <summary>
        /// Link to driver support page
        /// </summary>
        public const string DriverSupportUrl = "https://support.schooltransport.example/servicedesk/customer/portal/3/group/12/";

        /// <summary>
        /// Link to report an incident
        /// </summary>
        public const string ReportIncidentInformationUrl = "https://www.schooltransport.example/driver_reporting/";
        public const string SafeRideGuidelinesUrl = "https://www.schooltransport.example/saferide-guidelines/";
    }
}
