/*
 * Keeps a header's two labels, an info image's visibility and a tap action on its right-hand area
 * in step with four bindable properties. Each property's change callback casts the bindable object
 * to HeaderView and calls one Update method. That method copies the current property values onto
 * the named elements that InitializeComponent creates. The constructor runs all three Update
 * methods once, so the elements start out matching the properties before any callback has fired.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.SubViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderView : ContentView
    {
        #region Bindable Properties

        /// <summary>
        /// LeftText and RightText default to null and bind two-way. A change to either one
        /// refreshes both labels through UpdateText.
        /// </summary>
        public static readonly BindableProperty LeftTextProperty =
            BindableProperty.Create(
                propertyName: "LeftText",
                returnType: typeof(string),
                declaringType: typeof(HeaderView),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnLeftTextPropertyChanged);

        public static readonly BindableProperty RightTextProperty =
            BindableProperty.Create(
                propertyName: "RightText",
                returnType: typeof(string),
                declaringType: typeof(HeaderView),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnRightTextPropertyChanged);

        /// <summary>
        /// A new command value rebuilds the tap recognizer rather than patching the existing one;
        /// see UpdateCommands.
        /// </summary>
        public static readonly BindableProperty RightTappedCommandProperty =
            BindableProperty.Create(
                propertyName: "RightTappedCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(HeaderView),
                defaultValue: default(ICommand),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnRightTappedCommandPropertyChanged);

        /// <summary>
        /// One-way binding: only the binding source drives the info image's visibility.
        /// </summary>
        public static readonly BindableProperty IsSvgVisibleProperty =
            BindableProperty.Create(
                propertyName: "IsSvgVisible",
                returnType: typeof(bool),
                declaringType: typeof(HeaderView),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnIsSvgVisibleChanged);

        #endregion

        #region Property Changed Methods

        private static void OnIsSvgVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (HeaderView)bindable;
            control.UpdateSvg();
        }

        private static void OnRightTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (HeaderView)bindable;
            control.UpdateText();
        }

        private static void OnLeftTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (HeaderView)bindable;
            control.UpdateText();
        }

        private static void OnRightTappedCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (HeaderView)bindable;
            control.UpdateCommands();
        }

        #endregion

        #region Exposed Properties

        public string LeftText
        {
            get { return (string)GetValue(LeftTextProperty); }
            set { SetValue(LeftTextProperty, value); }
        }

        public string RightText
        {
            get { return (string)GetValue(RightTextProperty); }
            set { SetValue(RightTextProperty, value); }
        }

        public ICommand RightTappedCommand
        {
            get { return (ICommand)GetValue(RightTappedCommandProperty); }
            set { SetValue(RightTappedCommandProperty, value); }
        }

        public bool IsSvgVisible
        {
            get { return (bool)GetValue(IsSvgVisibleProperty); }
            set { SetValue(IsSvgVisibleProperty, value); }
        }

        #endregion

        /// <summary>
        /// The Update calls must follow InitializeComponent, because they write to RightLabel,
        /// LeftLabel, RightStack and InfoSvg, which exist only after it runs.
        /// </summary>
        public HeaderView()
        {
            InitializeComponent();

            UpdateText();
            UpdateCommands();
            UpdateSvg();
        }

        /// <summary>
        /// Copies both strings even when only one changed, so the two labels always mirror the
        /// current property values together.
        /// </summary>
        public void UpdateText()
        {
            RightLabel.Text = RightText;
            LeftLabel.Text = LeftText;
        }

        public void UpdateCommands()
        {
            // Clearing first keeps exactly one recognizer on RightStack. Without it, every command
            // change would add another, and a single tap would run the old commands as well as the
            // new one.
            RightStack.GestureRecognizers.Clear();
            RightStack.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = RightTappedCommand
                });
        }

        /// <summary>
        /// Maps the bool straight onto InfoSvg, so false hides the image and true shows it.
        /// </summary>
        public void UpdateSvg()
        {
            InfoSvg.IsVisible = IsSvgVisible;
        }
    }
}
