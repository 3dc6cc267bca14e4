namespace RALLAREX.OBRORO.Core.Core.Interfaces
{
    public interface ISettingsLauncher
    {
        /// <summary>
        /// Show the OS settings page for the app
        /// </summary>
        bool CanOpenLocationSettings { get; }

        /// <summary>
        /// Show the OS settings page for location services
        /// </summary>
        void OpenLocationSettings();
    }
}
