using System.Threading.Tasks;

namespace SymeFen.Core.Interfaces
{
    /// <summary>
    /// Define the interface for an RBNavigationService which is implemented 
    /// </summary>
    public interface IRBNavigationService
    {
        /// <summary>
        /// The current page we are on
        /// </summary>
        string CurrentPageKey { get; }

        /// <summary>
        /// Go back to the given page
        /// </summary>
        /// <param name="pageKey"></param>
        void GoBack(string pageKey);

        /// <summary>
        /// Go back
        /// </summary>
        void GoBack();

        /// <summary>
        /// If we are on the root navigation page
        /// </summary>
        bool IsOnRootPage { get; }

        /// <summary>
        /// If we are showing a modal
        /// </summary>
        bool IsModalVisible { get; }

        /// <summary>
        /// Go to the root app view
        /// </summary>
        void GotoRootView();

        /// <summary>
        /// Navigate to a page without passing any params
        /// </summary>
        /// <param name="pageKey">The page to go to</param>
        void NavigateTo(string pageKey);

        /// <summary>
        /// Navigate to a page and pass params to it
        /// </summary>
        /// <param name="pageKey">The page to go to</param>
        /// <param name="parameter">Params to pass</param>
        void NavigateTo(string pageKey, object parameter);

        /// <summary>
        /// Show a dialog on top of the current page
        /// </summary>
        /// <param name="pageKey">The page to show</param>
        /// <param name="parameter">Params to pass to the page</param>
        void ShowModalDialog(string pageKey, object parameter = null);

        /// <summary>
        /// Dismiss the current showing modal dialog
        /// </summary>
        Task DismissModalDialog();

        /// <summary>
        /// Clear the modal dialog queue without displaying the dialogs in the queue
        /// </summary>
        void ClearModalQueue();
    }
}
