/*
 * An Entry subclass with no added members, which gives it a separate control type.
 */
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Controls
{
    public class OBROROEntry : Entry
    {
        public OBROROEntry() : base()
        {
        }
    }
}
