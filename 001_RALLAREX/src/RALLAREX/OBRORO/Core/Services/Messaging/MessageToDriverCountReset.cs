/*
 * A message with no payload. Only the inherited UTC creation time travels with it.
 */
namespace RALLAREX.OBRORO.Core.Services.Messaging
{
    public class MessageToDriverCountReset: MessageBase
    {

    }
}
