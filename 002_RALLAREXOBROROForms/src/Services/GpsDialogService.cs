/*
 * Shows and hides a single reusable GPS-disabled popup whose button opens the app's settings page.
 * The page is built on the first ShowGpsDisabled and kept in a field. IsShowing checks the Rg
 * popup stack, so Show and Hide add or remove the page only when needed. Push and remove calls are
 * started without being awaited.
 */
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Forms.Views;
using RALLAREX.OBRORO.Forms.Views.Popups;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SymeFen;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Services
{
    public class GpsDialogService : IGpsDialogService
    {
        MessagePopupPage _gpsPopupPage;
        
        public void HideGpsDisabled()
        {
            if (IsShowing)
            {
                PopupNavigation.Instance.RemovePageAsync(_gpsPopupPage);
            }
        }

        public void ShowGpsDisabled()
        {
            if (_gpsPopupPage == null)
            {
                _gpsPopupPage = CreateView();
            }


            if (!IsShowing)
            {
                PopupNavigation.Instance.PushAsync(_gpsPopupPage);
            }
        }

        public bool IsShowing
        {
            get
            {
                return _gpsPopupPage != null && PopupNavigation.Instance.PopupStack.Contains(_gpsPopupPage);
            }
        }

        private MessagePopupPage CreateView()
        {
            // DeviceInfo must be registered in SimpleIoc before the first ShowGpsDisabled; its
            // ApplicationName goes into the message text.
            var deviceInfo = SimpleIoc.Default.GetInstance<SymeFen.DeviceInfo>();
            var gpsDisabledView = new GpsDisabledView
            {
                OpenSettingsClickedCommand = new Xamarin.Forms.Command(() => {
                    AppInfo.ShowSettingsUI();
                }),
                Text = "GPS not enabled. " + deviceInfo.ApplicationName + " will not function until it is enabled."
            };
            return new MessagePopupPage(false, gpsDisabledView);
        }

        public void Dispose()
        {
            // Hides first so the popup does not stay on screen after the field is cleared; the
            // next Show then builds a fresh page.
            HideGpsDisabled();
            _gpsPopupPage = null;
           
        }
    }
}
