/*
 * Wraps the MvvmLight default Messenger so that callers send, register and unregister only
 * MessageBase subtypes. Because Messenger.Default is a single shared instance, every
 * MessagingService reaches the same recipients. Also defines a state-change message with old and
 * new states and an unauthorized-response message.
 */
using GalaSoft.MvvmLight.Messaging;

namespace RALLAREX.OBRORO.Core.Services.Messaging
{
    public class StateChangeMessage : MessageBase
    {
        public Models.Packets.StateChangeType OldState { get; set; }

        public Models.Packets.StateChangeType NewState { get; set; }
    }

    public class UnauthorizedServerResponseMessage : MessageBase
    {
    }

    public class MessagingService
    {
        public void Send<TMessage>(TMessage message)
            where TMessage : MessageBase
        {
            Messenger.Default.Send(message);
        }

        public void Register<TMessage>(object recipient, System.Action<TMessage> callback)
            where TMessage : MessageBase
        {
            Messenger.Default.Register(recipient, callback);
        }

        public void Unregister<TMessage>(object recipient)
            where TMessage : MessageBase
        {
            Messenger.Default.Unregister<TMessage>(recipient);
        }
    }
}
