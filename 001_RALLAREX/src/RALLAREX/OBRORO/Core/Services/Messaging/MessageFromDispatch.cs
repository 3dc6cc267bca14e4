/*
 * A message that carries dispatch text, a flag for whether the driver must acknowledge it, and the
 * related MessageItem.
 */
using RALLAREX.OBRORO.Core.Models.DB;
using System;

namespace RALLAREX.OBRORO.Core.Services.Messaging
{
    public class MessageFromDispatch : MessageBase
    {
        public String Message { get; set; }

        public Boolean AcknowledgementRequired { get; set; }

        public MessageItem MessageItem { get; set; }
    }
}
