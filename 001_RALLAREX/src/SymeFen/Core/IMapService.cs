/*
 * Platform hook that opens a map at a latitude and longitude.
 */
namespace SymeFen.Core
{
    public interface IMapService
    {
        void OpenCoordinates(double latitude, double longitude);
    }
}
