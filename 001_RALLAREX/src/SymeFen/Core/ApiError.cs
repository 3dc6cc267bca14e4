namespace SymeFen.Core
{
    /// <summary>
    /// Error details of a failed API call
    /// </summary>
    public class ApiError
    {
        public long Code { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// The raw response of the server, if there was one
        /// </summary>
        public string RawJson { get; set; }
    }
}
