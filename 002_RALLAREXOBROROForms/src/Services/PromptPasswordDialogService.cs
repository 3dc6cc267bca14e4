/*
 * Shows and hides one lazily built password prompt popup. EnsureViewIsCreated builds the view and
 * page together on first use, and IsShowing checks the Rg popup stack, so ShowPromptPassword does
 * not push the page while it is already on the stack.
 */
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Forms.Views;
using RALLAREX.OBRORO.Forms.Views.Popups;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Services
{
    public class PromptPasswordDialogService : IPromptPasswordDialogService
    {
        MessagePopupPage _promptPasswordPopupPage;
        PromptPasswordView _promptPasswordView;
        
        public void HidePromptPassword()
        {
            if (IsShowing)
            {
                PopupNavigation.Instance.RemovePageAsync(_promptPasswordPopupPage);
            }
        }

        public void ShowPromptPassword()
        {
            EnsureViewIsCreated();
            

            if (!IsShowing)
            {
                PopupNavigation.Instance.PushAsync(_promptPasswordPopupPage);
            }
        }

        public void Dispose()
        {
            // Removes the page before dropping both references, so the next Show builds a new
            // view.
            HidePromptPassword();
            _promptPasswordPopupPage = null;
            _promptPasswordView = null;
        }

        private void EnsureViewIsCreated()
        {
            if (_promptPasswordView == null)
            {
                _promptPasswordView = new PromptPasswordView();
                // Unlike the loading and GPS popups, this page gets true as its first argument and
                // its CloseClicked handler removes it, so the user can dismiss it.
                _promptPasswordPopupPage = new MessagePopupPage(true, _promptPasswordView);
                _promptPasswordPopupPage.CloseClicked = () => {

                    PopupNavigation.Instance.RemovePageAsync(_promptPasswordPopupPage);
                
            };
            }
        }

        public bool IsShowing
        {
            get
            {
                return _promptPasswordPopupPage != null && PopupNavigation.Instance.PopupStack.Contains(_promptPasswordPopupPage);
            }
        }
    }
}
