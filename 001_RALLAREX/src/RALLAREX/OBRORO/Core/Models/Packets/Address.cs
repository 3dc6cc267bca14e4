/*
 * Holds a place description and comment with coordinates stored as whole microdegrees, and derives
 * decimal-degree and display forms that Json.NET skips when serializing.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class Address
    {
        public string Description { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Stored value 45123456 reads as 45.123456 through LatitudeFixed.
        /// </summary>
        public long Latitude { get; set; }
        public long Longitude { get; set; }
        [JsonIgnore]
        public double LatitudeFixed { get { return Latitude / 1000000.0; } }
        [JsonIgnore]
        public double LongitudeFixed { get { return Longitude / 1000000.0; } }
        [JsonIgnore]
        public string AsCoordinatesString { get { return (Latitude/1000000.0).ToString(CultureInfo.InvariantCulture) + "," + (Longitude/1000000.0).ToString(CultureInfo.InvariantCulture); } }
        
        [JsonIgnore]
        public string DescriptionForUI
        { 
            get 
            {
                // Null or empty descriptions come back unchanged.
                if(string.IsNullOrEmpty(this.Description))
                {
                    return this.Description;
                }
                // Trims spaces, then dots, then commas, so "12 Oak Rd. " becomes "12 Oak Rd".
                return this.Description.TrimEnd(' ').TrimEnd('.').TrimEnd(',');
            } 
        }
    }
}
