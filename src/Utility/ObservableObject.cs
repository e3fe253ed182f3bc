/*
 * Base class for bindable objects: NotifyPropertyChanged raises PropertyChanged on the UI
 * dispatcher, so subclasses can call it from any thread.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace TalmeTra.Utility
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged( string propertyName )
        {
            // BeginInvoke queues the raise and returns at once. The handler list is read only when
            // the queued delegate runs, so whoever is subscribed at that moment receives the
            // event.
            Deployment.Current.Dispatcher.BeginInvoke
            (
                (Action)delegate()
                {
                    PropertyChangedEventHandler handler = this.PropertyChanged;
                    if ( handler != null )
                    {
                        handler( this, new PropertyChangedEventArgs( propertyName ) );
                    }
                }
            );
        }
    }
}
