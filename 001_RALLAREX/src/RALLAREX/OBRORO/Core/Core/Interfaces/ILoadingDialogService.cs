using System;
namespace RALLAREX.OBRORO.Core.Core.Interfaces
{
    public interface ILoadingDialogService : IDisposable
    {
        /// <summary>
        /// Show the loading dialog with the specified text
        /// </summary>
        /// <param name="loadingText">Text to show</param>
        void ShowLoading(string loadingText = null);

        /// <summary>
        /// Set the text of the loading view if it is visible
        /// </summary>
        /// <param name="loadingText">Text to change to</param>
        void SetLoadingText(string loadingText);

        /// <summary>
        /// Hide the loading dialog
        /// </summary>
        void HideLoading();
    }
}
