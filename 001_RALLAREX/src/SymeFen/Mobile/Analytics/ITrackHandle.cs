using System;
using System.Collections.Generic;

namespace Symefen.Mobile.Analytics
{
    /// <summary>
    /// Used to record times for the analytics service
    /// </summary>
    public interface ITrackHandle
    {
        string Key { get; set; }

        void Start();

        void Stop();

        IDictionary<String, String> Data { get; }

        TimeSpan Elapsed { get; }
    }
}
