/*
 * The abstract root of every message below. Its constructor stamps Created with the current UTC
 * time, which callers may overwrite.
 */
using Newtonsoft.Json;
using System;

namespace RALLAREX.OBRORO.Core.Services.Messaging
{
    public abstract class MessageBase
    {
        public MessageBase()
        {
            Created = DateTime.UtcNow;
        }

        public DateTime Created { get; set; }
    }
}
