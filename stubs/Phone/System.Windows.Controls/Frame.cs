// Stand-in for the phone SDK's System.Windows.Controls.Frame: loads pages by URI, keeps the back stack, calls the page lifecycle.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class Frame : ContentControl
    {
        readonly List<JournalEntry> backStack = new List<JournalEntry>();
        readonly NavigationService service;
        bool navigating;

        public Frame()
        {
            service = new NavigationService(this);
        }

        public Uri CurrentSource { get; private set; }

        public Uri Source
        {
            get { return CurrentSource; }
            set { Navigate(value); }
        }

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        public IEnumerable<JournalEntry> BackStack
        {
            get
            {
                List<JournalEntry> newestFirst = new List<JournalEntry>(backStack);
                newestFirst.Reverse();
                return newestFirst;
            }
        }

        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool Navigate(Uri source)
        {
            return Navigate(source, true);
        }

        /// <summary>Navigates (on the dispatcher, as the phone does); <paramref name="initiator"/> false = a launch from outside the app.</summary>
        internal bool Navigate(Uri source, bool initiator)
        {
            Dispatcher.BeginInvoke(delegate { NavigateNow(source, initiator); });
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack)
            {
                throw new InvalidOperationException("Cannot go back: the back stack is empty.");
            }
            Dispatcher.BeginInvoke(GoBackNow);
        }

        public JournalEntry RemoveBackEntry()
        {
            if (backStack.Count == 0)
            {
                return null;
            }
            JournalEntry entry = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            return entry;
        }

        void NavigateNow(Uri source, bool initiator)
        {
            Page page;
            try
            {
                if (!Leave(source, NavigationMode.New, initiator))
                {
                    return;
                }
                page = PhoneStub.XamlLoader.CreatePage(source);
            }
            catch (Exception e)
            {
                if (NavigationFailed != null)
                {
                    NavigationFailedEventArgs args = new NavigationFailedEventArgs(source, e);
                    NavigationFailed(this, args);
                    if (args.Handled)
                    {
                        return;
                    }
                }
                throw;
            }
            Page old = Content as Page;
            if (old != null)
            {
                old.CallNavigatedFrom(new NavigationEventArgs(page, source, NavigationMode.New, initiator));
                backStack.Add(new JournalEntry(CurrentSource, old));
            }
            page.NavigationService = service;
            Arrive(page, source, NavigationMode.New, initiator);
        }

        void GoBackNow()
        {
            if (backStack.Count == 0)
            {
                return;
            }
            JournalEntry entry = backStack[backStack.Count - 1];
            if (!Leave(entry.Source, NavigationMode.Back, true))
            {
                return;
            }
            backStack.RemoveAt(backStack.Count - 1);
            Page old = Content as Page;
            if (old != null)
            {
                old.CallNavigatedFrom(new NavigationEventArgs(entry.Page, entry.Source, NavigationMode.Back, true));
            }
            Arrive(entry.Page, entry.Source, NavigationMode.Back, true);
        }

        bool Leave(Uri target, NavigationMode mode, bool initiator)
        {
            NavigatingCancelEventArgs e = new NavigatingCancelEventArgs(target, mode, initiator);
            if (Navigating != null)
            {
                Navigating(this, e);
            }
            Page old = Content as Page;
            if (!e.Cancel && old != null)
            {
                old.CallNavigatingFrom(e);
            }
            return !e.Cancel;
        }

        void Arrive(Page page, Uri source, NavigationMode mode, bool initiator)
        {
            // Back to a kept page instance keeps its context (keys the page removed stay removed).
            if (mode != NavigationMode.Back || page.NavigationContext == null) page.NavigationContext = new NavigationContext(PhoneStub.XamlLoader.ParseQuery(source));
            CurrentSource = source;
            Content = page;
            NavigationEventArgs e = new NavigationEventArgs(page, source, mode, initiator);
            if (Navigated != null)
            {
                Navigated(this, e);
            }
            page.CallNavigatedTo(e);
            Dispatcher.BeginInvoke(delegate
            {
                if (Content == page)
                {
                    page.RaiseLoaded();
                }
            });
        }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }
}
