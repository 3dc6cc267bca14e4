using System;

namespace RALLAREX.OBRORO.Core.Interfaces
{
    public interface IDispatcher
    {
        /// <summary>
        /// Act on the main thread (synchronous)
        /// </summary>
        void InvokeOnMainThread(Action callback);

        /// <summary>
        /// Act on the main thread (asynchronous)
        /// </summary>
        void BeginInvokeOnMainThread(Action callback);
    }
}
