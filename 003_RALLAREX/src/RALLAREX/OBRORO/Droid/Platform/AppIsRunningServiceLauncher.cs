using Android.App;
using Android.Content;
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Droid.Services;

namespace RALLAREX.OBRORO.Droid.Platform
{
    public class AppIsRunningServiceLauncher : IAppIsRunningServiceLauncher
    {
        public void StartService()
        {
            AppCompatHelper.StartForegroundServiceCompat<AppIsRunningService>(Application.Context);
        }

        public void StopService()
        {
            Application.Context.StopService(new Intent(Application.Context, typeof(AppIsRunningService)));
        }
    }
}
