/*
 * Code-behind that builds the XAML legend grid when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IconLegendView : ContentView
	{
		public IconLegendView()
		{
			// Without this call the view shows no icons or labels.
			InitializeComponent();
		}
	}
}
