/*
 * Combines completion with selection for a trip indicator, giving four states.
 */
namespace RALLAREX.OBRORO.Core.Models
{
    public enum TripIndicatorStateEnum
    {
        COMPLETED_NOT_SELECTED,
        COMPLETED_SELECTED,
        SELECTED,
        NOT_SELECTED
    }
}
