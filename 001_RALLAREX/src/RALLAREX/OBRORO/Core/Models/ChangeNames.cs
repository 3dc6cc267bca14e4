using System.ComponentModel;

namespace RALLAREX.OBRORO.Core.Models
{
    /// <summary>
    /// Cached change notices for the properties of PassengerTripStopPU
    /// </summary>
    public static class ChangeNames
    {
        public static readonly PropertyChangedEventArgs ArrivalWindowStartTimeUTC = new PropertyChangedEventArgs(nameof(ArrivalWindowStartTimeUTC));
        public static readonly PropertyChangedEventArgs CallOutBtnEnabled = new PropertyChangedEventArgs(nameof(CallOutBtnEnabled));
        public static readonly PropertyChangedEventArgs CallOutResponse = new PropertyChangedEventArgs(nameof(CallOutResponse));
        public static readonly PropertyChangedEventArgs CallOutResponseReceived = new PropertyChangedEventArgs(nameof(CallOutResponseReceived));
        public static readonly PropertyChangedEventArgs CallOutSent = new PropertyChangedEventArgs(nameof(CallOutSent));
        public static readonly PropertyChangedEventArgs CancelNoLoad = new PropertyChangedEventArgs(nameof(CancelNoLoad));
        public static readonly PropertyChangedEventArgs DOVehicleTripStopOrdinalOffset = new PropertyChangedEventArgs(nameof(DOVehicleTripStopOrdinalOffset));
        public static readonly PropertyChangedEventArgs IsNoShowed = new PropertyChangedEventArgs(nameof(IsNoShowed));
        public static readonly PropertyChangedEventArgs NoShowAllowedYet = new PropertyChangedEventArgs(nameof(NoShowAllowedYet));
        public static readonly PropertyChangedEventArgs NoShowApproved = new PropertyChangedEventArgs(nameof(NoShowApproved));
        public static readonly PropertyChangedEventArgs NoShowResponseReceived = new PropertyChangedEventArgs(nameof(NoShowResponseReceived));
        public static readonly PropertyChangedEventArgs NoShowSent = new PropertyChangedEventArgs(nameof(NoShowSent));
        public static readonly PropertyChangedEventArgs NoShowStartTime = new PropertyChangedEventArgs(nameof(NoShowStartTime));
        public static readonly PropertyChangedEventArgs NoShowTriggerSet = new PropertyChangedEventArgs(nameof(NoShowTriggerSet));
        public static readonly PropertyChangedEventArgs NoShowWaitSeconds = new PropertyChangedEventArgs(nameof(NoShowWaitSeconds));
        public static readonly PropertyChangedEventArgs PassengerTripStopDOID = new PropertyChangedEventArgs(nameof(PassengerTripStopDOID));
        public static readonly PropertyChangedEventArgs TotalCopay = new PropertyChangedEventArgs(nameof(TotalCopay));
    }
}
