/*
 * Rider entries for stops: the base carries a type, an ordinal and a display number that is not
 * serialized. RiderPU adds a capacity type, a copay and vehicle attributes, and RiderDO adds a
 * count.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace RALLAREX.OBRORO.Core.Models
{
    public abstract class Rider
    {
        public string RiderType { get; set; }

        public int Ordinal { get; set; }

        [JsonIgnore]
        public int RiderNumber { get; set; }

        [JsonIgnore]
        public virtual bool TypeIsVisible => !string.IsNullOrEmpty(RiderType);

        [JsonIgnore]
        public virtual bool CapacityTypeIsVisible => false;
    }

    [JsonObject(nameof(Rider))]
    public class RiderPU : Rider
    {
        public string CapacityType { get; set; }

        public double CopayAmount { get; set; }

        public List<VehicleAttribute> VehicleAttributes { get; set; }

        [JsonIgnore]
        public string VehicleAttributesCombined => VehicleAttributes != null ? string.Join(", ", VehicleAttributes) : "";

        public override bool CapacityTypeIsVisible => !string.IsNullOrEmpty(CapacityType);
    }

    [JsonObject(nameof(Rider))]
    public class RiderDO : Rider
    {
        public int Count { get; set; }
    }
}
