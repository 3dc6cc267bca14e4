namespace RALLAREX.OBRORO.Core.Core.Interfaces
{
    public interface IAppIsRunningServiceLauncher
    {
        /// <summary>
        /// Used by services to start a service that runs while the app is in memory.
        /// This will allow all background services but should only be called when the app is running
        /// </summary>
        void StartService();

        /// <summary>
        /// Used by services to stop a previously started service.
        /// </summary>
        void StopService();
    }
}
