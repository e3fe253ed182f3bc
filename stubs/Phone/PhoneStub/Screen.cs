// Stand-in plumbing of the phone's shell: what the phone shows outside a page (message boxes,
// toasts, launchers, tiles, posts) is recorded here for the phone host to print, and the answer
// to the next message box is taken from the host.
using System.Collections.Generic;

namespace PhoneStub
{
    public static class Screen
    {
        static readonly List<string> shown = new List<string>();

        /// <summary>Answers for the next message boxes: true = the first button (OK), false = the other (Cancel).</summary>
        public static readonly Queue<bool> Answers = new Queue<bool>();

        public static void Show(string what)
        {
            lock (shown) shown.Add(what);
        }

        public static List<string> TakeShown()
        {
            lock (shown)
            {
                List<string> all = new List<string>(shown);
                shown.Clear();
                return all;
            }
        }

        public static bool NextAnswer()
        {
            lock (Answers) return Answers.Count > 0 ? Answers.Dequeue() : true;
        }
    }
}
