/*
 * Gives a list cell a bindable boolean IsAcknowledged that a bound item can set.
 */
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Controls
{
    public class MessageViewCell : ViewCell
    {
        public bool IsAcknowledged
        {
            get { return (bool)GetValue(IsAcknowledgedProperty); }
            set { SetValue(IsAcknowledgedProperty, value); }
        }

        /// <summary>
        /// Registered under the name IsAcknowledged with default false; one-way mode means values
        /// flow only from the binding source into the cell.
        /// </summary>
        public static readonly BindableProperty IsAcknowledgedProperty = BindableProperty.Create("IsAcknowledged", typeof(bool), typeof(MessageViewCell), false, BindingMode.OneWay, propertyChanged: OnIsAcknowledgedPropertyChanged);

        private static void OnIsAcknowledgedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }
    }
}
