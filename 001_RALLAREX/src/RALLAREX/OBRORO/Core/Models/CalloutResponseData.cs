/*
 * Holds a piece of callout text together with the time it was received.
 */
using System;

namespace RALLAREX.OBRORO.Core.Models
{
    public class CalloutResponseData
    {
        public string Text { get; set; }
        public DateTime DateTimeReceived { get; set; }
    }
}
