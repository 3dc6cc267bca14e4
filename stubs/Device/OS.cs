// Stands in for Android.OS: the main looper (a message queue pumped by the phone's main thread, with the
// SynchronizationContext that makes awaits resume on it), Handler, Build, Bundle, SystemClock.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.Runtime;

namespace Android.OS
{
    public sealed class Looper
    {
        sealed class Message
        {
            public long Due;
            public Handler Owner;
            public Action Action;
        }

        [ThreadStatic] static Looper current;

        readonly object gate = new object();
        readonly List<Message> queue = new List<Message>();
        bool quit, running, ranSinceIdle;
        long lastBusy = Environment.TickCount64;

        Looper()
        {
        }

        public static Looper MainLooper { get; private set; }

        public event EventHandler Idle;

        public static void PrepareMainLooper()
        {
            MainLooper = current = new Looper();
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(new Handler(MainLooper)));
        }

        public static Looper MyLooper() => current;

        public static void Loop()
        {
            var looper = current ?? throw new InvalidOperationException("No Looper; Looper.PrepareMainLooper() wasn't called on this thread.");
            looper.ranSinceIdle = true;
            while (looper.RunNext())
            {
            }
        }

        public void Quit()
        {
            lock (gate)
            {
                quit = true;
                Monitor.PulseAll(gate);
            }
        }

        // Runs one due message (or raises Idle once the due messages have run); false once quit.
        bool RunNext()
        {
            Message message = null;
            lock (gate)
            {
                while (message == null)
                {
                    if (quit) return false;
                    var now = Environment.TickCount64;
                    if (queue.Count > 0 && queue[0].Due <= now)
                    {
                        message = queue[0];
                        queue.RemoveAt(0);
                    }
                    else if (ranSinceIdle)
                    {
                        ranSinceIdle = false;
                        message = new Message { Action = () => Idle?.Invoke(this, EventArgs.Empty) };
                    }
                    else
                    {
                        Monitor.Wait(gate, queue.Count > 0 ? (int)Math.Min(int.MaxValue, queue[0].Due - now) : Timeout.Infinite);
                    }
                }
                running = true;
            }
            try
            {
                message.Action();
            }
            catch (Exception e)
            {
                e = e.GetBaseException();
                Phone.Print($"[crash] {e.GetType().FullName}: {e.Message} {e.StackTrace?.Split('\n')[0].Trim()}");
            }
            lock (gate)
            {
                running = false;
                ranSinceIdle |= message.Owner != null;
                lastBusy = Environment.TickCount64;
                Monitor.PulseAll(gate);
            }
            return true;
        }

        public void WaitUntilIdle(TimeSpan quiet)
        {
            lock (gate)
            {
                while (true)
                {
                    var now = Environment.TickCount64;
                    var due = queue.Count > 0 && queue[0].Due <= now;
                    var wait = 100L;
                    if (!running && !due)
                    {
                        var left = (long)quiet.TotalMilliseconds - (now - lastBusy);
                        if (left <= 0) return;
                        wait = queue.Count > 0 ? Math.Min(left, queue[0].Due - now) : left;
                    }
                    Monitor.Wait(gate, (int)Math.Max(1, wait));
                }
            }
        }

        internal bool Enqueue(Handler owner, Action action, long delayMillis)
        {
            var message = new Message { Due = Environment.TickCount64 + Math.Max(0, delayMillis), Owner = owner, Action = action };
            lock (gate)
            {
                if (quit) return false;
                var i = queue.Count;
                while (i > 0 && queue[i - 1].Due > message.Due) i--;
                queue.Insert(i, message);
                Monitor.PulseAll(gate);
            }
            return true;
        }

        internal void RemoveAll(Handler owner)
        {
            lock (gate)
            {
                queue.RemoveAll(m => m.Owner == owner);
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper looper;

        public Handler(Looper looper)
        {
            this.looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        public bool Post(Action action) => looper.Enqueue(this, action, 0);

        public bool PostDelayed(Action action, long delayMillis) => looper.Enqueue(this, action, delayMillis);

        // Messages carry no token here, so only null (all of this handler's messages) matches any.
        public void RemoveCallbacksAndMessages(object token)
        {
            if (token == null) looper.RemoveAll(this);
        }
    }

    sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Handler handler;

        public LooperSynchronizationContext(Handler handler)
        {
            this.handler = handler;
        }

        public override void Post(SendOrPostCallback d, object state) => handler.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                handler.Post(() =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    public static class Build
    {
        public static string Manufacturer => "Generic";
        public static string Model => Environment.MachineName;

        public static class VERSION
        {
            public static string Release => "13";
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public enum BuildVersionCodes
    {
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public interface IParcelable
    {
    }

    public static class SystemClock
    {
        public static long ElapsedRealtime() => Environment.TickCount64;
    }
}
