// Stand-in for the Coding4Fun toolkit's Coding4Fun.Phone.Controls.ToastPrompt: Show() puts the toast on the phone's screen.
using System;
using System.Windows.Controls;
using System.Windows.Media;
using PhoneStub;

namespace Coding4Fun.Phone.Controls
{
    /// <summary>A toast at the top of the screen; the host taps the one shown last (LastShown.RaiseTap()).</summary>
    public class ToastPrompt : Control
    {
        static ToastPrompt lastShown;

        public string Title { get; set; }

        public string Message { get; set; }

        public ImageSource ImageSource { get; set; }

        /// <summary>Host: the toast shown most recently.</summary>
        public static ToastPrompt LastShown
        {
            get { return lastShown; }
        }

        public void Show()
        {
            lastShown = this;
            Screen.Show("Toast: " + Title + " — " + Message);
        }
    }
}
