// Stand-in for the phone SDK's System.Windows.Navigation: navigation events, context, journal and service.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back,
        Forward,
        Refresh,
        Reset
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, Uri uri, NavigationMode mode, bool initiator)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
            IsNavigationInitiator = initiator;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool IsNavigationInitiator { get; private set; }
    }

    public sealed class NavigatingCancelEventArgs : CancelEventArgs
    {
        internal NavigatingCancelEventArgs(Uri uri, NavigationMode mode, bool initiator)
        {
            Uri = uri;
            NavigationMode = mode;
            IsNavigationInitiator = initiator;
            // This stub is always cancelable, while the SDK reports false for navigations that
            // cannot be cancelled, such as leaving the app.
            IsCancelable = true;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool IsNavigationInitiator { get; private set; }
        public bool IsCancelable { get; private set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query)
        {
            QueryString = query;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class JournalEntry : DependencyObject
    {
        internal JournalEntry(Uri source, Page page)
        {
            Source = source;
            Page = page;
        }

        public Uri Source { get; private set; }

        internal Page Page { get; private set; }
    }

    public sealed class NavigationService
    {
        readonly Frame frame;

        internal NavigationService(Frame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack
        {
            get { return frame.CanGoBack; }
        }

        public Uri CurrentSource
        {
            get { return frame.CurrentSource; }
        }

        public Uri Source
        {
            get { return frame.Source; }
        }

        public IEnumerable<JournalEntry> BackStack
        {
            get { return frame.BackStack; }
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }

        public JournalEntry RemoveBackEntry()
        {
            return frame.RemoveBackEntry();
        }
    }
}
