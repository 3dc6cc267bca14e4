using System.Linq;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Extensions
{
    public static class AppExtensions
    {
        public static Style GetStyle(this Application app, string styleName)
        {
            return app.Resources.Where(t => t.Key == styleName).Select(t => t.Value).SingleOrDefault() as Style;
        }

        public static Color GetColor(this Application app, string colorName)
        {
            return (Color)app.Resources.Where(t => t.Key == colorName).Select(t => t.Value).SingleOrDefault();
        }

        public static double GetDouble(this Application app, string name)
        {
            return (double)app.Resources.Where(t => t.Key == name).Select(t => t.Value).SingleOrDefault();
        }
    }
}
