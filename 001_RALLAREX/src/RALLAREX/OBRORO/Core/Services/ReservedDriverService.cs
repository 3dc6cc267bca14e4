/*
 * Switches between a reserved mode and the default mode. Reserved mode uses the reserved base URL
 * and the reserved device ID from PlatformOverrides; default mode uses the default URL and the
 * device ID captured on the first call.
 */
using RALLAREX.OBRORO.Core.Core;
using SymeFen;
using SymeFen.Core;
using SymeFen.Platform;
using GalaSoft.MvvmLight.Ioc;

namespace RALLAREX.OBRORO.Core.Services
{
    public class ReservedDriverService
    {
        private string _originalDeviceId;

        public void SetToReservedDriverMode(bool reservedDriverModeOn)
        {
            // Captured only once, so switching back restores the ID that was present before this
            // service changed anything.
            if (_originalDeviceId == null)
            {
                _originalDeviceId = SimpleIoc.Default.GetInstance<DeviceInfo>().DeviceUniqueId;
            }

            if (reservedDriverModeOn)
            {
                Initializer.SetBaseUrlToReservedUrl();                
                SimpleIoc.Default.GetInstance<DeviceInfo>().DeviceUniqueId = PlatformOverrides.GoogleReservedDeviceId;
            }
            else
            {
                Initializer.SetBaseUrlToDefault();
                SimpleIoc.Default.GetInstance<DeviceInfo>().DeviceUniqueId = _originalDeviceId;
            }
        }
    }
}
