/*
 * Runs callbacks on the Android main thread. A callback runs at once when the caller is already on
 * that thread, and otherwise it is posted to a Handler bound to the main looper, so the call
 * returns before the callback runs. BeginInvokeOnMainThread first hops onto a thread-pool task.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using RALLAREX.OBRORO.Core.Interfaces;

namespace RALLAREX.OBRORO.Droid.Platform
{
    public class Dispatcher : IDispatcher
    {
        public void BeginInvokeOnMainThread(Action callback)
        {
            Task.Run(() => InvokeOnMainThread(callback));
        }

        public void InvokeOnMainThread(Action callback)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                callback();
            }
            else
            {
                using (var handler = new Handler(Looper.MainLooper))
                {
                    handler.Post(callback);
                }
            }
        }


    }
}
