// Stand-in for the phone SDK's System.Windows.Controls.MediaElement: opens a source by asking the server, plays on the UI thread's virtual clock.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows.Controls
{
    /// <summary>
    /// Playback here is only a timer on the UI dispatcher's virtual clock, and nothing is decoded,
    /// shown or heard. The phone's MediaElement actually renders the media.
    /// </summary>
    public sealed class MediaElement : FrameworkElement
    {
        static readonly TimeSpan StreamLength = TimeSpan.FromMinutes(10);
        public static readonly DependencyProperty IsMutedProperty =
            DependencyProperty.Register("IsMuted", typeof(bool), typeof(MediaElement), new PropertyMetadata(false));

        MediaElementState state = MediaElementState.Closed;
        TimeSpan position;
        TimeSpan playedFrom;
        TimeSpan clockAtPlay;
        Uri source;
        int opening;
        readonly Action end;

        public MediaElement()
        {
            end = Ended;
            AutoPlay = true;
            Volume = 0.5;
            Stretch = Stretch.Uniform;
        }

        public MediaElementState CurrentState
        {
            get { return state; }
        }

        public Duration NaturalDuration { get; private set; }
        public bool CanSeek { get; private set; }
        public bool CanPause { get; private set; }
        public double BufferingProgress { get; private set; }
        public double DownloadProgress { get; private set; }
        public bool IsMuted
        {
            get { return (bool)GetValue(IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        public double Volume { get; set; }
        public bool AutoPlay { get; set; }
        public Stretch Stretch { get; set; }

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                Close();
                if (value != null)
                {
                    Open(value);
                }
            }
        }

        public TimeSpan Position
        {
            get
            {
                if (state == MediaElementState.Playing)
                {
                    return playedFrom + (Dispatcher.UiDispatcher.Now - clockAtPlay);
                }
                return position;
            }
            set
            {
                TimeSpan length = NaturalDuration.HasTimeSpan ? NaturalDuration.TimeSpan : TimeSpan.Zero;
                position = value < TimeSpan.Zero ? TimeSpan.Zero : (value > length ? length : value);
                if (state == MediaElementState.Playing)
                {
                    StartClock();
                }
            }
        }

        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        public event RoutedEventHandler CurrentStateChanged;
        public event RoutedEventHandler BufferingProgressChanged;
        public event RoutedEventHandler DownloadProgressChanged;

        /// <summary>Plays a local file: its MP4 header's duration, else the stream's length stands for it (one second per 100 kB, at least ten).</summary>
        public void SetSource(Stream stream)
        {
            source = null;
            Close();
            long length = 0;
            try
            {
                length = stream.Length;
            }
            catch (NotSupportedException)
            {
            }
            TimeSpan? stated = length > 0 ? Mvhd(stream) : null;
            int ticket = ++opening;
            SetState(MediaElementState.Opening);
            Dispatcher.BeginInvoke(delegate
            {
                if (ticket == opening)
                {
                    Opened(stated ?? (length > 0 ? TimeSpan.FromSeconds(Math.Max(10, length / 100000)) : TimeSpan.Zero), length > 0 ? null : new InvalidDataException("The media stream is empty."));
                }
            });
        }

        public void Play()
        {
            if (state == MediaElementState.Closed || state == MediaElementState.Opening || state == MediaElementState.Playing)
            {
                return;
            }
            if (NaturalDuration.HasTimeSpan && position >= NaturalDuration.TimeSpan)
            {
                position = TimeSpan.Zero;
            }
            SetState(MediaElementState.Playing);
            StartClock();
        }

        public void Pause()
        {
            if (state != MediaElementState.Playing)
            {
                return;
            }
            position = Position;
            Dispatcher.UiDispatcher.Cancel(end);
            SetState(MediaElementState.Paused);
        }

        public void Stop()
        {
            if (state == MediaElementState.Closed || state == MediaElementState.Opening)
            {
                return;
            }
            Dispatcher.UiDispatcher.Cancel(end);
            position = TimeSpan.Zero;
            SetState(MediaElementState.Stopped);
        }

        void Close()
        {
            opening++;
            Dispatcher.UiDispatcher.Cancel(end);
            position = TimeSpan.Zero;
            NaturalDuration = new Duration();
            CanSeek = false;
            CanPause = false;
            if (state != MediaElementState.Closed)
            {
                SetState(MediaElementState.Closed);
            }
        }

        /// <summary>Asks for the media's first bytes (through the proxy); an answer opens it, with the duration its MP4 header states (else from its length).</summary>
        void Open(Uri uri)
        {
            int ticket = opening;
            SetState(MediaElementState.Opening);
            // A relative URI fails here with MediaFailed, whereas the phone's MediaElement accepts
            // relative URIs to content in the application package.
            if (!uri.IsAbsoluteUri)
            {
                Dispatcher.BeginInvoke(delegate { Opened(TimeSpan.Zero, new ArgumentException("Relative media URIs are not supported: " + uri)); });
                return;
            }
            PhoneStub.UiThread.OperationStarted();
            ThreadPool.QueueUserWorkItem(delegate
            {
                TimeSpan duration = TimeSpan.Zero;
                Exception error = null;
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                    request.AddRange(0, 511);
                    request.Timeout = 15000;
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    using (Stream body = response.GetResponseStream())
                    {
                        long length = response.ContentLength;
                        duration = Mvhd(body) ?? (length > 0 ? TimeSpan.FromSeconds(Math.Max(10, length / 100000)) : StreamLength);
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
                Dispatcher.BeginInvoke(delegate
                {
                    PhoneStub.UiThread.OperationCompleted();
                    if (ticket == opening)
                    {
                        Opened(duration, error);
                    }
                });
            });
        }

        /// <summary>The duration an MP4's movie header (mvhd, version 0) states in its first 512 bytes, if it has one.</summary>
        static TimeSpan? Mvhd(Stream stream)
        {
            byte[] head = new byte[512];
            int n = 0, read;
            while (n < head.Length && (read = stream.Read(head, n, head.Length - n)) > 0) n += read;
            for (int i = 4; i + 24 <= n; i++)
            {
                if (head[i] == 'm' && head[i + 1] == 'v' && head[i + 2] == 'h' && head[i + 3] == 'd' && head[i + 4] == 0)
                {
                    long scale = U32(head, i + 16), units = U32(head, i + 20);
                    return scale > 0 ? TimeSpan.FromSeconds((double)units / scale) : (TimeSpan?)null;
                }
            }
            return null;
        }

        static long U32(byte[] b, int i)
        {
            return ((long)b[i] << 24) | ((long)b[i + 1] << 16) | ((long)b[i + 2] << 8) | b[i + 3];
        }

        void Opened(TimeSpan duration, Exception error)
        {
            if (error != null)
            {
                SetState(MediaElementState.Closed);
                if (MediaFailed != null)
                {
                    MediaFailed(this, new ExceptionRoutedEventArgs(error));
                }
                return;
            }
            NaturalDuration = new Duration(duration);
            CanSeek = true;
            CanPause = true;
            // Both progress values jump to 1 as soon as the media opens in this stub, and the
            // Buffering state is never entered. The phone's MediaElement raises them in steps
            // while it buffers and downloads.
            BufferingProgress = 1;
            DownloadProgress = 1;
            SetState(MediaElementState.Stopped);
            if (MediaOpened != null)
            {
                MediaOpened(this, new RoutedEventArgs(this));
            }
            if (DownloadProgressChanged != null)
            {
                DownloadProgressChanged(this, new RoutedEventArgs(this));
            }
            if (BufferingProgressChanged != null)
            {
                BufferingProgressChanged(this, new RoutedEventArgs(this));
            }
            if (AutoPlay)
            {
                Play();
            }
        }

        void StartClock()
        {
            playedFrom = position;
            clockAtPlay = Dispatcher.UiDispatcher.Now;
            Dispatcher.UiDispatcher.Cancel(end);
            if (NaturalDuration.HasTimeSpan)
            {
                Dispatcher.UiDispatcher.At(clockAtPlay + (NaturalDuration.TimeSpan - position), end);
            }
        }

        void Ended()
        {
            if (state != MediaElementState.Playing)
            {
                return;
            }
            position = NaturalDuration.TimeSpan;
            SetState(MediaElementState.Paused);
            if (MediaEnded != null)
            {
                MediaEnded(this, new RoutedEventArgs(this));
            }
        }

        void SetState(MediaElementState value)
        {
            if (state == value)
            {
                return;
            }
            state = value;
            Dispatcher.BeginInvoke(delegate
            {
                if (CurrentStateChanged != null)
                {
                    CurrentStateChanged(this, new RoutedEventArgs(this));
                }
            });
        }
    }
}
