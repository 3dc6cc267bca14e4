/*
 * A message with no payload. Receivers get only the inherited UTC creation time.
 */
namespace RALLAREX.OBRORO.Core.Services.Messaging
{
    public class CarClickedMessage : MessageBase
    {
    }
}
