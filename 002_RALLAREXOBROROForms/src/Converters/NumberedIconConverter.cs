using System;
using System.Linq;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Converters
{
    public class NumberedIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var number = (int)value;
            number = Math.Min(number, 10);

            if (parameter is string icon)
            {
                return $"{icon}{number}.svg";
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
