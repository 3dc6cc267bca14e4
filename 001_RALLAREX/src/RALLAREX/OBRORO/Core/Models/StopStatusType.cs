/*
 * Progress of a stop; InProgress is the default value, 0.
 */
namespace RALLAREX.OBRORO.Core.Models
{
    public enum StopStatusType
    {
        InProgress,
        Completed,
        Incomplete
    }
}
