/*
 * Shows the location disclosure screen, binding a view model that holds the given data and
 * blocking hardware back until Cancel or Next is chosen.
 */
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LocationDisclosurePage : ContentPage
	{
		LocationDisclosureViewModel _ViewModel = new LocationDisclosureViewModel();

		public LocationDisclosurePage(LocationDisclosureData locationDisclosureData)
		{
			// Data is assigned before binding and InitializeComponent, so the XAML bindings first
			// read a filled view model.
			_ViewModel.Data = locationDisclosureData;
			BindingContext = _ViewModel;
			InitializeComponent ();
		}

		protected override bool OnBackButtonPressed()
		{
			return true;
		}
	}
}
