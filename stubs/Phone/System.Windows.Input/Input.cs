// Stand-in for the phone SDK's System.Windows.Input: keys, gestures and the event arguments of touch and keyboard.
using System;
using System.Windows;

namespace System.Windows.Input
{
    public enum Key
    {
        None = 0,
        Back = 1,
        Tab = 2,
        Enter = 3,
        Shift = 4,
        Ctrl = 5,
        Alt = 6,
        CapsLock = 7,
        Escape = 8,
        Space = 9,
        Unknown = 255
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
        public int PlatformKeyCode { get; internal set; }
        public bool Handled { get; set; }
    }

    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }

        /// <summary>
        /// This stub always returns the point (0,0), while the phone SDK returns the tap's position
        /// relative to relativeTo.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return new Point();
        }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// This stub always returns (0,0), while the SDK returns the pointer's position relative to
        /// relativeTo.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return new Point();
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public enum InputScopeNameValue
    {
        Default = 0,
        Url = 1,
        EmailNameOrAddress = 45,
        Number = 29,
        TelephoneNumber = 32,
        Text = 49,
        Search = 50,
        Chat = 52
    }

    [System.Windows.Markup.ContentProperty("Names")]
    public class InputScope : DependencyObject
    {
        public InputScope()
        {
            Names = new System.Collections.Generic.List<InputScopeName>();
        }

        public System.Collections.Generic.List<InputScopeName> Names { get; private set; }
    }

    public class InputScopeName : DependencyObject
    {
        public InputScopeNameValue NameValue { get; set; }
    }

    public static class FocusManager
    {
        /// <summary>The control that got the focus last (tapped, typed into, or given Focus()).</summary>
        internal static object Focused;

        public static object GetFocusedElement()
        {
            return Focused;
        }
    }
}
