/*
 * Converts a coordinate scaled by one million to degrees, so 40123456 becomes 40.123456.
 */
namespace RALLAREX.OBRORO.Core.Helpers
{
    public class LocationHelper
    {
        public LocationHelper()
        {
        }

        public static double ConvertFromRhapsody(double latOrLng)
        {
            return latOrLng / 1000000.0;
        }
    }
}
