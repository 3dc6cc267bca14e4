/*
 * A ListView that turns scroll-to-row calls into an event carrying the row index and animation
 * flag, for subscribers to act on.
 */
using System;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Controls
{
    public class OBROROMessageListView : ListView
    {
        public event EventHandler<ScrollToRequestediOSEventArgs> ScrollToRowOniOSRequested;

        public void ScrollToRowOniOS(int index, bool animate = true)
        {
            // With no subscribers the request is simply dropped.
            ScrollToRowOniOSRequested?.Invoke(this, new ScrollToRequestediOSEventArgs { Index = index, Animate = animate });
        }
        public OBROROMessageListView() : base()
        {
        }
    }
}
