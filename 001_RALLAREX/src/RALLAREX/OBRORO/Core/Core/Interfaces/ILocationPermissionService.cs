using System.Threading.Tasks;

namespace RALLAREX.OBRORO.Core.Core.Interfaces
{
    public interface ILocationPermissionService
    {
        /// <summary>
        /// Check to see if the user has given us access to their location
        /// </summary>
        /// <returns>True if location access is granted</returns>
        Task<bool> IsLocationAlwaysOnEnabled();

        /// <summary>
        /// Ask the user for permission to access their location
        /// </summary>
        /// <returns>True if the user gave us permission</returns>
        Task<bool> RequestLocationAlwaysOn();

        /// <summary>
        /// Check if we have permission, if we do not, prompt the user for it
        /// </summary>
        /// <returns>True if we have permission</returns>
        Task<bool> EnsureLocationAlwaysOn();

        /// <summary>
        /// Popup to direct the user to the OS settings and turn the location services back on
        /// </summary>
        /// <returns></returns>
        Task AskToTurnLocationServicesOn();
    }
}
