namespace RALLAREX.OBRORO.Core.Infrastructure.MVVM
{
    /// <summary>
    /// Page keys for the navigation service
    /// </summary>
    public static class ViewNames
    {
        public const string ChangePinView = SymeFen.App.PageKeys.ChangePinPageKey;
        public const string NotPostedView = SymeFen.App.PageKeys.NotPostedPageKey;
        public const string DailyVehicleInspectionView = SymeFen.App.PageKeys.DailyVehicleInspectionPageKey;
    }
}
