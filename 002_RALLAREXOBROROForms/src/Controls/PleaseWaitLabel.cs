using System;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Controls
{
    class PleaseWaitLabel : Label
    {

        public PleaseWaitLabel()
        {
            // The timer holds the label weakly, so it stops once the label is gone
            var label = new WeakReference<PleaseWaitLabel>(this);
            Device.StartTimer(new TimeSpan(0, 0, 1), () => label.TryGetTarget(out var target) && target.CallBack());
        }

        private bool CallBack()
        {
            if (Text == "...")
            {
                Text = "";
            }
            else
            {
                Text += ".";
            }

            return true;
        }
    }
}
