// Stands in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that hosts the Forms application,
// shows its main page on the phone's screen, passes the activity's pause and resume on as sleep and resume, and the
// back key on to the visible page.
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        Application _application;
        bool _resumed;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application;
            Phone.BackPressedHandler = Screen.BackButtonPressed;
            Screen.Attach(this, application);
            application.SendStart();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _application?.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_resumed)
                _application?.SendResume();
            _resumed = true;
        }
    }
}
