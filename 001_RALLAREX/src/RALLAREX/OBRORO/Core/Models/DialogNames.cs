/*
 * Dialog names as string constants, each equal to its own field name, for use with name-based
 * display such as ShowNamedDialog.
 */
namespace RALLAREX.OBRORO.Core.Models
{
    public static class DialogNames
    {
        public const string IemiAuthorizedView = "IemiAuthorizedView";
        public const string IconLegendView = "IconLegendView";
        public const string ClientTermsView = "ClientTermsView";
        public const string NoShowSuccessView = "NoShowSuccessView";
        public const string NoShowFailedView = "NoShowFailedView";
        public const string PassengerDetailsView = "PassengerDetailsView";
        public const string AppUpdateView = "AppUpdateView";
    }
}
