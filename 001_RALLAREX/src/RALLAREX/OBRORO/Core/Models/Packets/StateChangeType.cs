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
        Ineligible
    }
}
