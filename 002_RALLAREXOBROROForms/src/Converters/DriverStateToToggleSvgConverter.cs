using RALLAREX.OBRORO.Core.Models.Packets;
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Converters
{
    public class DriverStateToToggleSvgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is StateChangeType)
            {
                var type = (StateChangeType)value;
                switch (type)
                {
                    case StateChangeType.None:
                    case StateChangeType.BreakStart:
                    case StateChangeType.DutyStart:
                        return "icon_toggle_off.svg";

                    case StateChangeType.DutyEnd:
                    case StateChangeType.BreakEnd:
                        return "icon_toggle_on.svg";
                }
            }

            return "icon_toggle_off.svg";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
