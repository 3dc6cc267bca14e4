using System;
using RALLAREX.OBRORO.Core.Helpers;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Analytics;


namespace RALLAREX.OBRORO.Core.ViewModels
{
	public class DailyVehicleInspectionViewModel : ViewModelBase
	{
		public RelayCommand ConfirmCommand
		{
			get
			{
				return new RelayCommand(async () =>
				{
					Analytics.Checkpoint(nameof(ConfirmCommand));
					// This view/viewmodel only appears if covid has already been cleared, therefore, don't 
					// call AfterCovidScreeningPassed() as it is really meant to be called after successful login
                    new CovidHelper().UpdateLastCovidCheck();
					await NavigationService.DismissModalDialog();
				});
			}
		}

		public DailyVehicleInspectionViewModel() : base(true, true)
		{
		}
	}
}
