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

        /// <summary>
        /// Show an error with the default button
        /// </summary>
        Task ShowError(string message, string title);

        /// <summary>
        /// Show an error with the given button text
        /// </summary>
        Task ShowError(string message, string title, string buttonText);

        /// <summary>
        /// Show a message with the given button text
        /// </summary>
        Task ShowMessage(string message, string title, string buttonText);

        /// <summary>
        /// Ask a question with a confirm and a cancel button
        /// </summary>
        /// <returns>True if the confirm button was tapped</returns>
        Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText);
    }
}
