/*
 * Carries two commands, one for moving on and one for cancelling, as settable properties.
 */
using System.Windows.Input;

namespace RALLAREX.OBRORO.Core.Models
{
    public class LocationDisclosureData
    {
        public ICommand NextCommand { get; set; }
        public ICommand CancelCommand { get; set; }
    }
}
