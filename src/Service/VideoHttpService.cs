/*
 * Each request method makes a fresh UTF-8 WebClient, attaches its completion handler before
 * starting the request, and calls onError directly if the start itself throws. Only
 * DownloadStringAsync takes a name. The other two methods can't be cancelled through
 * CancelWebClient. Cancellation rests on two collections shared under _clientsLock.
 * CancelWebClient moves a name's clients from _namedClients into _cancelledClients before
 * cancelling them. Each named completion then calls ForgetClient, which consumes that mark. This
 * way a cancel that races with an answer already on its way still suppresses both callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Media.Imaging;
using TalmeTra.Utility;

namespace TalmeTra.Service
{
    /// <summary>
    /// The app's web access, through WebClient. A request started on the UI thread reports back
    /// on the UI thread (WebClient posts to the caller's SynchronizationContext); one started on
    /// a worker reports on a worker. A request given a name can be cancelled by that name; a
    /// cancelled request calls neither callback. An empty name means not cancellable.
    /// </summary>
    public class VideoHttpService
    {
        private static VideoHttpService _instance;
        private static readonly object _instanceLock = new object();

        /// <summary>
        /// Maps a name to the requests in flight under it. A name can hold several concurrent
        /// requests, and every one of them is cancelled together.
        /// </summary>
        private readonly Dictionary<string, List<WebClient>> _namedClients = new Dictionary<string, List<WebClient>>();
        /// <summary>
        /// Clients that were cancelled but whose completion handler has not yet run. ForgetClient
        /// removes each one, so the set only holds pending completions.
        /// </summary>
        private readonly HashSet<WebClient> _cancelledClients = new HashSet<WebClient>();
        private readonly object _clientsLock = new object();

        private VideoHttpService()
        {
        }

        public static VideoHttpService Instance()
        {
            lock (_instanceLock)
            {
                if (_instance == null)
                {
                    _instance = new VideoHttpService();
                }
                return _instance;
            }
        }

        /// <summary>
        /// GET uri with args in the query string; onSuccess gets the body as text.
        /// </summary>
        public void DownloadStringAsync(string uri, HttpArgs args, Action<string> onSuccess, Action<Exception> onError, string clientName = "")
        {
            WebClient client = CreateClient();
            client.DownloadStringCompleted += (sender, e) =>
            {
                // ForgetClient runs first on every completion, so finished clients don't stay in
                // the name map. Its true result catches a cancel that came after the answer
                // arrived, when e.Cancelled is still false.
                bool cancelled = ForgetClient(clientName, client);
                if (e.Cancelled || cancelled)
                {
                    return;
                }

                if (e.Error != null)
                {
                    PhoneLogger.LogInfo("DownloadStringAsync failed uri={0} error={1}", uri, e.Error.Message);
                    if (onError != null)
                    {
                        onError(e.Error);
                    }
                    return;
                }

                if (onSuccess != null)
                {
                    onSuccess(e.Result);
                }
            };

            try
            {
                // The Uri is built before RememberClient, so a malformed uri throws before the
                // client is registered.
                Uri requestUri = new Uri(AppendArgs(uri, args), UriKind.Absolute);
                RememberClient(clientName, client);
                client.DownloadStringAsync(requestUri);
            }
            catch (Exception exception)
            {
                // This undoes the registration if DownloadStringAsync itself threw. The client was
                // never marked cancelled, so onError still runs.
                ForgetClient(clientName, client);
                PhoneLogger.LogError("DownloadStringAsync could not start uri={0} error={1}", uri, exception.Message);
                if (onError != null)
                {
                    onError(exception);
                }
            }
        }

        /// <summary>
        /// POST to uri with args as a form-urlencoded body; onSuccess gets the answer as text.
        /// </summary>
        public void UploadStringAsync(string uri, HttpArgs args, Action<string> onSuccess, Action<Exception> onError)
        {
            WebClient client = CreateClient();
            // The form content type lets the server parse the body as name=value pairs, which is
            // what args.ToString() supplies.
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded; charset=utf-8";
            client.UploadStringCompleted += (sender, e) =>
            {
                // These clients are never registered under a name, so CancelWebClient can't reach
                // them.
                if (e.Cancelled)
                {
                    return;
                }

                if (e.Error != null)
                {
                    PhoneLogger.LogInfo("UploadStringAsync failed uri={0} error={1}", uri, e.Error.Message);
                    if (onError != null)
                    {
                        onError(e.Error);
                    }
                    return;
                }

                if (onSuccess != null)
                {
                    onSuccess(e.Result);
                }
            };

            try
            {
                // A null args posts an empty body rather than failing.
                string body = args == null ? string.Empty : args.ToString();
                client.UploadStringAsync(new Uri(uri, UriKind.Absolute), "POST", body);
            }
            catch (Exception exception)
            {
                PhoneLogger.LogError("UploadStringAsync could not start uri={0} error={1}", uri, exception.Message);
                if (onError != null)
                {
                    onError(exception);
                }
            }
        }

        /// <summary>
        /// GET an image; onSuccess gets a BitmapImage already decoded from the bytes.
        /// </summary>
        public void DownloadImageAsync(string uri, Action<BitmapImage> onSuccess, Action<Exception> onError)
        {
            WebClient client = CreateClient();
            client.OpenReadCompleted += (sender, e) =>
            {
                if (e.Cancelled)
                {
                    return;
                }

                BitmapImage image = null;
                Exception failure = e.Error;
                if (failure == null)
                {
                    try
                    {
                        // The response is copied into memory and the network stream is disposed by
                        // the using. A decoding failure, such as corrupt bytes, is then routed to
                        // onError just like a network error.
                        MemoryStream bytes = new MemoryStream();
                        using (Stream stream = e.Result)
                        {
                            stream.CopyTo(bytes);
                        }
                        // CopyTo leaves the stream at its end, so it is rewound for SetSource to
                        // read the image from the start.
                        bytes.Position = 0;
                        // BitmapImage is a UI object, so this handler has to run on the UI thread.
                        // Per the class rule, that means the request must start there.
                        image = new BitmapImage();
                        image.SetSource(bytes);
                    }
                    catch (Exception exception)
                    {
                        failure = exception;
                    }
                }

                if (failure != null)
                {
                    PhoneLogger.LogInfo("DownloadImageAsync failed uri={0} error={1}", uri, failure.Message);
                    if (onError != null)
                    {
                        onError(failure);
                    }
                    return;
                }

                if (onSuccess != null)
                {
                    onSuccess(image);
                }
            };

            try
            {
                client.OpenReadAsync(new Uri(uri, UriKind.Absolute));
            }
            catch (Exception exception)
            {
                PhoneLogger.LogError("DownloadImageAsync could not start uri={0} error={1}", uri, exception.Message);
                if (onError != null)
                {
                    onError(exception);
                }
            }
        }

        /// <summary>
        /// Cancels every request in flight under clientName; their callbacks are not called.
        /// Nothing in flight, or an empty name, does nothing.
        /// </summary>
        public void CancelWebClient(string clientName)
        {
            if (string.IsNullOrEmpty(clientName))
            {
                return;
            }

            List<WebClient> clients;
            lock (_clientsLock)
            {
                if (!_namedClients.TryGetValue(clientName, out clients))
                {
                    return;
                }
                // The name is removed under the lock. Requests started under the same name after
                // this call then build a fresh list and are not cancelled.
                _namedClients.Remove(clientName);
            }

            // Each client is marked before CancelAsync, because its completion handler can run as
            // soon as it is cancelled. ForgetClient must find the mark at that point.
            foreach (WebClient client in clients)
            {
                lock (_clientsLock)
                {
                    _cancelledClients.Add(client);
                }
                client.CancelAsync();
            }
        }

        /// <summary>
        /// Appends the args: after '?' when the uri has no query, directly when it already ends
        /// in '?' or '&amp;', otherwise after '&amp;'.
        /// </summary>
        private static string AppendArgs(string uri, HttpArgs args)
        {
            if (args == null || args.Count == 0)
            {
                return uri;
            }

            string query = args.ToString();
            if (uri.IndexOf('?') < 0)
            {
                return uri + "?" + query;
            }
            if (uri.EndsWith("?") || uri.EndsWith("&"))
            {
                return uri + query;
            }
            return uri + "&" + query;
        }

        private static WebClient CreateClient()
        {
            WebClient client = new WebClient();
            // Text answers are decoded as UTF-8, and upload bodies are encoded as UTF-8, whatever
            // the platform default is.
            client.Encoding = Encoding.UTF8;
            return client;
        }

        private void RememberClient(string clientName, WebClient client)
        {
            // Unnamed requests are not tracked, which matches ForgetClient returning false for
            // them.
            if (string.IsNullOrEmpty(clientName))
            {
                return;
            }

            lock (_clientsLock)
            {
                List<WebClient> clients;
                if (!_namedClients.TryGetValue(clientName, out clients))
                {
                    clients = new List<WebClient>();
                    _namedClients[clientName] = clients;
                }
                clients.Add(client);
            }
        }

        /// <summary>
        /// Drops the client from its name; true if it was cancelled, even when its answer had
        /// already arrived.
        /// </summary>
        private bool ForgetClient(string clientName, WebClient client)
        {
            if (string.IsNullOrEmpty(clientName))
            {
                return false;
            }

            lock (_clientsLock)
            {
                // The mark is checked first because CancelWebClient has already taken a cancelled
                // client out of the map, so the mark is its only record.
                if (_cancelledClients.Remove(client))
                {
                    return true;
                }

                List<WebClient> clients;
                if (_namedClients.TryGetValue(clientName, out clients))
                {
                    clients.Remove(client);
                    // An emptied list is dropped so that CancelWebClient finds nothing for an idle
                    // name.
                    if (clients.Count == 0)
                    {
                        _namedClients.Remove(clientName);
                    }
                }
                return false;
            }
        }
    }
}
