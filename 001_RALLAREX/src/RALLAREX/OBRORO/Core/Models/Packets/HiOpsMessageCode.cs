namespace RALLAREX.OBRORO.Core.Models.Packets
{
    /// <summary>
    /// Message codes with their own error texts
    /// </summary>
    public enum HiOpsMessageCode
    {
        MANDATORYDRIVERPIN
    }
}
