/*
 * Request body for changing a driver's PIN, with the current PIN and the new PIN entered twice.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets.Body.Requests
{
    public class ChangePinRequestBody : RequestBody
    {
        public int DriverCode { get; set; }
        public string PIN { get; set; }
        public string NewPIN { get; set; }
        public string NewPIN2 { get; set; }

        public ChangePinRequestBody()
        {
        }
    }
}
