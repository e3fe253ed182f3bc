// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.Guide message box and MessageBoxIcon.
using System;
using System.Collections.Generic;
using System.Threading;
using PhoneStub;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Alert,
        Error,
        Warning
    }

    /// <summary>
    /// The Guide's message box: shown on the phone's screen and answered by the host
    /// (Screen.NextAnswer: true = the first button, index 0; false = the second, index 1, or
    /// dismissed, null, when there is one button). As in XNA, the callback runs on a worker thread,
    /// not the UI thread, so a caller that waits for it on the UI thread does not lock up; it counts
    /// as an operation in flight for the host's idle wait.
    /// </summary>
    public static class Guide
    {
        static int visible;

        public static bool IsVisible
        {
            get { return Volatile.Read(ref visible) != 0; }
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            List<string> labels = new List<string>();
            if (buttons != null)
            {
                labels.AddRange(buttons);
            }
            if (labels.Count == 0 || labels.Count > 2)
            {
                throw new ArgumentException("A message box has one or two buttons.", "buttons");
            }
            if (Interlocked.CompareExchange(ref visible, 1, 0) != 0)
            {
                throw new InvalidOperationException("The Guide is already visible.");
            }
            bool first = Screen.NextAnswer();
            int? answer = first ? 0 : (labels.Count > 1 ? (int?)1 : null);
            Screen.Show("MessageBox: " + title + " — " + text + " [" + string.Join("] [", labels) + "] → " + (answer == null ? "dismissed" : labels[answer.Value]));
            MessageBoxResult result = new MessageBoxResult(state, answer);
            UiThread.OperationStarted();
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    Volatile.Write(ref visible, 0);
                    result.Complete();
                    if (callback != null)
                    {
                        callback(result);
                    }
                }
                finally
                {
                    UiThread.OperationCompleted();
                }
            });
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            MessageBoxResult box = result as MessageBoxResult;
            if (box == null)
            {
                throw new ArgumentException("Not a result of BeginShowMessageBox.", "result");
            }
            box.AsyncWaitHandle.WaitOne();
            return box.Answer;
        }

        sealed class MessageBoxResult : IAsyncResult
        {
            readonly ManualResetEvent done = new ManualResetEvent(false);

            public MessageBoxResult(object state, int? answer)
            {
                AsyncState = state;
                Answer = answer;
            }

            public int? Answer { get; private set; }

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle
            {
                get { return done; }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return done.WaitOne(0); }
            }

            public void Complete()
            {
                done.Set();
            }
        }
    }
}
