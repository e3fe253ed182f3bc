// Stand-in for the phone SDK's System.Windows.Threading.Dispatcher: one UI thread running queued work in order.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class DispatcherOperation
    {
    }

    public class Dispatcher
    {
        internal static readonly Dispatcher UiDispatcher = new Dispatcher();

        internal readonly object Gate = new object();
        internal readonly Queue<Action> Queue = new Queue<Action>();
        internal readonly List<KeyValuePair<TimeSpan, Action>> Timed = new List<KeyValuePair<TimeSpan, Action>>();
        internal Thread Thread;
        internal int Operations;
        internal TimeSpan Now;

        Dispatcher()
        {
        }

        public bool CheckAccess()
        {
            // With no thread set, any caller gets true here; the phone SDK's dispatcher answers
            // true only on its own UI thread.
            return Thread == null || Thread == Thread.CurrentThread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            Post(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            Post(delegate { d.DynamicInvoke(args); });
            return new DispatcherOperation();
        }

        internal void Post(Action a)
        {
            lock (Gate)
            {
                Queue.Enqueue(a);
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>Runs <paramref name="a"/> on the UI thread when the (virtual) clock reaches <paramref name="due"/>.</summary>
        internal void At(TimeSpan due, Action a)
        {
            lock (Gate)
            {
                int i = 0;
                while (i < Timed.Count && Timed[i].Key <= due)
                {
                    i++;
                }
                Timed.Insert(i, new KeyValuePair<TimeSpan, Action>(due, a));
            }
        }

        internal void Cancel(Action a)
        {
            lock (Gate)
            {
                Timed.RemoveAll(delegate(KeyValuePair<TimeSpan, Action> t) { return t.Value == a; });
            }
        }
    }

    public class DispatcherTimer
    {
        readonly Action tick;
        bool enabled;

        public DispatcherTimer()
        {
            tick = OnTick;
        }

        public TimeSpan Interval { get; set; }

        public bool IsEnabled
        {
            get { return enabled; }
        }

        public event EventHandler Tick;

        public void Start()
        {
            Dispatcher.UiDispatcher.Cancel(tick);
            enabled = true;
            Schedule();
        }

        public void Stop()
        {
            enabled = false;
            Dispatcher.UiDispatcher.Cancel(tick);
        }

        void Schedule()
        {
            // Ticks come due on the stub's virtual clock Now, not after real elapsed time as in
            // the phone SDK.
            TimeSpan step = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
            Dispatcher.UiDispatcher.At(Dispatcher.UiDispatcher.Now + step, tick);
        }

        void OnTick()
        {
            if (!enabled)
            {
                return;
            }
            Schedule();
            EventHandler handler = Tick;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
