/*
 * Stand-in for the phone's background transfer service (Microsoft.Phone.BackgroundTransfer). Each
 * added request really runs: the file at UploadLocation in the app's isolated storage is sent with
 * the request's method and headers, the reply body is saved at DownloadLocation, and progress and
 * status events are raised on the UI thread, ending in Completed with the HTTP status code (and a
 * TransferError when the transfer failed or the status is not a success). Requests stay listed until
 * they are removed, as on the phone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Microsoft.Phone.BackgroundTransfer
{
    public enum TransferStatus
    {
        None,
        Transferring,
        Waiting,
        WaitingForWiFi,
        WaitingForExternalPower,
        WaitingForExternalPowerDueToBatterySaverMode,
        WaitingForNonVoiceBlockingNetwork,
        Paused,
        Completed,
        Unknown
    }

    public enum TransferPreferences
    {
        None,
        AllowCellular,
        AllowBattery,
        AllowCellularAndBattery
    }

    public class BackgroundTransferEventArgs : EventArgs
    {
        public BackgroundTransferEventArgs(BackgroundTransferRequest request)
        {
            Request = request;
        }

        public BackgroundTransferRequest Request { get; private set; }
    }

    public static class BackgroundTransferService
    {
        private static readonly List<BackgroundTransferRequest> requests = new List<BackgroundTransferRequest>();

        public static IEnumerable<BackgroundTransferRequest> Requests
        {
            get
            {
                lock (requests)
                {
                    return requests.ToList();
                }
            }
        }

        /// <summary>
        /// Starts the request at once without checking it. The phone's service rejects requests
        /// whose upload or download file lies outside /shared/transfers, and it limits how many
        /// requests an app may queue.
        /// </summary>
        public static void Add(BackgroundTransferRequest request)
        {
            lock (requests)
            {
                if (requests.Contains(request))
                {
                    throw new InvalidOperationException("The request has already been added.");
                }
                requests.Add(request);
            }
            request.Start();
        }

        public static void Remove(BackgroundTransferRequest request)
        {
            lock (requests)
            {
                requests.Remove(request);
            }
            request.Cancel();
        }

        public static BackgroundTransferRequest Find(string requestId)
        {
            return Requests.FirstOrDefault(r => r.RequestId == requestId);
        }
    }

    public class BackgroundTransferRequest
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        public BackgroundTransferRequest(Uri requestUri)
        {
            RequestUri = requestUri;
            RequestId = Guid.NewGuid().ToString();
            Headers = new Dictionary<string, string>();
            Method = "GET";
        }

        public Uri RequestUri { get; private set; }
        public string RequestId { get; private set; }
        public string Method { get; set; }
        public Uri UploadLocation { get; set; }
        public Uri DownloadLocation { get; set; }
        public string Tag { get; set; }
        public IDictionary<string, string> Headers { get; private set; }
        /// <summary>
        /// Ignored here: every transfer starts right away on any network. On the phone, the default
        /// None waits for Wi-Fi and external power, which is why the Waiting statuses exist; this
        /// stub never reports them.
        /// </summary>
        public TransferPreferences TransferPreferences { get; set; }
        public TransferStatus TransferStatus { get; private set; }
        public long StatusCode { get; private set; }
        public Exception TransferError { get; private set; }
        public long BytesSent { get; private set; }
        public long BytesReceived { get; private set; }

        public event EventHandler<BackgroundTransferEventArgs> TransferStatusChanged;
        public event EventHandler<BackgroundTransferEventArgs> TransferProgressChanged;

        internal void Cancel()
        {
            cancellation.Cancel();
        }

        internal void Start()
        {
            Task.Run(Transfer);
        }

        private async Task Transfer()
        {
            try
            {
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(Method), RequestUri);
                if (UploadLocation != null)
                {
                    message.Content = new ProgressContent(File.ReadAllBytes(store.FullPath(UploadLocation.OriginalString)), this);
                }
                foreach (KeyValuePair<string, string> header in Headers)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null
                        && header.Key != "Content-Length")
                    {
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                Raise(TransferProgressChanged, TransferStatus.Transferring);
                using (HttpResponseMessage response = await client.SendAsync(message, cancellation.Token))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync(cancellation.Token);
                    if (DownloadLocation != null)
                    {
                        File.WriteAllBytes(store.FullPath(DownloadLocation.OriginalString), body);
                    }
                    BytesReceived = body.Length;
                    StatusCode = (long)response.StatusCode;
                    if (!response.IsSuccessStatusCode)
                    {
                        TransferError = new WebException("The server answered " + StatusCode + ".");
                    }
                }
            }
            catch (Exception e)
            {
                TransferError = e;
            }
            if (!cancellation.IsCancellationRequested)
            {
                Raise(TransferStatusChanged, TransferStatus.Completed);
            }
        }

        private void Raise(EventHandler<BackgroundTransferEventArgs> handler, TransferStatus status)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                TransferStatus = status;
                if (handler != null && !cancellation.IsCancellationRequested)
                {
                    handler(this, new BackgroundTransferEventArgs(this));
                }
            });
        }

        internal void ReportSent(long bytesSent)
        {
            BytesSent = bytesSent;
            Raise(TransferProgressChanged, TransferStatus.Transferring);
        }

        private class ProgressContent : HttpContent
        {
            private const int ChunkSize = 16384;
            private readonly byte[] data;
            private readonly BackgroundTransferRequest request;

            public ProgressContent(byte[] data, BackgroundTransferRequest request)
            {
                this.data = data;
                this.request = request;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                for (int offset = 0; offset < data.Length; offset += ChunkSize)
                {
                    int count = Math.Min(ChunkSize, data.Length - offset);
                    await stream.WriteAsync(data, offset, count);
                    request.ReportSent(offset + count);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = data.Length;
                return true;
            }
        }
    }
}
