/*
 * Re-prompts for the driver's PIN. Init fills DriverId from stored settings, the login command
 * checks the PIN and runs the inherited login, and a successful sign-in hides the password prompt
 * dialog. IsLoading blocks re-entry while a login is running.
 */
using System;
using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models.Packets;
using GalaSoft.MvvmLight.Ioc;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    public class PromptPasswordViewModel : AuthenticationViewModelBase
    {
        public PromptPasswordViewModel() : base(false, false)
        {
        }

        protected override async Task LoginCommandHandlerAsync()
        {
            // Ignores further taps while a login is running, so two sign-ins cannot overlap.
            if (this.IsLoading) return;
            try
            {
                if (string.IsNullOrWhiteSpace(this.DriverPin))
                {
                    // An empty or whitespace-only PIN records the mandatory-PIN error and returns
                    // before any login is tried.
                    this.AddToErrorMessageList(null, HiOpsMessageCode.MANDATORYDRIVERPIN);
                    return;
                }

                this.IsLoading = true;
                await this.LoginAsync();
            }
            catch (Exception ex)
            {
                // Exceptions are tracked and not rethrown, so a failed login does not escape the
                // command.
                Analytics.TrackException("Exception in PromptPasswordViewModel.LoginCommandHandlerAsync", ex);
            }
            finally
            {
                // Also runs after the validation return, so IsLoading is cleared on every path.
                this.IsLoading = false;
            }
        }

        public void Init()
        {
            // Prefills the driver from the stored current driver ID, so only the PIN has to be
            // entered.
            this.DriverId = AppSettings.CurrentDriverID;
        }

        protected override Task OnSignInSuccessful(SigninResponseBody body)
        {
            SimpleIoc.Default.GetInstance<IPromptPasswordDialogService>().HidePromptPassword();
            return Task.CompletedTask;
        }
    }
}
