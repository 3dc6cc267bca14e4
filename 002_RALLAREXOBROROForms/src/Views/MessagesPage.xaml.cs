/*
 * Keeps a chat-style message list scrolled to its newest entry and manages the message editor's
 * focus. Both view models come from the shared container and are held for the page's lifetime.
 * Collection changes and list resizes both lead to ScrollToBottom. Menu toggles on the main view
 * model unfocus the editor.
 */
using RALLAREX.OBRORO.Core.ViewModels;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagesPage : ContentPage {

        private MessagesViewModel _messagesViewModel = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<MessagesViewModel>();
        private MainViewModel _mainViewModel = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<MainViewModel>();

        public MessagesPage() {
            // The view model is assigned before InitializeComponent so XAML bindings resolve
            // against it. Named elements such as MessageListView exist only after
            // InitializeComponent, so the handlers below must be attached after that call.
            BindingContext = _messagesViewModel;
            InitializeComponent();


            _messagesViewModel.Messages.CollectionChanged += Messages_CollectionChanged;
            _messagesViewModel.PropertyChanged += MessagesViewModel_PropertyChanged;
            MessageListView.SizeChanged += MessageListView_SizeChanged;


            MessageListView.VerticalOptions = LayoutOptions.FillAndExpand;

            _mainViewModel.PropertyChanged += MainViewModel_PropertyChanged;
        }

        private void MainViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "IsMenuOpen") {
                // Dismiss keyboard when the menu is toggled
                MessagesEditor.Unfocus();
            }
        }

        private async void MessageListView_SizeChanged(object sender, System.EventArgs e) {
            // A short pause lets the resized list settle before scrolling; the scroll is not
            // animated, since it follows a resize.
            await Task.Delay(50);

            ScrollToBottom(false);
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            _messagesViewModel.ViewWillAppear("MessagesView");
        }

        void MessageListView_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e) {

            // Setting SelectedItem to null raises ItemSelected again; the null check stops that
            // second call from doing anything.
            if (MessageListView.SelectedItem != null) {

                MessageListView.SelectedItem = null;
            }
        }

        void MessagesViewModel_PropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == "Messages") {
                // When the view model swaps in a new collection, the handler is attached to it so
                // auto-scroll follows the new list.
                _messagesViewModel.Messages.CollectionChanged += Messages_CollectionChanged;
            }
        }

        private void Messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            ScrollToBottom(true);
        }

        private void ScrollToBottom(bool animate = true) {
            // With no messages, the index would be -1, so nothing is scrolled. With 5 messages, it
            // scrolls to index 4.
            if (_messagesViewModel.Messages.Count > 0) {
                MessageListView.ScrollTo(_messagesViewModel.Messages.Count - 1, 0, ScrollToPosition.End, animate);
            }
        }
    }
}
