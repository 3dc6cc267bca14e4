/*
 * An abstract message base that adds a Processed flag, false at construction and settable
 * afterwards.
 */
using System;

namespace RALLAREX.OBRORO.Core.Services.Messaging
{
    public abstract class ProcessableMessage: MessageBase
    {
        public ProcessableMessage()
        {
            Processed = false;
        }

        public Boolean Processed { get; set; }
    }
}
