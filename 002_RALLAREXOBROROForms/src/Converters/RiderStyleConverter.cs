using RALLAREX.OBRORO.Core.Models.Packets.Common;
using System;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Converters
{
    public class RiderStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var rider = value as Rider;
            return rider?.ShouldLink ?? false ? (Style)Application.Current.Resources["MediumLinkLabel"] : (Style)Application.Current.Resources["MediumLeftLabel"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
