using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Converters
{
    public class PassengerRequirementLabelConverter : IValueConverter
    {
        Dictionary<string, string> equipmentFriendlyNames = new Dictionary<string, string>
        {
            { "WheelChair", "Wheelchair" },
            { "WC", "Wheelchair" },
            { "SAFETYVEST", "Safety Vest" },
            { "BGUARD", "Buckle Guard" },
            { "CSBOOSTER", "CS - Booster" },
            { "CSTODDLER", "CS - Toddler" }
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var requirement = value?.ToString();
            var label = "UNKNOWN";
            if (requirement != null && equipmentFriendlyNames.ContainsKey(requirement))
            {
                label = equipmentFriendlyNames[requirement];
            }
            return label;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
