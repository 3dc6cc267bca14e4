/*
 * Reports a connection only when Xamarin.Essentials says full internet access is available, so
 * local or limited networks count as offline.
 */
using RALLAREX.OBRORO.Core.Core.Interfaces;
using Xamarin.Essentials;

namespace RALLAREX.OBRORO.Forms.Services
{
    public class Connection : IConnection
    {
        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;
    }
}
