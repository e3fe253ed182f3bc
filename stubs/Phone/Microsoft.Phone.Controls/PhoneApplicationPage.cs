// Stand-in for the phone SDK's Microsoft.Phone.Controls.PhoneApplicationPage and PhoneApplicationFrame.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitOrLandscape = 3
    }

    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public class PhoneApplicationPage : Page
    {
        readonly Dictionary<string, object> state = new Dictionary<string, object>();

        public IApplicationBar ApplicationBar { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }

        public IDictionary<string, object> State
        {
            get { return state; }
        }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        /// <summary>The Back key on this page: BackKeyPress handlers, then OnBackKeyPress, share one CancelEventArgs.</summary>
        internal void CallBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null)
            {
                BackKeyPress(this, e);
            }
            OnBackKeyPress(e);
        }
    }

    public class PhoneApplicationFrame : Frame
    {
        /// <summary>Host: true once Back was pressed on the first page (the app has closed).</summary>
        public bool IsClosed { get; private set; }

        /// <summary>Raised when Back on the first page closes the app.</summary>
        public event EventHandler Closed;

        /// <summary>Host: the hardware Back key: the page may cancel it; otherwise back one page, or close the app on the first page.</summary>
        public void PressBack()
        {
            PhoneApplicationPage page = Content as PhoneApplicationPage;
            CancelEventArgs e = new CancelEventArgs();
            if (page != null)
            {
                page.CallBackKeyPress(e);
            }
            if (e.Cancel)
            {
                return;
            }
            if (CanGoBack)
            {
                GoBack();
                return;
            }
            IsClosed = true;
            if (page != null)
            {
                page.CallNavigatedFrom(new System.Windows.Navigation.NavigationEventArgs(null, new Uri("app://external/", UriKind.Absolute), System.Windows.Navigation.NavigationMode.Back, false));
            }
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        /// <summary>Host: opens <paramref name="uri"/> as a launch from outside the app (tile, toast, hub): IsNavigationInitiator is false.</summary>
        public void Launch(Uri uri)
        {
            Navigate(uri, false);
        }
    }
}
