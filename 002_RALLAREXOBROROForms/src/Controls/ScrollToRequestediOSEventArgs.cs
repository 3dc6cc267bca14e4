using System;

namespace RALLAREX.OBRORO.Forms.Controls
{
    public class ScrollToRequestediOSEventArgs : EventArgs
    {
        public int Index { get; set; }

        public bool Animate { get; set; }
    }
}
