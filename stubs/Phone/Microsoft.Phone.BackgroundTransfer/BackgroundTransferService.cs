// Stand-in for the phone SDK's Microsoft.Phone.BackgroundTransfer.BackgroundTransferService: carries downloads out for real into the isolated store.
// The stand-in phone is on external power, so a request never waits for it (AllowBattery changes nothing).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Phone.Net.NetworkInformation;
using PhoneStub;

namespace Microsoft.Phone.BackgroundTransfer
{
    /// <summary>
    /// The phone's transfer queue. A request without AllowCellular in its TransferPreferences needs
    /// Wi-Fi: while the radio it needs is off it waits (WaitingForWiFi, or Waiting), and it starts
    /// when the radios change so that it can go. Otherwise Add starts the download at once with HttpClient (through the
    /// default proxy, so http_proxy applies) into DownloadLocation in the application's isolated store
    /// (a path under Shared/Transfers). The request moves to Transferring when the answer's headers
    /// arrive, reports progress while the body comes in, and ends Completed with the answer's
    /// StatusCode (and TransferError when the status is not a success or the connection failed); the
    /// file appears at DownloadLocation only when the whole body has arrived. Changes and events happen
    /// on the UI thread. A request stays in Requests until removed; Remove cancels a running download.
    /// The queue lives in memory for the life of the process. A running download counts as an
    /// operation in flight for the host's idle wait.
    /// </summary>
    public static class BackgroundTransferService
    {
        static readonly List<BackgroundTransferRequest> requests = new List<BackgroundTransferRequest>();
        static readonly Dictionary<BackgroundTransferRequest, CancellationTokenSource> running =
            new Dictionary<BackgroundTransferRequest, CancellationTokenSource>();
        static readonly List<BackgroundTransferRequest> waiting = new List<BackgroundTransferRequest>();

        static BackgroundTransferService()
        {
            DeviceNetworkInformation.NetworkAvailabilityChanged += delegate
            {
                List<BackgroundTransferRequest> ready;
                lock (requests)
                {
                    ready = waiting.FindAll(CanGo);
                    waiting.RemoveAll(ready.Contains);
                }
                ready.ForEach(Start);
            };
        }

        /// <summary>The queued requests; each enumeration lists them as they are then.</summary>
        public static IEnumerable<BackgroundTransferRequest> Requests
        {
            // Each enumeration yields the very objects that were added. The phone's service hands
            // back new instances on every read of Requests instead. Here, handlers attached
            // through an earlier listing stay attached until Dispose.
            get { return List(); }
        }

        public static void Add(BackgroundTransferRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            if (!request.RequestUri.IsAbsoluteUri || (request.RequestUri.Scheme != Uri.UriSchemeHttp && request.RequestUri.Scheme != Uri.UriSchemeHttps))
            {
                throw new InvalidOperationException("The request URI must be an absolute http or https URI.");
            }
            if (request.DownloadLocation == null)
            {
                throw new InvalidOperationException("DownloadLocation is not set.");
            }
            StorePath(request.DownloadLocation);
            lock (requests)
            {
                if (requests.Contains(request))
                {
                    throw new InvalidOperationException("The request has already been added.");
                }
                // No cap is kept on the number of queued requests here. The phone's service
                // refuses an Add beyond 25 requests per app.
                requests.Add(request);
                if (!CanGo(request))
                {
                    waiting.Add(request);
                    TransferStatus status = (request.TransferPreferences & TransferPreferences.AllowCellular) != 0 ? TransferStatus.Waiting : TransferStatus.WaitingForWiFi;
                    Post(request, delegate
                    {
                        request.TransferStatus = status;
                        request.RaiseStatusChanged();
                    });
                    return;
                }
            }
            Start(request);
        }

        static bool CanGo(BackgroundTransferRequest request)
        {
            return DeviceNetworkInformation.IsWiFiEnabled
                || ((request.TransferPreferences & TransferPreferences.AllowCellular) != 0 && DeviceNetworkInformation.IsCellularDataEnabled);
        }

        static void Start(BackgroundTransferRequest request)
        {
            string path = StorePath(request.DownloadLocation);
            CancellationTokenSource cancel = new CancellationTokenSource();
            lock (requests)
            {
                running.Add(request, cancel);
            }
            UiThread.OperationStarted();
            Task.Run(delegate { return Transfer(request, path, cancel.Token); });
        }

        public static BackgroundTransferRequest Find(string requestId)
        {
            lock (requests)
            {
                foreach (BackgroundTransferRequest request in requests)
                {
                    if (request.RequestId == requestId)
                    {
                        return request;
                    }
                }
            }
            return null;
        }

        public static void Remove(BackgroundTransferRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            CancellationTokenSource cancel;
            lock (requests)
            {
                if (!requests.Remove(request))
                {
                    throw new InvalidOperationException("The request is not in the queue.");
                }
                waiting.Remove(request);
                if (running.TryGetValue(request, out cancel))
                {
                    running.Remove(request);
                }
            }
            if (cancel != null)
            {
                cancel.Cancel();
            }
        }

        static IEnumerable<BackgroundTransferRequest> List()
        {
            BackgroundTransferRequest[] copy;
            lock (requests)
            {
                copy = requests.ToArray();
            }
            foreach (BackgroundTransferRequest request in copy)
            {
                yield return request;
            }
        }

        static bool IsQueued(BackgroundTransferRequest request)
        {
            lock (requests)
            {
                return requests.Contains(request);
            }
        }

        // "Shared/Transfers/a.mp4", "/shared/transfers/a.mp4" or "isostore:/shared/transfers/a.mp4".
        static string StorePath(Uri location)
        {
            string path = location.IsAbsoluteUri ? location.AbsolutePath : location.OriginalString;
            path = Uri.UnescapeDataString(path).Replace('\\', '/').TrimStart('/');
            if (!path.StartsWith("shared/transfers/", StringComparison.OrdinalIgnoreCase) || path.Length <= "shared/transfers/".Length)
            {
                throw new InvalidOperationException("DownloadLocation must be a file under /shared/transfers.");
            }
            return path;
        }

        static async Task Transfer(BackgroundTransferRequest request, string path, CancellationToken cancel)
        {
            string partPath = path + ".transfer";
            long received = 0;
            long total = 0;
            long status = 0;
            Exception error = null;
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(request.Method) ? "GET" : request.Method), request.RequestUri))
                {
                    client.Timeout = Timeout.InfiniteTimeSpan;
                    foreach (KeyValuePair<string, string> header in request.Headers)
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel))
                    {
                        status = (long)response.StatusCode;
                        total = response.Content.Headers.ContentLength ?? 0;
                        if (!response.IsSuccessStatusCode)
                        {
                            error = new Exception(string.Format("The server answered {0} {1}.", status, response.ReasonPhrase));
                        }
                        else
                        {
                            long answered = status;
                            long expected = total;
                            Post(request, delegate
                            {
                                request.StatusCode = answered;
                                request.TotalBytesToReceive = expected;
                                request.TransferStatus = TransferStatus.Transferring;
                                request.RaiseStatusChanged();
                            });
                            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                            {
                                string directory = Path.GetDirectoryName(path);
                                if (!string.IsNullOrEmpty(directory) && !store.DirectoryExists(directory))
                                {
                                    store.CreateDirectory(directory);
                                }
                                using (Stream source = await response.Content.ReadAsStreamAsync(cancel))
                                using (IsolatedStorageFileStream target = store.OpenFile(partPath, FileMode.Create, FileAccess.Write))
                                {
                                    byte[] buffer = new byte[81920];
                                    Stopwatch sinceReport = Stopwatch.StartNew();
                                    int read;
                                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancel)) > 0)
                                    {
                                        target.Write(buffer, 0, read);
                                        received += read;
                                        if (sinceReport.ElapsedMilliseconds >= 200)
                                        {
                                            sinceReport.Restart();
                                            long soFar = received;
                                            Post(request, delegate
                                            {
                                                request.BytesReceived = soFar;
                                                request.RaiseProgressChanged();
                                            });
                                        }
                                    }
                                }
                                if (store.FileExists(path))
                                {
                                    store.DeleteFile(path);
                                }
                                store.MoveFile(partPath, path);
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException) when (cancel.IsCancellationRequested)
            {
                DeletePart(partPath);
                UiThread.OperationCompleted();
                return;
            }
            catch (Exception e)
            {
                error = e;
                DeletePart(partPath);
            }

            long finalReceived = received;
            long finalTotal = total > 0 ? total : received;
            long finalStatus = status;
            Exception finalError = error;
            Post(request, delegate
            {
                request.BytesReceived = finalReceived;
                request.TotalBytesToReceive = finalTotal;
                request.StatusCode = finalStatus;
                request.TransferError = finalError;
                request.TransferStatus = TransferStatus.Completed;
                request.RaiseStatusChanged();
            });
            lock (requests)
            {
                running.Remove(request);
            }
            UiThread.OperationCompleted();
        }

        // Runs on the UI thread, unless the request has been removed by then.
        static void Post(BackgroundTransferRequest request, Action change)
        {
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                if (IsQueued(request))
                {
                    change();
                }
            });
        }

        static void DeletePart(string partPath)
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(partPath))
                    {
                        store.DeleteFile(partPath);
                    }
                }
            }
            catch (Exception)
            {
                // A part file left behind does no harm.
            }
        }
    }
}
