using RALLAREX.OBRORO.Core.Models;
using System;
using System.Linq;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Converters
{
    public class TripStopInfoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var info = value as TripStopInfo;

            if (info != null && info is TripStopInfo)
            {
                var number = info.StopNumber;
                number = Math.Min(number, 10);

                if (!info.IsCurrentStop)
                {
                    return $"icon_page_number_gray_{number}.svg";
                }

                return $"icon_page_number_dark_blue_{number}.svg";
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
