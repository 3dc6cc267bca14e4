/*
 * Modal confirmation that broadcasts CovidCleaningDismissedMessage and then closes itself. Unlike
 * the cached commands elsewhere, ConfirmCommand builds a new command on every read.
 */
using GalaSoft.MvvmLight.Command;
using RALLAREX.OBRORO.Core.Services;
using RALLAREX.OBRORO.Core.Services.Messaging.Messages;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    public class CovidCleaningViewModel : ViewModelBase
    {
        public CovidCleaningViewModel() : base()
        {
        }

        public RelayCommand ConfirmCommand
            => new RelayCommand(async () =>
            {
                Analytics.Checkpoint("ConfirmCommand");

                MessagingService.Send(new CovidCleaningDismissedMessage());
                await NavigationService.DismissModalDialog();
            });
    }
}
