using RALLAREX.OBRORO.Core.ViewModels;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.DataTemplateSelectors
{
    public class MessageDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MessageToDriverTemplate { get; set; }
        public DataTemplate MessageFromDriverTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var message = item as MessageItemViewModel;
            return message.MessageItem.IsFromDispatch ? MessageToDriverTemplate : MessageFromDriverTemplate;
        }
    }
}
