using RALLAREX.OBRORO.Core.Models;
using System;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Converters
{
    public class TripIndicatorConverter : IValueConverter
    {
        private readonly string _completedSvg = "icon_complete.svg";
        private readonly string _completedSelectedSvg = "icon_complete_selected.svg";
        private readonly string _indicatorSvg = "icon_indicator.svg";
        private readonly string _indicatorSelectedSvg = "icon_indicator_selected.svg";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TripIndicatorStateEnum)
            {
                switch ((TripIndicatorStateEnum)value)
                {
                    case TripIndicatorStateEnum.COMPLETED_NOT_SELECTED:
                        return _completedSvg;
                    case TripIndicatorStateEnum.COMPLETED_SELECTED:
                        return _completedSelectedSvg;
                    case TripIndicatorStateEnum.NOT_SELECTED:
                        return _indicatorSvg;
                    case TripIndicatorStateEnum.SELECTED:
                        return _indicatorSelectedSvg;
                }
            }
            return _indicatorSvg;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
