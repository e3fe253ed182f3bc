// Stand-in for the phone SDK's Microsoft.Phone.Notification push channel (HttpNotificationChannel and its event args).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Windows;

namespace Microsoft.Phone.Notification
{
    public enum ChannelErrorType
    {
        ChannelOpenFailed
    }

    public class HttpNotification
    {
        public Stream Body { get; internal set; }

        public WebHeaderCollection Headers { get; internal set; }
    }

    public class HttpNotificationEventArgs : EventArgs
    {
        internal HttpNotificationEventArgs(HttpNotification notification)
        {
            Notification = notification;
        }

        public HttpNotification Notification { get; private set; }
    }

    public class NotificationChannelErrorEventArgs : EventArgs
    {
        internal NotificationChannelErrorEventArgs(ChannelErrorType errorType)
        {
            ErrorType = errorType;
        }

        public ChannelErrorType ErrorType { get; private set; }
    }

    public class NotificationChannelUriEventArgs : EventArgs
    {
        internal NotificationChannelUriEventArgs(Uri channelUri)
        {
            ChannelUri = channelUri;
        }

        public Uri ChannelUri { get; private set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        internal NotificationEventArgs(Dictionary<string, string> collection)
        {
            Collection = collection;
        }

        public IDictionary<string, string> Collection { get; private set; }
    }

    /// <summary>
    /// A push channel. Open gives it a made-up channel URI a moment later (ChannelUriUpdated, on the
    /// UI thread); Find returns a channel opened earlier in this process until it is closed; the host
    /// delivers toasts to the open channels with <see cref="DeliverToast"/>.
    /// </summary>
    public class HttpNotificationChannel : IDisposable
    {
        static readonly List<HttpNotificationChannel> channels = new List<HttpNotificationChannel>();

        public HttpNotificationChannel(string channelName, string serviceName)
        {
            if (string.IsNullOrEmpty(channelName))
            {
                throw new ArgumentNullException("channelName");
            }
            ChannelName = channelName;
            // The service name is only kept in this stub; on the phone it names the authenticated
            // web service whose certificate the channel uses.
            ServiceName = serviceName;
        }

        public string ChannelName { get; private set; }

        internal string ServiceName { get; private set; }

        public Uri ChannelUri { get; private set; }

        public bool IsShellTileBound { get; private set; }

        public bool IsShellToastBound { get; private set; }

        public event EventHandler<NotificationChannelUriEventArgs> ChannelUriUpdated;
        /// <summary>
        /// This stub never raises HttpNotificationReceived or ErrorOccurred; the phone raises them
        /// for raw pushes and channel errors.
        /// </summary>
        public event EventHandler<HttpNotificationEventArgs> HttpNotificationReceived;
        public event EventHandler<NotificationEventArgs> ShellToastNotificationReceived;
        public event EventHandler<NotificationChannelErrorEventArgs> ErrorOccurred;

        /// <summary>
        /// Only channels opened in this process are found; on the phone an open channel outlives
        /// the app's restart, so Find returns it then too.
        /// </summary>
        public static HttpNotificationChannel Find(string channelName)
        {
            lock (channels)
            {
                foreach (HttpNotificationChannel channel in channels)
                {
                    if (channel.ChannelName == channelName)
                    {
                        return channel;
                    }
                }
            }
            return null;
        }

        public void Open()
        {
            lock (channels)
            {
                if (channels.Contains(this))
                {
                    throw new InvalidOperationException("The channel is already open.");
                }
                foreach (HttpNotificationChannel channel in channels)
                {
                    if (channel.ChannelName == ChannelName)
                    {
                        throw new InvalidOperationException("A channel with this name is already open.");
                    }
                }
                channels.Add(this);
            }
            Uri uri = new Uri("http://127.0.0.1/push/" + Guid.NewGuid().ToString("N"), UriKind.Absolute);
            // ChannelUriUpdated comes on the UI thread in this stub; on the phone it arrives on a
            // background thread.
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                if (Find(ChannelName) != this)
                {
                    return;
                }
                ChannelUri = uri;
                EventHandler<NotificationChannelUriEventArgs> handler = ChannelUriUpdated;
                if (handler != null)
                {
                    handler(this, new NotificationChannelUriEventArgs(uri));
                }
            });
        }

        public void BindToShellTile()
        {
            IsShellTileBound = true;
        }

        /// <summary>
        /// The allowed image domains are ignored in this stub.
        /// </summary>
        public void BindToShellTile(Collection<Uri> baseUri)
        {
            IsShellTileBound = true;
        }

        public void BindToShellToast()
        {
            IsShellToastBound = true;
        }

        public void Close()
        {
            lock (channels)
            {
                channels.Remove(this);
            }
            ChannelUri = null;
            IsShellTileBound = false;
            IsShellToastBound = false;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Host: a push toast arrives (wp:Text1, wp:Text2, wp:Param). Each open channel raises
        /// ShellToastNotificationReceived on the UI thread. Returns how many channels got it; with
        /// none, the toast reaches nobody and nothing is shown.
        /// </summary>
        public static int DeliverToast(string text1, string text2, string param)
        {
            List<HttpNotificationChannel> open;
            lock (channels)
            {
                open = new List<HttpNotificationChannel>(channels);
            }
            foreach (HttpNotificationChannel channel in open)
            {
                Dictionary<string, string> collection = new Dictionary<string, string>();
                if (text1 != null)
                {
                    collection["wp:Text1"] = text1;
                }
                if (text2 != null)
                {
                    collection["wp:Text2"] = text2;
                }
                if (param != null)
                {
                    collection["wp:Param"] = param;
                }
                HttpNotificationChannel target = channel;
                // Toasts are raised on the UI thread here, unlike the phone, which raises them on
                // a background thread.
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    EventHandler<NotificationEventArgs> handler = target.ShellToastNotificationReceived;
                    if (handler != null)
                    {
                        handler(target, new NotificationEventArgs(collection));
                    }
                });
            }
            return open.Count;
        }
    }
}
