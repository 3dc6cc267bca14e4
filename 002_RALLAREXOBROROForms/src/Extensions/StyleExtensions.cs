using System.Linq;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Extensions
{
    public static class StyleExtensions
    {
        public static T GetDeepSetterValue<T>(this Style style, string setterName)
        {
            var setter = style.Setters.FirstOrDefault(s => s.Property.PropertyName == setterName);
            var styleBase = style.BasedOn;

            while (setter == null && styleBase != null)
            {
                setter = styleBase.Setters.FirstOrDefault(s => s.Property.PropertyName == setterName);
                styleBase = styleBase.BasedOn;
            }

            return (T)setter?.Value;
        }
    }
}
