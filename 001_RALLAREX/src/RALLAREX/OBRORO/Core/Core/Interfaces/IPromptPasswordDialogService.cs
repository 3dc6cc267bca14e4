using System;
namespace RALLAREX.OBRORO.Core.Core.Interfaces
{
    public interface IPromptPasswordDialogService : IDisposable
    {
        /// <summary>
        /// Show a password prompt
        /// </summary>
        void ShowPromptPassword();

        /// <summary>
        /// Hide the password prompt if showing
        /// </summary>
        void HidePromptPassword();
    }
}
