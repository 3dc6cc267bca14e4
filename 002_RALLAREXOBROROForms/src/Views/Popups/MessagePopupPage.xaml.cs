/*
 * Hosts a caller-supplied view in a popup and reports close-button taps and background taps
 * through the CloseClicked callback. When showClosed is false, the close button is hidden,
 * background taps are ignored and the frame gets uniform padding.
 */
namespace RALLAREX.OBRORO.Forms.Views.Popups {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Rg.Plugins.Popup.Pages;
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePopupPage : PopupPage {
        
        /// <summary>
        /// Set by the caller after construction; while it is null, taps do nothing.
        /// </summary>
        public Action CloseClicked { get; set; }
        
        public MessagePopupPage(bool showClosed, View content) {
            InitializeComponent();
            this.stack.Children.Add(content);
            this.CloseButton.GestureRecognizers.Add(new TapGestureRecognizer {
                Command = new Command(() => CloseClicked?.Invoke())
            });
            this.CloseButton.IsVisible = showClosed;
            // Background dismissal follows the close button's visibility, so a popup without a
            // close button can't be closed by tapping outside it.
            this.CloseWhenBackgroundIsClicked = showClosed;
            if (!showClosed) {
                this.frame.Padding = new Thickness(20, 20, 20, 20);
            }
        }
        
        protected override bool OnBackgroundClicked() {
            // Without this check, background taps on a non-closable popup would still report a
            // close.
            if (this.CloseWhenBackgroundIsClicked) {
                CloseClicked?.Invoke();
            }
            return base.OnBackgroundClicked();
        }
    }
}
