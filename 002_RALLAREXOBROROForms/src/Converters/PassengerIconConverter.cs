using System;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Converters
{
    public class PassengerIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? "icon_arrow_up.svg" : "icon_arrow_down.svg";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
