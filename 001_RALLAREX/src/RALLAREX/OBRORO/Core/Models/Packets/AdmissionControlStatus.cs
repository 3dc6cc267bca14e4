/*
 * Outcomes of an admission control request; AdmissionGranted is 0.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public enum AdmissionControlStatus
    {
        AdmissionGranted,
        AdmissionDenied,
        UpdateRequired,
        DisableOBROROApp
    }
}
