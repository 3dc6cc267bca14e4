using Xamarin.Essentials;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Helpers
{
    public static class DeviceDisplayHelper
    {
        public static int ScreenHeight
        {
            get { return (int)(DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density); }
        }
    }
}
