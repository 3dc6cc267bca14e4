/*
 * Opens the device map app at a coordinate labelled as the pick-up address; being async void,
 * callers cannot await it.
 */
using SymeFen.Core;
using Xamarin.Essentials;

namespace RALLAREX.OBRORO.Forms.Services
{
    public class MapService : IMapService
    {
        public async void OpenCoordinates(double latitude, double longitude)
        {
            await Map.OpenAsync(new Location(latitude, longitude),new MapLaunchOptions() { Name = "Pick up Address" });
        }
    }
}
