using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TalmeTra.Views.CustomControl
{
    /// <summary>
    /// A FadingMessage that slides down from the top of the screen and back up instead of
    /// fading. One at a time unless AllowConcurrentMessages says otherwise.
    /// </summary>
    public class SlidingMessage : FadingMessage
    {
        private const int ANIMATION_MILLISECONDS = 250;
        private const double SLIDE_DISTANCE = 64;

        public SlidingMessage()
        {
        }

        public static void Show(string message, int milliseconds)
        {
            new SlidingMessage().ShowMessage(message, milliseconds);
        }

        protected override void Animate(FrameworkElement element, bool appearing, Action completed)
        {
            TranslateTransform transform = element.RenderTransform as TranslateTransform;
            if (transform == null)
            {
                transform = new TranslateTransform();
                element.RenderTransform = transform;
            }

            DoubleAnimation animation = new DoubleAnimation()
            {
                From = appearing ? -SLIDE_DISTANCE : 0,
                To = appearing ? 0 : -SLIDE_DISTANCE,
                Duration = new TimeSpan(0, 0, 0, 0, ANIMATION_MILLISECONDS)
            };
            Begin(animation, transform, "Y", completed);
        }
    }
}
