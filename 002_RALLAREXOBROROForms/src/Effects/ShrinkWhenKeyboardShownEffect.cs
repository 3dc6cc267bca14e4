using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Effects
{
    public class ShrinkWhenKeyboardShownEffect : RoutingEffect
    {
        public ShrinkWhenKeyboardShownEffect() : base("OBRORO." + nameof(ShrinkWhenKeyboardShownEffect))
        {
        }
    }
}
