using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Svg.Platform;
using RALLAREX.OBRORO.Forms.Extensions;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Helpers
{
    public class SvgHelper
    {
        public static void PreloadMenuSvgs()
        {
            var menuMessageHeight = Application.Current.GetDouble("MenuMessageIconHeight");
            ImageService.Instance.LoadCompiledResource("icon_messages.svg").WithCustomDataResolver(new SvgDataResolver(0, (int)menuMessageHeight, true)).Preload();

            var menuReportHeight = Application.Current.GetDouble("MenuReportIconHeight");
            ImageService.Instance.LoadCompiledResource("icon_report_incident.svg").WithCustomDataResolver(new SvgDataResolver(0, (int)menuReportHeight, true)).Preload();

            var menuRttHeight = Application.Current.GetDouble("MenuRTTIconHeight");
            ImageService.Instance.LoadCompiledResource("icon_rtt.svg").WithCustomDataResolver(new SvgDataResolver(0, (int)menuRttHeight, true)).Preload();

            var menuLogoutHeight = Application.Current.GetDouble("MenuLogoutIconHeight");
            ImageService.Instance.LoadCompiledResource("icon_logout.svg").WithCustomDataResolver(new SvgDataResolver(0, (int)menuLogoutHeight, true)).Preload();
        }
    }
}
