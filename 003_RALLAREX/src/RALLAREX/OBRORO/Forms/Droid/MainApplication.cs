using System;
using Android.App;
using Android.Runtime;
using Shiny;

namespace RALLAREX.OBRORO.Forms.Droid
{
    [Application]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            AndroidShinyHost.Init(this, new OBROROStartup());
        }
    }
}
