namespace SymeFen.Core
{
    /// <summary>
    /// A GPS fix: latitude and longitude in degrees, heading -1 when unknown, accuracy in metres
    /// </summary>
    public class Coordinate
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
        public double AccuracyMeters { get; set; }
    }
}
