// Stand-in for the phone SDK's Microsoft.Phone.Shell.PhoneApplicationService and its lifetime event args.
using System;
using System.IO.IsolatedStorage;

namespace Microsoft.Phone.Shell
{
    public sealed class LaunchingEventArgs : EventArgs
    {
    }

    public sealed class ActivatedEventArgs : EventArgs
    {
        internal ActivatedEventArgs(bool isApplicationInstancePreserved)
        {
            IsApplicationInstancePreserved = isApplicationInstancePreserved;
        }

        public bool IsApplicationInstancePreserved { get; private set; }
    }

    public sealed class DeactivatedEventArgs : EventArgs
    {
    }

    public sealed class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The app's lifetime as the phone reports it. App.xaml declares one in
    /// Application.ApplicationLifetimeObjects and handles its events; the phone host raises them.
    /// The newest one created is Current.
    /// </summary>
    public class PhoneApplicationService
    {
        static PhoneApplicationService current;

        public PhoneApplicationService()
        {
            current = this;
        }

        public static PhoneApplicationService Current
        {
            get { return current; }
        }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>Host: the app was started afresh (from its tile, a secondary tile, a toast or the hub).</summary>
        public void RaiseLaunching()
        {
            EventHandler<LaunchingEventArgs> handler = Launching;
            if (handler != null)
            {
                handler(this, new LaunchingEventArgs());
            }
        }

        /// <summary>Host: the app came back to the foreground; true if its instance was kept in memory (dormant), false after tombstoning.</summary>
        public void RaiseActivated(bool isApplicationInstancePreserved)
        {
            EventHandler<ActivatedEventArgs> handler = Activated;
            if (handler != null)
            {
                handler(this, new ActivatedEventArgs(isApplicationInstancePreserved));
            }
        }

        /// <summary>Host: the app left the foreground (Start, a launcher, a chooser). Application settings are saved afterwards, as on the phone.</summary>
        public void RaiseDeactivated()
        {
            EventHandler<DeactivatedEventArgs> handler = Deactivated;
            if (handler != null)
            {
                handler(this, new DeactivatedEventArgs());
            }
            IsolatedStorageSettings.SaveIfLoaded();
        }

        /// <summary>Host: the app is closing (Back from its first page). Application settings are saved afterwards, as on the phone.</summary>
        public void RaiseClosing()
        {
            EventHandler<ClosingEventArgs> handler = Closing;
            if (handler != null)
            {
                handler(this, new ClosingEventArgs());
            }
            IsolatedStorageSettings.SaveIfLoaded();
        }
    }
}
