/*
 * Wraps caller content in a partly see-through black Grid inside a Popup and ties the popup's life
 * to the page's Back key. Show runs Close first. A second Show on the same instance therefore ends
 * the first popup and fires its callback before the new popup is built. Close clears every field
 * before it calls the callback, so the callback may call Show again without that popup being
 * undone.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace TalmeTra.Views.CustomControl
{
    /// <summary>
    /// Shows a piece of content over a page on a dimmed background. Close, or Back on the page,
    /// takes it down, detaches the content (so the caller can keep it) and reports "close".
    /// </summary>
    public class PopupCotainer
    {
        private readonly PhoneApplicationPage _page;
        private Popup _popup;
        private Grid _overlay;
        private FrameworkElement _content;
        private Action<string> _onResult;

        public PopupCotainer(PhoneApplicationPage page)
        {
            _page = page;
        }

        public void Show(FrameworkElement content, Action<string> onResult)
        {
            Close();

            _content = content;
            _onResult = onResult;

            _overlay = new Grid();
            // The page reports a size of 0 before layout. The overlay then sizes itself to its
            // content instead of covering the page.
            if (_page.ActualWidth > 0 && _page.ActualHeight > 0)
            {
                _overlay.Width = _page.ActualWidth;
                _overlay.Height = _page.ActualHeight;
            }
            // With alpha 0x99 out of 0xFF, the black layer dims the page rather than hiding it.
            _overlay.Background = new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0));
            _overlay.Children.Add(content);

            _popup = new Popup();
            _popup.Child = _overlay;
            _popup.IsOpen = true;

            _page.BackKeyPress += Page_BackKeyPress;
        }

        public void Close()
        {
            if (_popup == null)
            {
                return;
            }

            _page.BackKeyPress -= Page_BackKeyPress;
            _popup.IsOpen = false;
            // An element can have only one parent, so detaching it here lets the caller place the
            // same element elsewhere, or pass it to Show again.
            _overlay.Children.Remove(_content);
            _popup.Child = null;

            Action<string> onResult = _onResult;
            _popup = null;
            _overlay = null;
            _content = null;
            _onResult = null;

            if (onResult != null)
            {
                onResult("close");
            }
        }

        private void Page_BackKeyPress(object sender, CancelEventArgs e)
        {
            // Cancelling keeps Back from leaving the page, so the press only takes the popup down.
            e.Cancel = true;
            Close();
        }
    }
}
