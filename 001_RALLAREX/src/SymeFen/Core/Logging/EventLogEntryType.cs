/*
 * Log entry kinds marked as flags; Debug through ApiAccessStart are single bits from 1 to 64.
 */
using System;
namespace SymeFen.Core.Logging
{
    [Flags]
    public enum EventLogEntryType
    {
        Debug = 1,
        Warning = 2,
        Information = 4,
        Error = 8,
        SessionStart = 16,
        Checkpoint = 32,

        ApiAccessStart = 64,
        /// <summary>
        /// Implicitly 65; NavigateToPage is then set to 66, so NavigateFromPage is 67 and
        /// RegisterDevice is 68.
        /// </summary>
        ApiAccessEnd,
        NavigateToPage = 66,
        NavigateFromPage,
        RegisterDevice
    }
}
