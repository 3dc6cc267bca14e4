/*
 * Holds a capacity type's name, net change text and sort ordinal.
 */
namespace RALLAREX.OBRORO.Core.Models
{
    public class VehicleCapacityType
    {
        public string Name { get; set; }

        public string NetChange { get; set; }

        public int Ordinal { get; set; }
    }
}
