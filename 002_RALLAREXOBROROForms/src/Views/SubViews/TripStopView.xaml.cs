using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.SubViews
{
    /// <summary>
    /// Represents a trip stop summary.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripStopView : ContentView
    {
        /// <summary>
        /// The passengers template property.
        /// </summary>
        public static readonly BindableProperty PassengersTemplateProperty = BindableProperty.Create(
            nameof(PassengersTemplate), typeof(DataTemplate), typeof(TripStopView), default(DataTemplate), defaultBindingMode: BindingMode.OneWay, propertyChanged: OnPassengersTemplatePropertyChanged);

        /// <summary>
        /// Initializes a new instance of the <see cref="TripStopView"/> class.
        /// </summary>
        public TripStopView()
        {
            InitializeComponent();

            UpdatePassengersTemplate();
        }

        /// <summary>
        /// Gets/sets the passengers template.
        /// </summary>
        /// <value>The passengers template.</value>
        public DataTemplate PassengersTemplate
        {
            get => (DataTemplate)GetValue(PassengersTemplateProperty);
            set => SetValue(PassengersTemplateProperty, value);
        }

        /// <summary>
        /// Updates the passengers template.
        /// </summary>
        public void UpdatePassengersTemplate() => BindableLayout.SetItemTemplate(RiderList, PassengersTemplate);

        /// <summary>
        /// Executed when the passengers template changes.
        /// </summary>
        /// <param name="bindable">The bindable object.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        private static void OnPassengersTemplatePropertyChanged(BindableObject bindable, object oldValue, object newValue) => ((TripStopView)bindable).UpdatePassengersTemplate();
    }
}
