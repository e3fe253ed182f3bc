// Stand-in for the phone SDK's Microsoft.Phone.Shell.SystemTray and ProgressIndicator: plain state.
using System;
using System.Windows;

namespace Microsoft.Phone.Shell
{
    public class ProgressIndicator : DependencyObject
    {
        public bool IsIndeterminate { get; set; }

        public bool IsVisible { get; set; }
    }

    /// <summary>The status bar at the top of the screen: what the app last set (shell:SystemTray.IsVisible in a page's XAML is kept on the page).</summary>
    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));

        static bool isVisible = true;
        static double opacity = 1.0;
        static ProgressIndicator progressIndicator;

        public static bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }

        public static double Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }

        public static ProgressIndicator ProgressIndicator
        {
            get { return progressIndicator; }
            set { progressIndicator = value; }
        }

        public static bool GetIsVisible(DependencyObject element)
        {
            return (bool)element.GetValue(IsVisibleProperty);
        }

        public static void SetIsVisible(DependencyObject element, bool isVisible)
        {
            element.SetValue(IsVisibleProperty, isVisible);
        }
    }
}
