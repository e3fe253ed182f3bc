// Stand-in plumbing of the phone's UI thread: the host makes its thread the UI thread, pumps queued
// work until the app is idle, and lets (virtual) time pass for timers and playback.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace PhoneStub
{
    public static class UiThread
    {
        static Dispatcher D
        {
            get { return Dispatcher.UiDispatcher; }
        }

        /// <summary>Makes the calling thread the UI thread and installs its SynchronizationContext.</summary>
        public static void Attach()
        {
            D.Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new UiContext());
        }

        /// <summary>The UI thread's virtual clock (advanced only by <see cref="Pass"/>).</summary>
        public static TimeSpan Now
        {
            get { return D.Now; }
        }

        /// <summary>Asynchronous operations in flight (web requests started on the UI thread, media opening, transfers).</summary>
        public static int OperationsInFlight
        {
            get { return Volatile.Read(ref D.Operations); }
        }

        public static void Post(Action work)
        {
            D.Post(work);
        }

        public static void OperationStarted()
        {
            Interlocked.Increment(ref D.Operations);
        }

        public static void OperationCompleted()
        {
            Interlocked.Decrement(ref D.Operations);
            lock (D.Gate)
            {
                Monitor.PulseAll(D.Gate);
            }
        }

        /// <summary>
        /// Runs queued work (and timers already due) on the calling UI thread until the queue is empty
        /// and no operation is in flight. Returns false if <paramref name="cap"/> (real time) ran out first.
        /// </summary>
        public static bool RunUntilIdle(TimeSpan cap)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                Action next = null;
                lock (D.Gate)
                {
                    if (D.Queue.Count > 0)
                    {
                        next = D.Queue.Dequeue();
                    }
                    else if (D.Timed.Count > 0 && D.Timed[0].Key <= D.Now)
                    {
                        next = D.Timed[0].Value;
                        D.Timed.RemoveAt(0);
                    }
                    else if (Volatile.Read(ref D.Operations) <= 0)
                    {
                        return true;
                    }
                    else
                    {
                        TimeSpan left = cap - watch.Elapsed;
                        if (left <= TimeSpan.Zero)
                        {
                            return false;
                        }
                        Monitor.Wait(D.Gate, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
                        continue;
                    }
                }
                Run(next);
                if (watch.Elapsed > cap)
                {
                    return false;
                }
            }
        }

        /// <summary>Lets <paramref name="time"/> pass on the virtual clock: fires timers in order, running the app idle after each.</summary>
        public static bool Pass(TimeSpan time, TimeSpan cap)
        {
            TimeSpan end = D.Now + time;
            bool idle = RunUntilIdle(cap);
            while (true)
            {
                lock (D.Gate)
                {
                    if (D.Timed.Count == 0 || D.Timed[0].Key > end)
                    {
                        break;
                    }
                    if (D.Timed[0].Key > D.Now)
                    {
                        D.Now = D.Timed[0].Key;
                    }
                }
                idle = RunUntilIdle(cap);
            }
            D.Now = end;
            return RunUntilIdle(cap) && idle;
        }

        static void Run(Action work)
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                if (!Application.RaiseUnhandled(e))
                {
                    throw;
                }
            }
        }

        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                D.Post(delegate { d(state); });
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (D.CheckAccess())
                {
                    d(state);
                    return;
                }
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    D.Post(delegate
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override void OperationStarted()
            {
                UiThread.OperationStarted();
            }

            public override void OperationCompleted()
            {
                UiThread.OperationCompleted();
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
