/*
 * Times one span with a Stopwatch. Elapsed reads as zero until the handle has been both started
 * and stopped, so callers must call Stop before reading it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Symefen.Mobile.Analytics
{
    public class TrackHandle : ITrackHandle
    {
        private Stopwatch _stopwatch;
        public TrackHandle()
        {
            Data = new Dictionary<string, string>();
        }
        public string Key { get; set; }
        public IDictionary<string, string> Data { get; set; }

        public TimeSpan Elapsed
        {
            // A running or never-started stopwatch yields zero rather than the partial time.
            get { return (_stopwatch != null && !_stopwatch.IsRunning) ? _stopwatch.Elapsed : TimeSpan.FromMilliseconds(0); }
        }

        public void Start()
        {
            // StartNew replaces any earlier stopwatch, so calling Start again restarts timing from
            // zero.
            _stopwatch = Stopwatch.StartNew();
        }

        public void Stop()
        {
            // Throws a NullReferenceException if Start was never called.
            _stopwatch.Stop();
        }
    }
}
