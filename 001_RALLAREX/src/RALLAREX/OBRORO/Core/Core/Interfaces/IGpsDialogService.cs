using System;
namespace RALLAREX.OBRORO.Core.Core.Interfaces
{
    public interface IGpsDialogService : IDisposable
    {
        /// <summary>
        /// Show a gps disabled dialog
        /// </summary>
        void ShowGpsDisabled();

        /// <summary>
        /// Hide the gps disabled dialog if there is one showing
        /// </summary>
        void HideGpsDisabled();
    }
}
