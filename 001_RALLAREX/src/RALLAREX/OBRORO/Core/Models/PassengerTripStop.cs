/*
 * Defines the per-passenger part of a vehicle stop, generic over the kind of rider it lists, plus
 * a drop-off variant. A new stop starts Incomplete. The status is written to JSON as the enum
 * name. The JsonIgnore members are display values worked out from the stored data and kept out of
 * serialization. PassengerTripStopDO adds a label that changes once its status reaches Completed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using RALLAREX.OBRORO.Core.Models.Packets;

namespace RALLAREX.OBRORO.Core.Models
{
    public abstract class PassengerTripStop<T> where T : Rider
    {
        public const string AMBULATORY = "Ambulatory";

        public const string CEP = "CEP";

        public PassengerTripStop()
        {
            // Default so a stop that is created or deserialized without a status reads as not
            // done.
            StopStatus = StopStatusType.Incomplete;
        }

        #region Properites

        public Passenger Passenger { get; set; }

        public int PassengerTripID { get; set; }

        public int PassengerTripStopID { get; set; }

        public int Ordinal { get; set; }

        public string Comment { get; set; }

        public int RiderCount { get; set; }

        public List<T> Riders { get; set; }

        public List<ClientCustomField> ClientCustomFields { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public StopStatusType StopStatus { get; set; }

        [JsonIgnore]
        public string PassengerAttributes => "";

        [JsonIgnore]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Hidden when there is no passenger or when its ToString text is null or empty.
        /// </summary>
        [JsonIgnore]
        public virtual bool PassengerIsVisible => Passenger != null && !string.IsNullOrEmpty(Passenger.ToString());

        [JsonIgnore]
        public virtual bool CapacityIsVisible => false;

        [JsonIgnore]
        public virtual bool AttributeIsVisible => false;

        [JsonIgnore]
        public virtual bool CommentIsVisible => !string.IsNullOrEmpty(Comment);

        #endregion Properites
    }

    public class PassengerTripStopDO : PassengerTripStop<RiderDO>
    {
        public string DropOffText
        {
            get
            {
                // Only Completed gives the past-tense label; every other status reads "Drop Off".
                if (StopStatus == StopStatusType.Completed)
                {
                    return "Dropped Off";
                }
                else
                {
                    return "Drop Off";
                }
            }
        }
    }
}
