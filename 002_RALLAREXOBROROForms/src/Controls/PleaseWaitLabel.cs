using System;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Controls
{
    class PleaseWaitLabel : Label
    {

        public PleaseWaitLabel()
        {
            Device.StartTimer(new TimeSpan(0, 0, 1), CallBack);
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
