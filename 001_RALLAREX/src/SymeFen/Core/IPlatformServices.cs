using RALLAREX.OBRORO.Core.Core.Services;
using RALLAREX.OBRORO.Core.Interfaces;

namespace SymeFen.Core
{
    /// <summary>
    /// Platform specific service interface
    /// </summary>
    public interface IPlatformServices
    {
        void OpenUrl(string url);

        void OpenSettingsUrl();
    }
}
