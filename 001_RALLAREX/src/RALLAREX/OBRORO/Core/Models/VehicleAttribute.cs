/*
 * A named, ordered vehicle attribute whose text form is its name.
 */
namespace RALLAREX.OBRORO.Core.Models
{
    public class VehicleAttribute
    {
        public string Name { get; set; }

        public int Ordinal { get; set; }

        public override string ToString() => Name;
    }
}
