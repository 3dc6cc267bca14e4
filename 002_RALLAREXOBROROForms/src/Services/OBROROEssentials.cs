/*
 * Opens a URL in the browser, using the system-preferred mode on Android and an external browser
 * on every other platform; the returned task is the launch call's own task.
 */
using RALLAREX.OBRORO.Core.Interfaces;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Services
{
    public class OBROROEssentials : IMDDEssentials
    {
        public Task OpenUrlAsync(string url)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                return Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
            }
            else
            {
                return Browser.OpenAsync(url, BrowserLaunchMode.External);
            }
        }
    }
}
