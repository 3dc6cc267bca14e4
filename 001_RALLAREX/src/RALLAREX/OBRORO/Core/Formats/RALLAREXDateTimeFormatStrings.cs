/*
 * Holds the date-time format string used to show message times.
 */
namespace RALLAREX.OBRORO.Core.Formats
{
    public class RALLAREXDateTimeFormatStrings
    {
        public const string MessageDateFormat = "MMMM d, yyyy, h:mm tt";
    }
}
