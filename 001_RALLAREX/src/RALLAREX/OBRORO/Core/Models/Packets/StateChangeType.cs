/*
 * States numbered implicitly from SignedOut at 0 to BreakEnd at 16, so None is 12 and not the
 * default 0.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public enum StateChangeType
    {
        SignedOut,
        PINChange,
        NotPosted,
        Posted,
        InService,
        Break,
        DispatchHold,
        PreServiceInspection,
        Ineligible,
        Unknown,
        OFFLINE,
        ATOM,
        None,
        DutyStart,
        DutyEnd,
        BreakStart,
        BreakEnd
    }
}
