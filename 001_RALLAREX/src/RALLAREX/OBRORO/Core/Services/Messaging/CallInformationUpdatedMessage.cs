/*
 * A processable message with no payload. It carries only the inherited creation time and Processed
 * flag.
 */
namespace RALLAREX.OBRORO.Core.Services.Messaging
{
    public class CallInformationUpdatedMessage : ProcessableMessage
    {
    }
}
