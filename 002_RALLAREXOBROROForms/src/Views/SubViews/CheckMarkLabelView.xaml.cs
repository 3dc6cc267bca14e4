/*
 * Backs a row with a check-mark icon and a label; Text and ItalicText are bindable, so the label's
 * two spans, bound to this view by name, show them as plain then italic text.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.SubViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckMarkLabelView : ContentView
    {
        /// <summary>
        /// No default value is given, so both properties start as null and the spans stay empty
        /// until set.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(CheckMarkLabelView));
        public static readonly BindableProperty ItalicTextProperty = BindableProperty.Create(nameof(ItalicText), typeof(string), typeof(CheckMarkLabelView));

            public CheckMarkLabelView()
        {
            InitializeComponent();
        }

        public string Text
        {
            get => (string)this.GetValue(TextProperty);
            set => this.SetValue(TextProperty, value);
        }

        public string ItalicText
        {
            get => (string)this.GetValue(ItalicTextProperty);
            set => this.SetValue(ItalicTextProperty, value);
        }
    }
}
