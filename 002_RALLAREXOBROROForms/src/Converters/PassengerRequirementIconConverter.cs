using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Converters
{
    public class PassengerRequirementIconConverter : IValueConverter
    {
        Dictionary<string,string> requirementsIcons = new Dictionary<string, string>
        {
            {"WheelChair", "icon_wheelchair.svg" },
            {"WC", "icon_wheelchair.svg" },
            {"SAFETYVEST", "icon_safety_vest.svg" },
            {"BGUARD", "icon_buckle_guard.svg" },
            {"CSBOOSTER", "icon_booster_seat.svg" },
            {"CSTODDLER", "icon_car_seat.svg" }

        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var requirement = value?.ToString();
            var icon = "icon_wheelchair.svg";
            if (requirement != null && requirementsIcons.ContainsKey(requirement))
            {
                icon = requirementsIcons[requirement];
            }
            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
