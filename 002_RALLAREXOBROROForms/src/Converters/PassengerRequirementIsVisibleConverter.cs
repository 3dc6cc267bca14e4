using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Converters
{
    public class PassengerRequirementIsVisibleConverter : IValueConverter
    {
        List<string> visibleAttributes = new List<string>
        {
            "WheelChair", "WC", "SAFETYVEST", "BGUARD", "CSBOOSTER", "CSTODDLER"
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return visibleAttributes.Contains(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
