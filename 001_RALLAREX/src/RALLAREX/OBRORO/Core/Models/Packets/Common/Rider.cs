/*
 * Rider data read from packets, with capacity, name, comment lists and vehicle attributes. The
 * derived ShouldLink flag is left out of JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RALLAREX.OBRORO.Core.Models.Packets.Common
{
    public class Rider
    {
        public string Capacity { get; set; }
        public string Name { get; set; }
        public List<string> PickUpComments { get; set; }
        public List<string> DropOffComments { get; set; }
        public List<string> PassengerComments { get; set; }
        public string TripComments { get; set; }
        public List<string> VehicleAttributes { get; set; }

        [JsonIgnore]
        public bool ShouldLink
        {
            get
            {
                // True for a WC or WheelChair capacity, or when pickup comments, dropoff comments,
                // trip comments or vehicle attributes are not empty. A null list counts as empty,
                // because null?.Count > 0 is false. PassengerComments is not checked.
                if (Capacity == "WC" || Capacity == "WheelChair" || (PickUpComments?.Count > 0 ||
                                                                     DropOffComments?.Count > 0 ||
                                                                     !string.IsNullOrEmpty(TripComments) ||
                                                                     VehicleAttributes?.Count > 0))
                    return true;
                return false;
            }
        }
    }
}
