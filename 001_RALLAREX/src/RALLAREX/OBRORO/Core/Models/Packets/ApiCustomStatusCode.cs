namespace RALLAREX.OBRORO.Core.Models.Packets
{
    /// <summary>
    /// Status codes with their own error texts (ViewModelBase.GetErrorMessage)
    /// </summary>
    public enum ApiCustomStatusCode
    {
        InvalidLoginCredentials = 1000,
        ExpiredLogin = 1001,
        NotifyRALLAREX = 1002
    }
}
