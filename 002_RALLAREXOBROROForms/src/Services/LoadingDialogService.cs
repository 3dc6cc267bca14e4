/*
 * Keeps one lazily built loading popup whose text can be changed whether it is shown or hidden.
 * EnsureViewIsCreated creates the view and its page together, and IsShowing checks the Rg popup
 * stack, so repeated ShowLoading calls push the page only once.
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
    public class LoadingDialogService : ILoadingDialogService
    {
        MessagePopupPage _loadingPopupPage;
        LoadingView _loadingView;
        
        public void HideLoading()
        {
            if (IsShowing)
            {
                PopupNavigation.Instance.RemovePageAsync(_loadingPopupPage);
            }
        }

        public void SetLoadingText(string loadingText)
        {
            EnsureViewIsCreated();
            _loadingView.LoadingText = loadingText;
        }

        public void ShowLoading(string loadingText = null)
        {
            EnsureViewIsCreated();

            if (!IsShowing)
            {
                // Text is set only when the popup is about to appear; calling ShowLoading while it
                // is already up keeps the old text, so SetLoadingText is the way to change it
                // then.
                _loadingView.LoadingText = loadingText;
                PopupNavigation.Instance.PushAsync(_loadingPopupPage);
            }
            
        }

        public void Dispose()
        {
            HideLoading();
            _loadingPopupPage = null;
            _loadingView = null;
        }

        private void EnsureViewIsCreated()
        {
            if (_loadingView == null)
            {
                _loadingView = new LoadingView();
                _loadingPopupPage = new MessagePopupPage(false, _loadingView);
            }
        }

        public bool IsShowing
        {
            get
            {
                return _loadingPopupPage != null && PopupNavigation.Instance.PopupStack.Contains(_loadingPopupPage);
            }
        }
    }
}
