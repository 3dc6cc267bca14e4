/*
 * Models one pickup stop, using RiderPU riders on top of the shared trip-stop base, and serves as
 * a view-model for binding. Each stored property's setter does nothing when the new value equals
 * the old one, and otherwise stores it and raises PropertyChanged through OnPropertyChanged with
 * the matching ChangeNames entry. The computed properties read Riders, the first rider whose
 * RiderType equals CEP, and Comment or Passenger each time they are read, and mostly raise no
 * change notice of their own. Members marked JsonIgnore are left out of Newtonsoft serialization,
 * so they come back at their defaults after a save and reload.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace RALLAREX.OBRORO.Core.Models
{
    /// <summary>
    /// The class lists INotifyPropertyChanged itself, so interface-based bindings map to the event
    /// declared here, not to the one it hides in the base type.
    /// </summary>
    public class PassengerTripStopPU : PassengerTripStop<RiderPU>, INotifyPropertyChanged
    {
        private int _passengerTripStopDOID;
        public int PassengerTripStopDOID { get { return _passengerTripStopDOID; }
            set
            {
                if (_passengerTripStopDOID == value) return;
                _passengerTripStopDOID = value;
                OnPropertyChanged(ChangeNames.PassengerTripStopDOID);
            }
        }

        private double _totalCopay;

        public double TotalCopay
        {
            get { return _totalCopay; }
            // The exact double comparison means any difference, however small, counts as a change
            // and raises a notice.
            set { if (_totalCopay == value) return; _totalCopay = value;
                OnPropertyChanged(ChangeNames.TotalCopay);
            }
        }

        private int _dOVehicleTripStopOrdinalOffset;

        public int DOVehicleTripStopOrdinalOffset
        {
            get { return _dOVehicleTripStopOrdinalOffset; }
            set
            {
                if (_dOVehicleTripStopOrdinalOffset == value) return;
                _dOVehicleTripStopOrdinalOffset = value;
                OnPropertyChanged(ChangeNames.DOVehicleTripStopOrdinalOffset);
            }
        }

        private System.DateTime _arrivalWindowStartTimeUTC;
        public System.DateTime ArrivalWindowStartTimeUTC
        {
            get { return _arrivalWindowStartTimeUTC; }
            set
            {
                // DateTime.Equals compares ticks only, so setting the same instant with a
                // different Kind raises no notice.
                if (_arrivalWindowStartTimeUTC.Equals(value))
                    return;
                _arrivalWindowStartTimeUTC = value;
                OnPropertyChanged(ChangeNames.ArrivalWindowStartTimeUTC);
            }
        }

        private int _noShowWaitSeconds;

        public int NoShowWaitSeconds
        {
            get { return _noShowWaitSeconds; }
            set
            {
                if (_noShowWaitSeconds == value)
                    return;
                _noShowWaitSeconds = value;
                OnPropertyChanged(ChangeNames.NoShowWaitSeconds);
            }
        }

        public bool ShowMoreButton
        {
            get
            {
                // Computed from Comment on every read, and no change notice is raised for it here,
                // so the UI only picks up a new value when it re-reads the property.
                return !string.IsNullOrEmpty(Comment);
            }
        }

        private bool _callOutSent;

        public bool CallOutSent
        {
            get { return _callOutSent; }
            set
            {
                if (_callOutSent == value)
                    return;
                _callOutSent = value;
                // CallOutBtnEnabled is derived from CallOutSent, so it is notified as well,
                // letting the button grey out as soon as a call-out is marked sent.
                OnPropertyChanged(ChangeNames.CallOutBtnEnabled);
                OnPropertyChanged(ChangeNames.CallOutSent);
            }
        }

        public bool CallOutBtnEnabled
        {
            get
            {
                // False when there is no Passenger, when callouts are off for that passenger, or
                // when a call-out has already been sent.
                return Passenger != null && Passenger.CalloutEnabled && !CallOutSent;
            }
        }

        private string _callOutResponse;
        public string CallOutResponse
        {
            get { return _callOutResponse; }
            set
            {
                // string.Equals with two strings is null-safe and ordinal, so null to null raises
                // nothing, while null to an empty string counts as a change.
                if (string.Equals(_callOutResponse, value))
                    return;
                _callOutResponse = value;
                OnPropertyChanged(ChangeNames.CallOutResponse);
            }
        }

        private bool _callOutResponseReceived;

        public bool CallOutResponseReceived
        {
            get { return _callOutResponseReceived; }
            set
            {
                if (_callOutResponseReceived == value)
                    return;
                _callOutResponseReceived = value;
                OnPropertyChanged(ChangeNames.CallOutResponseReceived);
            }
        }

        private bool _noShowSent;
        public bool NoShowSent
        {
            get { return _noShowSent; }
            set
            {
                if (_noShowSent == value)
                    return;
                _noShowSent = value;
                OnPropertyChanged(ChangeNames.NoShowSent);
            }
        }

        private bool _isNoShowed;
        public bool IsNoShowed
        {
            get { return _isNoShowed; }
            set
            {
                if (_isNoShowed == value)
                    return;
                _isNoShowed = value;
                OnPropertyChanged(ChangeNames.IsNoShowed);
            }
        }

        private bool _noShowAllowedYet;
        /// <summary>
        /// Not serialized, so it is false again whenever the stop is loaded from JSON.
        /// </summary>
        [JsonIgnore]
        public bool NoShowAllowedYet
        {
            get { return _noShowAllowedYet; }
            set
            {
                if (_noShowAllowedYet == value)
                    return;
                _noShowAllowedYet = value;
                OnPropertyChanged(ChangeNames.NoShowAllowedYet);
            }
        }

        private bool _noShowResponseReceived;

        public bool NoShowResponseReceived
        {
            get { return _noShowResponseReceived; }
            set
            {
                if (_noShowResponseReceived == value)
                    return;
                _noShowResponseReceived = value;
                OnPropertyChanged(ChangeNames.NoShowResponseReceived);
            }
        }

        private bool _noShowApproved;

        public bool NoShowApproved
        {
            get { return _noShowApproved; }
            set
            {
                if (_noShowApproved == value)
                    return;
                _noShowApproved = value;
                OnPropertyChanged(ChangeNames.NoShowApproved);
            }
        }

        private bool _noShowTriggerSet;

        public bool NoShowTriggerSet
        {
            get { return _noShowTriggerSet; }
            set
            {
                if (_noShowTriggerSet == value)
                    return;
                _noShowTriggerSet = value;
                OnPropertyChanged(ChangeNames.NoShowTriggerSet);
            }
        }

        private bool _cancelNoLoad;

        public bool CancelNoLoad
        {
            get { return _cancelNoLoad; }
            set
            {
                if (_cancelNoLoad == value)
                    return;
                _cancelNoLoad = value;
                OnPropertyChanged(ChangeNames.CancelNoLoad);
            }
        }

        [JsonIgnore]
        public List<object> RidersPUAsObjects
        {
            get
            {
                // With no rider list the result is empty and does not contain the stop itself.
                if (Riders == null)
                {
                    return new List<object>();
                }
                else
                {
                    {
                        // Numbers every rider from 1, including the CEP rider, before filtering.
                        // For riders [CEP, A, B], A gets 2 and B gets 3, so the visible numbers
                        // can skip 1. Reading this getter changes the riders.
                        for (int i = 0; i < Riders.Count; i++)
                            Riders[i].RiderNumber = i + 1;

                        var rv = new List<object>(Riders.Where(x => x.RiderType != CEP));
                        // The stop itself goes first, so a list bound to this mixes the stop with
                        // RiderPU items. For example, [this, A, B].
                        rv.Insert(0, this);
                        return rv;
                    }
                }
            }
        }

        [JsonIgnore]
        public string CEPCapacity
        {
            get
            {
                if (Riders != null)
                {
                    // Only the first CEP rider is used. When none exists the result is an empty
                    // string, which turns CapacityIsVisible off. A CEP rider whose CapacityType is
                    // null yields null.
                    var rv = Riders.FirstOrDefault(x => x.RiderType == CEP);
                    if (rv != null)
                        return rv.CapacityType;
                }
                return string.Empty;
            }
        }

        //List of vehicle attributes that should be included in the attribute display section.
        [JsonIgnore]
        public List<string> CEPVehicleAttributes
        {
            get
            {
                if (Riders != null)
                {
                    var rv = Riders.FirstOrDefault(x => x.RiderType == CEP);
                    if (rv != null)
                    return rv.VehicleAttributes?.Select(x => x.Name).ToList();
                }
                return null;
            }
        }

        [JsonIgnore]
        public string RiderVehicleAttributesAndCoRiderDetails
        {
            get
            {
                string returnResult = "";

                if (Riders != null)
                {
                    // Empty or null attribute strings are dropped so the join leaves no stray ", "
                    // separators.
                    returnResult = string.Join(", ", Riders.Select(x => x.VehicleAttributesCombined).Where(y => !string.IsNullOrEmpty(y)));
                }

                var coRiderDetails = CoRiderDetails;
                if (coRiderDetails != null && coRiderDetails.Count > 0)
                {
                    var coRiderString = string.Join(", ", coRiderDetails);
                    // The separator is only added when both parts are non-empty. For example,
                    // attributes "Oxygen" and co-rider labels ["Escort"] give "Oxygen, Escort",
                    // while no attributes gives just "Escort".
                    if (string.IsNullOrEmpty(returnResult))
                    {
                        returnResult = coRiderString;
                    }
                    else
                    {
                        returnResult = string.Format("{0}, {1}", returnResult, coRiderString);
                    }
                }

                return returnResult;
            }
        }

        //List of CO-Rider capacity types that need to be displayed on the attribute line.
        [JsonIgnore]
        public List<string> CoRiderDetails
        {
            get
            {
                var returnList = new List<string>();
                if (Riders !=null  )
                {
                    foreach (var rider in Riders)
                    {
                        //Do not include the passenger or any "extra" riders that do not have a type
                        //Or if it is the CEP
                        if (!string.IsNullOrEmpty(rider.RiderType) && rider.RiderType != CEP)
                        {
                            // A rider with RiderType "Escort" and a CapacityType C other than
                            // AMBULATORY is labelled "Escort - C". With a blank or AMBULATORY
                            // capacity it is labelled just "Escort".
                            var capacityTypeLabel = rider.RiderType;
                            //Append the "Capacity Type" if capacity is not blank or ambulatory
                            if (!string.IsNullOrEmpty(rider.CapacityType) && rider.CapacityType != AMBULATORY)
                            {
                                capacityTypeLabel = string.Format("{0} - {1}", capacityTypeLabel, rider.CapacityType);
                            }

                            returnList.Add(capacityTypeLabel);
                        }
                    }
                }
                return returnList;
            }
        }

        [JsonIgnore]
        public bool ShouldLink
        {
            get
            {
                // True either when the CEP rider's capacity is exactly "WC" or when any rider
                // carries at least one vehicle attribute. The attribute scan is skipped in the
                // first case.
                bool wcAttrib = CEPCapacity == "WC";
                if (!wcAttrib) //If wc is selected, we don't have to check for the attributes, because we already have it
                              //optimized for speed
                    wcAttrib = Riders != null && Riders.Any(x => x.VehicleAttributes?.Count > 0);
                return wcAttrib;
            }
        }

        public override bool CapacityIsVisible
        {
            get
            {
                // Overrides the base flag so the capacity area shows only when a CEP rider with a
                // non-empty CapacityType exists.
                return !string.IsNullOrEmpty(CEPCapacity);
            }
        }

        private System.DateTime? _noShowStartTime;
        [JsonIgnore]
        public System.DateTime? NoShowStartTime
        {
            get { return _noShowStartTime; }
            set
            {
                // Nullable Equals treats null and null as equal and null and a value as different,
                // so clearing an already cleared time raises nothing.
                if (_noShowStartTime.Equals(value))
                    return;
                _noShowStartTime = value;
                OnPropertyChanged(ChangeNames.NoShowStartTime);
            }
        }

        /// <summary>
        /// Hides the inherited event, so every setter in this class notifies only handlers attached
        /// to this event.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local means a handler that unsubscribes between the null
            // check and the call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, eventArgs);
            }
        }
    }
}
