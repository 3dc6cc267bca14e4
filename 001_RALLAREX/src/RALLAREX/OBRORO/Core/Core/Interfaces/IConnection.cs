namespace RALLAREX.OBRORO.Core.Core.Interfaces
{
    public interface IConnection
    {
        /// <summary>
        /// Determine if the connection is active or can connect to a given web host
        /// </summary>
        bool IsConnected { get; }
    }
}
