/*
 * Screen size in floating-point units. Empty returns a fresh -1 by -1 instance on every access, so
 * callers can modify it without affecting each other.
 */
namespace SymeFen
{
    public class DeviceResolution
    {
        public float Width { get; set; }
        public float Height { get; set; }

        public static DeviceResolution Empty
        {
            get { return new DeviceResolution { Width = -1, Height = -1 }; }
        }
    }
}
