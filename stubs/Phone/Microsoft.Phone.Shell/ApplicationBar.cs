// Stand-in for the phone SDK's Microsoft.Phone.Shell application bar (ApplicationBar, its buttons, menu items and interfaces).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }
        string Text { get; set; }
        event EventHandler Click;

        /// <summary>Host: a press on this item; raises Click when the item is enabled.</summary>
        void PerformClick();
    }

    public interface IApplicationBarIconButton : IApplicationBarMenuItem
    {
        Uri IconUri { get; set; }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    /// <summary>The page's bar: buttons (the XAML content) and menu items, in the order declared.</summary>
    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        readonly List<object> buttons = new List<object>();
        readonly List<object> menuItems = new List<object>();

        /// <summary>
        /// Only visibility and the menu switch are kept; the phone's bar also has Opacity, Mode and
        /// colours, which this stub lacks.
        /// </summary>
        public ApplicationBar()
        {
            IsVisible = true;
            IsMenuEnabled = true;
        }

        public bool IsVisible { get; set; }

        public bool IsMenuEnabled { get; set; }

        /// <summary>
        /// Any number of buttons may be added in this stub; the phone allows at most four.
        /// </summary>
        public IList Buttons
        {
            get { return buttons; }
        }

        public IList MenuItems
        {
            get { return menuItems; }
        }
    }

    public class ApplicationBarIconButton : IApplicationBarIconButton
    {
        public ApplicationBarIconButton()
        {
            IsEnabled = true;
        }

        public Uri IconUri { get; set; }

        public string Text { get; set; }

        public bool IsEnabled { get; set; }

        public event EventHandler Click;

        public void PerformClick()
        {
            EventHandler handler = Click;
            if (IsEnabled && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public string Text { get; set; }

        public bool IsEnabled { get; set; }

        public event EventHandler Click;

        public void PerformClick()
        {
            EventHandler handler = Click;
            if (IsEnabled && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
