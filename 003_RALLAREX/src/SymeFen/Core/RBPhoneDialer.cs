/*
 * Opens the phone's dialer prefilled with the number through an ACTION_DIAL tel: URI, which needs
 * no call permission and does not place the call. Nothing happens when MainActivity has not been
 * created.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SymeFen.Core.Interfaces;

namespace SymeFen.Core
{
    public class RBPhoneDialer : IPhoneDialer
    {
        public void DialNumber(string number)
        {
            var uri = Android.Net.Uri.Parse($"tel:{number}");
            var intent = new Intent(Intent.ActionDial, uri);

            //Force it to open in the context we want.
            if (RALLAREX.OBRORO.Forms.Droid.MainActivity.Instance != null)
            {
                RALLAREX.OBRORO.Forms.Droid.MainActivity.Instance.StartActivity(intent);
            }
        }
    }
}
