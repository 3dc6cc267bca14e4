using System;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Converters
{
    public class StringIsNotNullOrEmptyConvterer : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is string && !string.IsNullOrEmpty((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
