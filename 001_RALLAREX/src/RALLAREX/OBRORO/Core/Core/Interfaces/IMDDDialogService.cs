using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;

namespace RALLAREX.OBRORO.Core.Core.Interfaces
{
    public interface IMDDDialogService : IDialogService
    {
        /// <summary>
        /// Show a dialog by its name. This is useful to allow dialogs to be shown without referencing a specific implmentation
        /// </summary>
        /// <param name="dialogName">The name to use when displaying a modal</param>
        /// <param name="values">values to pass to the dialog</param>
        /// <returns></returns>
        Task<bool> ShowNamedDialog(string dialogName, params object[] values);
    }
}
