using RALLAREX.OBRORO.Core.Models.Packets.Common;
using System;
using System.Linq;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Converters
{
    public class IconVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var rider = value as Rider;
            var attribute = parameter as string;
            if (attribute == "WHEELCHAIR")
            {
                return rider?.Capacity == "WC" || rider?.Capacity == "WheelChair";
            }
            return rider?.VehicleAttributes?.Contains(attribute);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
