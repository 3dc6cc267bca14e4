/*
 * Result of a sign-in request; AccessGranted is the default, 0.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public enum SigninStatus
    {
        AccessGranted,
        AccessDenied
    }
}
