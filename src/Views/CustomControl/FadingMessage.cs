/*
 * Shows a message in a popup: a border with wrapped white text, faded in over 250 ms, kept for the
 * given time, then faded out and closed. The static count of open messages is shared by all
 * instances; it decides whether a new message may open and how far down it is placed. Subclasses
 * can change the animation by overriding Animate and running it with Begin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TalmeTra.Views.CustomControl
{
    /// <summary>
    /// A short message shown over the page for a given time, fading in and out. Only one message
    /// shows at a time: while one is up, another is dropped, unless AllowConcurrentMessages says
    /// otherwise, and then they stack downwards.
    /// </summary>
    public class FadingMessage
    {
        private const double MESSAGE_WIDTH = 480;
        private const double MESSAGE_HEIGHT = 64;
        private const int ANIMATION_MILLISECONDS = 250;

        /// <summary>
        /// Shared by all instances; raised when a popup opens and lowered in Close.
        /// </summary>
        private static int _messagesShowing;

        private Popup _popup;

        public FadingMessage()
        {
        }

        protected virtual bool AllowConcurrentMessages
        {
            get { return false; }
        }

        public void ShowMessage(string message, int milliseconds)
        {
            // A single instance shows at most one message at a time, whatever
            // AllowConcurrentMessages says.
            if (_popup != null || (_messagesShowing > 0 && !AllowConcurrentMessages))
            {
                return;
            }

            Border border = new Border();
            border.Width = MESSAGE_WIDTH;
            border.MinHeight = MESSAGE_HEIGHT;
            border.Background = new SolidColorBrush(Color.FromArgb(0xE6, 0x33, 0x33, 0x33));
            TextBlock text = new TextBlock();
            text.Text = message;
            text.Foreground = new SolidColorBrush(Colors.White);
            text.TextWrapping = TextWrapping.Wrap;
            text.Margin = new Thickness(24, 16, 24, 16);
            border.Child = text;

            _popup = new Popup();
            _popup.Child = border;
            // Stacks by the count of open messages: with two open, the new one sits at 2 × 64 =
            // 128.
            _popup.VerticalOffset = _messagesShowing * MESSAGE_HEIGHT;
            _messagesShowing++;
            _popup.IsOpen = true;

            Animate(border, true, null);

            // The timer starts together with the fade-in, so the message stays on screen for about
            // the given milliseconds plus the 250 ms fade-out.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(milliseconds);
            timer.Tick += delegate(object sender, EventArgs e)
            {
                // Stopped on its first tick so the fade-out runs once.
                timer.Stop();
                Animate(border, false, Close);
            };
            timer.Start();
        }

        /// <summary>
        /// Runs the appearing or disappearing animation on the message, then calls completed.
        /// </summary>
        protected virtual void Animate(FrameworkElement element, bool appearing, Action completed)
        {
            DoubleAnimation animation = new DoubleAnimation()
            {
                From = appearing ? 0 : 1,
                To = appearing ? 1 : 0,
                Duration = new TimeSpan(0, 0, 0, 0, ANIMATION_MILLISECONDS)
            };
            Begin(animation, element, "Opacity", completed);
        }

        protected static void Begin(DoubleAnimation animation, DependencyObject target, string property, Action completed)
        {
            Storyboard storyboard = new Storyboard();
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));
            storyboard.Children.Add(animation);
            // The fade-in passes null, so only the fade-out has a completion step.
            if (completed != null)
            {
                storyboard.Completed += delegate(object sender, EventArgs e)
                {
                    completed();
                };
            }
            storyboard.Begin();
        }

        private void Close()
        {
            // Guards against a second Close, so the shared count is lowered once per popup.
            if (_popup == null)
            {
                return;
            }
            _popup.IsOpen = false;
            // Detaching the child and clearing _popup lets this instance show its next message.
            _popup.Child = null;
            _popup = null;
            _messagesShowing--;
        }
    }
}
