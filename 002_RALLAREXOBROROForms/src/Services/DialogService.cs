/*
 * Shows error, message, confirm and named custom dialogs as Rg popups and lets callers await the
 * user's answer. Each public method builds a view and wraps it in a MessagePopupPage. CreateTCS
 * wires the page's buttons to a TaskCompletionSource<bool>, then the page is pushed and the caller
 * awaits the source's task. The task completes with true for the OK or right button and false for
 * close or the left button, and an optional callback runs just before that. Named dialogs go
 * through CreateCustomView, which maps a name to a view and reads its arguments by position.
 */
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Forms.Views.Popups;
using FFImageLoading.Svg.Forms;
using GalaSoft.MvvmLight.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Services
{
    public class DialogService : IMDDDialogService
    {
        public async Task ShowError(string message, string title, string buttonText, Action afterHideCallback)
        {
            // Adapts the plain callback to the Action<bool> shape CreateTCS expects, ignoring the
            // result; clearing the captured variable after the first run makes any later
            // invocation a no-op.
            Action<bool> cb = (r)=>
            {
                if (afterHideCallback != null)
                {
                    afterHideCallback();
                    afterHideCallback = null;
                }
            };

            // Two awaits are needed: this one finishes once the popup is pushed, and the next one
            // once the user closes it.
            var finalTcs = (await CreateAndShowPopup(title, message, buttonText, false, true, cb));
            await finalTcs.Task;
        }

        public Task ShowError(string message, string title)
        {
            // Defaults the button label to "OK" with no callback.
            return ShowError(message, title, "OK", null);
        }

        public Task ShowError(string message, string title, string buttonText)
        {
            return ShowError(message, title, buttonText, null);
        }

        public async Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback)
        {
            Action<bool> cb = (r) =>
            {
                if (afterHideCallback != null)
                {
                    afterHideCallback();
                    afterHideCallback = null;
                }
            };

            // Only the exception's Message is shown; its type and stack trace are not displayed.
            var finalTcs = (await CreateAndShowPopup(title, error.Message, buttonText, false, true, cb));
           
            //wait for it to close before we continue...
            await finalTcs.Task;
        }

        /// <summary>
        /// Passes no button label and showClose true, with no callback.
        /// </summary>
        public async Task ShowMessage(string message, string title)
        {
            //create and show - await
            var finalTcs = (await CreateAndShowPopup(title, message, null, true, false));

            await finalTcs.Task;
        }

        public async Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
        {
            Action<bool> cb = (r) =>
            {
                if (afterHideCallback != null)
                {
                    afterHideCallback();
                    afterHideCallback = null;
                }
            };
            var finalTcs = (await CreateAndShowPopup(title, message, buttonText, true, true, cb));
            await finalTcs.Task;
        }

        public Task ShowMessage(string message, string title, string buttonText)
        {
            // The (Action) cast picks the single-button overload; a bare null would match both the
            // Action and the string buttonCancelText overloads and the call would be ambiguous.
            return ShowMessage(message, title, buttonText, (Action)null);
        }

        public Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText)
        {
            return ShowMessage(message, title, buttonConfirmText, buttonCancelText, null);
        }

        /// <summary>
        /// Uses the two-button view: the callback argument and the returned value are false for
        /// close or the left button and true for the right button.
        /// </summary>
        public async Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText, Action<bool> afterHideCallback)
        {
            var result = await CreateAndShowPopup(title, message, buttonConfirmText, buttonCancelText, afterHideCallback);
            return await result.Task;
        }

        public async Task ShowMessageBox(string message, string title)
        {
            // The two bool arguments select the single-button CreateAndShowPopup overload rather
            // than the one taking a cancel label.
            var finalTcs = (await CreateAndShowPopup(title, message, "OK",true, false));

            await finalTcs.Task;
        }

        /// <summary>
        /// Returns the completion source rather than its task, so callers can first await the push
        /// and then, separately, the user's answer; handlers are wired before the push so the page
        /// is live before it appears.
        /// </summary>
        private async Task<TaskCompletionSource<bool>> CreateAndShowPopup(string title, string message, string buttonText, bool showClose = true, bool showOk = true, Action<bool> afterHideCallbackWithResponse = null)
        {
            var msgView = new MessageView(title, message, buttonText, true);
            var popup = new MessagePopupPage(showClose, msgView);

            var tcs = CreateTCS(popup, msgView, afterHideCallbackWithResponse);
            await PopupNavigation.Instance.PushAsync(popup);

            return tcs;
        }

        private async Task<TaskCompletionSource<bool>> CreateAndShowPopup(string title, string message, string confirmText, string cancelText, Action<bool> afterHideCallbackWithResponse = null)
        {
            var msgView = new TwoButtonMessageView(title, message, confirmText,cancelText);
            // Passes false where the other overload passes showClose; the left button acts as the
            // cancel choice instead.
            var popup = new MessagePopupPage(false, msgView);

            var tcs = CreateTCS(popup, msgView, afterHideCallbackWithResponse);
            await PopupNavigation.Instance.PushAsync(popup);

            return tcs;
        }

        private TaskCompletionSource<bool> CreateTCS(MessagePopupPage messagePopup, MessageView messageView, Action<bool> afterHideCallbackWithResponse = null)
        {
            var tcs = new TaskCompletionSource<bool>();

            // Close and OK each run the callback before completing the task; TrySetResult ignores
            // a second click instead of throwing, and the page removal is started without being
            // awaited.
            messagePopup.CloseClicked = () => {

                 afterHideCallbackWithResponse?.Invoke(false);

                 tcs.TrySetResult(false);
                 PopupNavigation.Instance.RemovePageAsync(messagePopup);

             };

            messageView.OkClicked = () => {

                 afterHideCallbackWithResponse?.Invoke(true);

                 tcs.TrySetResult(true);
                 PopupNavigation.Instance.RemovePageAsync(messagePopup);

             };

            return tcs;
        }

        private TaskCompletionSource<bool> CreateTCS(MessagePopupPage messagePopup, TwoButtonMessageView messageView, Action<bool> afterHideCallbackWithResponse = null)
        {
            var tcs = new TaskCompletionSource<bool>();

            // The chained assignment gives the page's close and the left button one shared
            // handler, so both answer false.
            messagePopup.CloseClicked = messageView.LeftButtonClicked = () => {

                 afterHideCallbackWithResponse?.Invoke(false);

                 tcs.TrySetResult(false);
                 PopupNavigation.Instance.RemovePageAsync(messagePopup);

             };

            messageView.RightButtonClicked = () => {

                 afterHideCallbackWithResponse?.Invoke(true);

                 tcs.TrySetResult(true);
                 PopupNavigation.Instance.RemovePageAsync(messagePopup);

             };

            return tcs;
        }


        /// <summary>
        /// Dialog names listed here get false as the popup's first constructor argument, the value
        /// CreateAndShowPopup fills from showClose.
        /// </summary>
        private List<string> CustomModalDialogs = new List<string>()
        {
            "NoShowSuccessView",
        };
        /// <summary>
        /// The task is completed only by the page's CloseClicked handler, always with false, so the
        /// returned value never reports a confirmation.
        /// </summary>
        public async Task<bool> ShowNamedDialog(string dialogName, params object[] values)
        {

            // An unknown name throws ArgumentOutOfRangeException here, before any page is created
            // or pushed.
            ContentView customView = CreateCustomView(dialogName, values);
            var popupView = new MessagePopupPage(!CustomModalDialogs.Contains(dialogName), customView);

            var popupNavigation = PopupNavigation.Instance;

            var tcs = new TaskCompletionSource<bool>();

            popupView.CloseClicked = () =>
            {
                tcs.TrySetResult(false);
                popupNavigation.RemovePageAsync(popupView);
            };

            await popupNavigation.PushAsync(popupView);

            return await tcs.Task;
        }

        /// <summary>
        /// Too few values throw IndexOutOfRangeException, and an `as` cast of the wrong type passes
        /// null to the view instead of failing.
        /// </summary>
        private static ContentView CreateCustomView(string dialogName, object[] values)
        {
            switch (dialogName)
            {
                case nameof(IemiAuthorizedView):
                    {
                        // expected types:
                        // (string, string, string, string)
                        return new IemiAuthorizedView(values[0] as string, values[1] as string, values[2] as string, values[3] as string);
                    }
                // Both NoShow names build NoShowView; the leading bool tells success (true) from
                // failure (false), and the failure case takes a message string instead of a stop.
                case "NoShowSuccessView":
                    {
                        // expected types:
                        // (PassengerTripStopPU, ICommand)
                        return new NoShowView(true, values[0] as Core.Models.PassengerTripStopPU, values[1] as System.Windows.Input.ICommand);
                    }
                case "NoShowFailedView":
                    {
                        // expected types:
                        // (string)
                        return new NoShowView(false, values[0] as string, null);
                    }
                case nameof(IconLegendView):
                    {
                        return new IconLegendView();
                    }

                case nameof(ClientTermsView):
                    {
                        // expected types
                        // (string)
                        return new ClientTermsView(values[0] as string);
                    }
                // Unlike the other cases these are direct casts, so a wrong type throws
                // InvalidCastException and a null second value throws NullReferenceException on
                // unboxing.
                case nameof(PassengerDetailsView):
                    {
                        // expected types:
                        // (Rider, bool)
                        return new PassengerDetailsView((Core.Models.Packets.Common.Rider)values[0], (bool)values[1]);
                    }
                case nameof(AppUpdateView):
                    {
                        // expected types:
                        // (string)
                        return new AppUpdateView(values[0] as string);
                    }
            }

            throw new ArgumentOutOfRangeException();
        }
    }
}
