/*
 * Backs a location disclosure modal whose Data supplies the caller's own Next and Cancel commands.
 * Next checks that location is on and always permitted, then starts monitoring, runs Data's Next
 * and closes the modal. Cancel runs Data's Cancel and closes it. IsCommandsEnabled is off while a
 * command runs and on again when it ends or stops early.
 */
using System.Collections.Generic;
using System.Threading;
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Services;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;

namespace RALLAREX.OBRORO.Core.ViewModels
{
	public class LocationDisclosureViewModel : ViewModelBase
	{
		private bool _IsCommandsEnabled = true;
		/// <summary>
		/// Holds the token of the most recent NextCommand run. Each run cancels the previous token
		/// before storing its own.
		/// </summary>
		private CancellationTokenSource _nextCommandCts;

		public bool IsCommandsEnabled
		{
			get => _IsCommandsEnabled;
			set
			{
				if (_IsCommandsEnabled == value)
                {
                    return;
                }

				Set(() => IsCommandsEnabled, ref _IsCommandsEnabled, value);
				RaisePropertyChanged(nameof(IsCommandsEnabled));
			}
		}

		private LocationDisclosureData _data;

		public LocationDisclosureData Data
		{
			get { return _data; }
			set
			{
				if (Equals(_data, value))
                {
                    return;
                }

				_data = value;
				RaisePropertyChanged(nameof(Data));
			}
		}

		public RelayCommand CancelCommand
		{
			get
			{
				return new RelayCommand(async() =>
                {
	                Analytics.Checkpoint(nameof(CancelCommand));
					IsCommandsEnabled = false;
					Data?.CancelCommand?.Execute(null);
					await NavigationService.DismissModalDialog();
					IsCommandsEnabled = true;
				});
			}
		}

		public RelayCommand NextCommand
		{
			get
			{
				return new RelayCommand(async () =>
				{
					Analytics.Checkpoint(nameof(NextCommand));
					IsCommandsEnabled = false;

					// If location is off the user is asked to enable it. The state is read again
					// afterwards because the prompt may be declined.
					if (!SimpleIoc.Default.GetInstance<LocationMonitorService>().IsLocationEnabled)
					{
						await SimpleIoc.Default.GetInstance<ILocationPermissionService>().AskToTurnLocationServicesOn();
					}

					// If still location is not enabled, do not proceed
					if (!SimpleIoc.Default.GetInstance<LocationMonitorService>().IsLocationEnabled)
                    {
                        IsCommandsEnabled = true;

                        return;
                    }
					else
					{
						// Cancels any earlier run still awaiting EnsureLocationAlwaysOn, so only
						// the newest press continues past that await. Example: press A waits, then
						// press B cancels A's token, and when A resumes it sees cancellation and
						// returns.
						_nextCommandCts?.Cancel(true);

						var cts = new CancellationTokenSource();
						_nextCommandCts = cts;

						bool isAlwaysOn = await SimpleIoc.Default.GetInstance<ILocationPermissionService>().EnsureLocationAlwaysOn();
						// Without always-on permission the run stops with commands re-enabled and
						// monitoring not started.
						if (!isAlwaysOn)
						{
						    Analytics.Checkpoint("Unable to ensure location is always on", new Dictionary<string, string>{{CurrentDriverStatePropertyName, CurrentDriverState.ToString()}});
							IsCommandsEnabled = true;
							return; 
						}

						//This is if multiple clicks happen at once, this method could run in parallel. This check prevents this.
                        if (cts.IsCancellationRequested)
                        {
                            return;
                        }
					}

					// Monitoring starts only after both checks pass. It starts before the caller's
					// Next command runs and before the modal closes.
					SimpleIoc.Default.GetInstance<LocationMonitorService>().StartMonitoringLocation();
					Data?.NextCommand?.Execute(null);
					await NavigationService.DismissModalDialog();

                    IsCommandsEnabled = true;
				});
			}
		}

		public RelayCommand PrivacyPolicyCommand
		{
			get
			{
				return new RelayCommand(async () =>
					{
                        await SimpleIoc.Default.GetInstance<IMDDEssentials>().OpenUrlAsync("https://www.school-transport.example/privacy-policy/");
					});
			}
		}

		public LocationDisclosureViewModel() : base(true, true)
		{

		}
	}
}
