/*
 * Backs a screen that sends the user to a new app. RedirectAppStore opens AppSettings.NewAppUrl
 * through IMDDEssentials, tracks any exception instead of rethrowing it, and clears IsLoading in
 * every case. RedirectCommand only records an analytics checkpoint. A fresh instance of each
 * command is built on every property read.
 */
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Interfaces;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using System;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    public class UpdateNewAppViewModel : ViewModelBase
    {
        public RelayCommand RedirectAppStore
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    Analytics.Checkpoint("RedirectAppStore");

                    try
                    {
                        await SimpleIoc.Default.GetInstance<IMDDEssentials>().OpenUrlAsync(AppSettings.NewAppUrl);
                    }
                    catch (Exception e)
                    {
                        Analytics.TrackException("RedirectAppStore Exception", e);
                    }
                    finally
                    {
                        // Runs whether or not opening the URL succeeded, so the loading state is
                        // always cleared.
                        IsLoading = false;
                    }
                });
            }
        }

        public UpdateNewAppViewModel() : base(true, true)
        {
        }

        public RelayCommand RedirectCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Analytics.Checkpoint("RedirectCommand");
                });
            }
        }
    }
}
