/*
 * A separate control type derived from OBROROEntry that adds no members of its own.
 */
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Controls
{
    public class OBROROPwdEntry : OBROROEntry
    {
        public OBROROPwdEntry() : base()
        {
        }
    }
}
