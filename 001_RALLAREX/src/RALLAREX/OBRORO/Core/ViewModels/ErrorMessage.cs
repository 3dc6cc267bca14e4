namespace RALLAREX.OBRORO.Core.ViewModels
{
    /// <summary>
    /// Title and text of an error dialog
    /// </summary>
    public class ErrorMessage
    {
        public string Title { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// Picks the text of an error dialog
    /// </summary>
    public enum ErrorMessageType
    {
        AdmissionDenied,
        UnableToAdmit,
        Internal,
        SignInFailure,
        ChangePinInvalid,
        AccessDenied,
        NoConnection,
        Ineligible
    }

    /// <summary>
    /// Kind of error dialog after a failed request: OK shows the server's message, OKCatastrophic
    /// says the state could not be changed
    /// </summary>
    public enum ErrorDialogButtonsType
    {
        OK,
        OKCatastrophic
    }
}
