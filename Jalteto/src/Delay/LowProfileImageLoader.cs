/*
 * Loads images for Image controls through the UriSource attached property. Setting the property
 * queues a PendingRequest and wakes one background thread, which the static constructor starts.
 * Under _syncBlock the thread moves the shared queues into local ones. It then serves absolute
 * URIs from a per-user isolated-storage cache or starts an HTTP request whose callback queues the
 * response, and it reads relative URIs from application resources. Finished streams go to the UI
 * dispatcher, which caches downloads, decodes them and sets Source only if the Image still wants
 * that URI. Application exit sets _exiting and pulses the thread so its loop ends.
 */
namespace Delay
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Net;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Resources;
    using CommonLibrary.DataEncryptCommon;
    using Utility.IsolatedHelper;
    using Jalteto;

    /// <summary>
    /// Provides the ability to load, cache (in isolated storage), and decode in a background thread
    /// images that Image controls need to download.
    /// </summary>
    public static class LowProfileImageLoader
    {
        /// <summary>
        /// Identifies the UriSource DependencyProperty.
        /// </summary>        
        public static readonly DependencyProperty UriSourceProperty =
            DependencyProperty.RegisterAttached(
                "UriSource",
                typeof(Uri),
                typeof(LowProfileImageLoader),
                new PropertyMetadata(OnUriSourceChanged));

        /// <summary>
        /// Number of work items to process in each quantum of thread execution.
        /// </summary>
        private const int WorkItemQuantum = 5;

        /// <summary>
        /// Thread that is the target of background image loading work.
        /// </summary>
        private static readonly Thread _thread = new Thread(WorkerThreadProc);

        /// <summary>
        /// Collection of pending image requests, i.e. input to the worker thread.
        /// </summary>
        private static readonly Queue<PendingRequest> _pendingRequests = new Queue<PendingRequest>();

        /// <summary>
        /// Collection of asynchronous results for pending responses to those asynchronous requests.
        /// </summary>
        private static readonly Queue<IAsyncResult> _pendingResponses = new Queue<IAsyncResult>();

        /// <summary>
        /// Synchronization token for background thread.
        /// </summary>
        private static readonly object _syncBlock = new object();

        /// <summary>
        /// True when the application is exiting.
        /// </summary>
        private static bool _exiting;        

        /// <summary>
        /// Gets the value of the LowProfileImageLoader.UriSource attached property for a specified Image.
        /// </summary>
        /// <param name="obj">The Image from which the property value is read</param>
        /// <returns>LowProfileImageLoader.UriSource property value for the Image</returns>
        public static Uri GetUriSource(Image obj)
        {
            // A null control throws ArgumentNullException, in both this getter and the setter
            // below.
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (Uri)obj.GetValue(LowProfileImageLoader.UriSourceProperty);
        }

        /// <summary>
        /// Sets the value of the LowProfileImageLoader.UriSource attached property for a specified Image.
        /// </summary>
        /// <param name="obj">The Image to which the attached property is written</param>
        /// <param name="value">The UriSource property value to set</param>
        public static void SetUriSource(Image obj, Uri value)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            obj.SetValue(LowProfileImageLoader.UriSourceProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether LowProfileImageLoader is enabled.
        /// </summary>
        public static bool IsEnabled { get; set; }

        /// <summary>
        /// Initializes the <see cref="LowProfileImageLoader" /> class.
        /// Static class constructor, hooks application Exit and begins background thread.
        /// </summary>
        static LowProfileImageLoader()
        {
            // Runs on the first use of the class. Because it reads Application.Current, the
            // application object must exist by then.
            _thread.Start();
            Application.Current.Exit += HandleApplicationExit;
            IsEnabled = true;
        }

        /// <summary>
        /// Handles application exit events, terminating any background processing.
        /// </summary>
        /// <param name="sender">Parameter not used</param>
        /// <param name="e">Parameter not used</param>
        private static void HandleApplicationExit(object sender, EventArgs e)
        {
            _exiting = true;
            // The 100 ms limit keeps exit from blocking while the worker holds the lock. If the
            // lock is not taken, there is no pulse, and the worker sees _exiting only when its
            // current pass ends.
            if (Monitor.TryEnter(_syncBlock, 100))
            {
                Monitor.Pulse(_syncBlock);
                Monitor.Exit(_syncBlock);
            }
        }

        /// <summary>
        /// Background worker thread.
        /// </summary>
        /// <param name="unused">Unused parameter</param>
        private static void WorkerThreadProc(object unused)
        {
            // Work is moved into these locals so the lock covers only the transfer, not the
            // storage and network calls.
            Queue<PendingRequest> localPendingRequests = new Queue<PendingRequest>();
            Queue<IAsyncResult> localPendingResponses = new Queue<IAsyncResult>();

            while (!_exiting)
            {
                lock (_syncBlock)
                {
                    // The thread waits only when all four queues are empty; work left in the local
                    // queues keeps the loop running.
                    if (_pendingRequests.Count == 0 && _pendingResponses.Count == 0 &&
                        localPendingRequests.Count == 0 && localPendingResponses.Count == 0)
                    {
                        Monitor.Wait(_syncBlock); // Wait until there's processing to do
                        // A wake-up may come from HandleApplicationExit rather than from new work,
                        // so the flag is checked before touching any queue.
                        if (_exiting)
                        {
                            break;
                        }
                    }

                    while (0 < _pendingRequests.Count)
                    {
                        localPendingRequests.Enqueue(_pendingRequests.Dequeue());
                    }

                    while (0 < _pendingResponses.Count)
                    {
                        localPendingResponses.Enqueue(_pendingResponses.Dequeue());
                    }
                }
                // A new queue is made on every pass because the dispatcher lambda captures it; a
                // shared one could change while the UI thread drains it.
                Queue<PendingCompletion> pendingCompletions = new Queue<PendingCompletion>();

                // The bound is checked against Count, which shrinks with each Dequeue. With 4
                // queued requests, i=0 sees 4 and i=1 sees 3, then i=2 sees 2 and stops, so 2
                // requests are handled and 2 stay queued.
                for (int i = 0; i < localPendingRequests.Count && i < WorkItemQuantum; ++i)
                {
                    PendingRequest request = localPendingRequests.Dequeue();
                    // A request with a null Uri is dropped without a completion, so the Image
                    // keeps its current Source.
                    if (null != request.Uri)
                    {
                        if (request.Uri.IsAbsoluteUri)
                        {
                            // On a cache hit the file stream goes straight to the completions. On
                            // a miss an HTTP request starts, and HandleGetResponseResult queues
                            // its result for a later pass.
                            if (IsImageCached(request.Uri))
                            {
                                Stream tmpStream = LoadCachedImage(request.Uri);
                                if (null != tmpStream)
                                {
                                    pendingCompletions.Enqueue(new PendingCompletion(request.Image, request.Uri, tmpStream));
                                }
                            }
                            else
                            {
                                HttpWebRequest getRequest = (HttpWebRequest)WebRequest.CreateHttp(request.Uri);
                                // Buffering the whole response makes its stream support Length and
                                // Seek, which CacheImage and the decode step rely on.
                                getRequest.AllowReadStreamBuffering = true;
                                getRequest.BeginGetResponse(new AsyncCallback(HandleGetResponseResult), new ResponseState(getRequest, request.Image, request.Uri));
                            }
                        }
                        else
                        {
                            // Relative URIs come from the application package. For example,
                            // "/Images/a.png" is looked up as "Images/a.png", and a missing
                            // resource produces no completion.
                            string traverseUri = request.Uri.OriginalString;

                            // Strip leading '/' because WPF shortcut URIs don't work when the application is in a folder (XAP-relative URIs were intended for this)
                            if (traverseUri.StartsWith("/", StringComparison.Ordinal))
                            {
                                traverseUri = traverseUri.TrimStart('/');
                            }

                            Uri workingUri = new Uri(traverseUri, UriKind.Relative);
                            StreamResourceInfo streamInfo = Application.GetResourceStream(workingUri);
                            if (null != streamInfo)
                            {
                                pendingCompletions.Enqueue(new PendingCompletion(request.Image, request.Uri, streamInfo.Stream));
                            }
                        }

                        Thread.Sleep(1); // Yield to other tasks
                    }
                }

                for (int i = 0; i < localPendingResponses.Count && i < WorkItemQuantum; ++i)
                {
                    // The request is taken from AsyncState so EndGetResponse is called on the same
                    // object that began the request.
                    IAsyncResult ar = localPendingResponses.Dequeue();
                    ResponseState state = (ResponseState)ar.AsyncState;

                    try
                    {
                        // A WebException such as a failed download produces no completion, and the
                        // Image is left unchanged.
                        WebResponse response = state.WebRequest.EndGetResponse(ar);
                        pendingCompletions.Enqueue(new PendingCompletion(state.Image, state.Uri, response.GetResponseStream()));
                    }
                    catch (WebException)
                    {
                    }

                    Thread.Sleep(1); // Yield to other tasks
                }

                if (0 < pendingCompletions.Count)
                {
                    // Image controls may only be touched on the UI thread, so caching, decoding
                    // and assignment all happen in this queued callback.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        while (0 < pendingCompletions.Count)
                        {
                            PendingCompletion completion = pendingCompletions.Dequeue();
                            // If the Image was given a different UriSource while the load was
                            // under way, this result is discarded; its stream is still disposed
                            // below.
                            if (GetUriSource(completion.Image) == completion.Uri)
                            {
                                try
                                {
                                    ImageSource workingImageSource;

                                        BitmapImage workingImage = new BitmapImage();
                                        completion.Stream.Seek(0, SeekOrigin.Begin);
                                        workingImage.SetSource(completion.Stream);
                                        workingImageSource = workingImage;

                                    completion.Image.Source = workingImageSource;

                                    // Any stream not yet cached is written here once it has
                                    // decoded, which includes streams read from resources under
                                    // relative URIs; data that fails to decode is not kept, so it
                                    // is fetched again next time. Decoding read the stream, so it
                                    // is rewound first.
                                    if (false == IsImageCached(completion.Uri))
                                    {
                                        completion.Stream.Seek(0, SeekOrigin.Begin);
                                        CacheImage(completion.Stream, completion.Uri);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // Runs whether the result was used or discarded, so every completion
                            // stream is closed exactly once here.
                            completion.Stream.Dispose();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Gets the file name in isolated storage that corresponds to the given uri.
        /// </summary>
        /// <param name="url">Uri for which to retrieve path</param>
        /// <returns>String path produced to identify image Uri</returns>
        private static string GetParsePath(string url)
        {
            // The cache check, the load and the write all pass u.ToString() through this method,
            // so they find the same file only if it returns the same name for the same string.
            string ParsePath = DataEncryptHelper.ExcuteByteMD5Encrypt(System.Text.Encoding.UTF8.GetBytes(url));
            return  ParsePath;
        }

        /// <summary>
        /// Determines whether an image for a given uri is in the cache.
        /// </summary>
        /// <param name="u">Uri for which to check</param>
        /// <returns>True if an image for that uri is in the cache</returns>
        private static bool IsImageCached(Uri u)
        {
            // ImageCacheDirectory reads the current login name on every call, so cache lookups
            // follow whichever user is signed in at that moment.
            string cachedPath = Path.Combine(ImageCacheDirectory(), GetParsePath(u.ToString()));

            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(cachedPath))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Attempts to open an image file in isolated storage for the given image Uri.
        /// </summary>
        /// <param name="u">Uri for image to load from isolated storage</param>
        /// <returns>If successful a stream opened for read against the cached image file, otherwise null</returns>
        private static Stream LoadCachedImage(Uri u)
        {           
            string cachedPath = Path.Combine(ImageCacheDirectory(), GetParsePath(u.ToString()));

            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(cachedPath))
                {
                    return null;
                }

                // The returned stream outlives the store's using block; the caller owns it and
                // disposes it after decoding.
                return store.OpenFile(cachedPath, FileMode.Open, FileAccess.Read);
            }
        }


        public static string ImageCacheDirectory()
        {
            string imageCacheDirectory = string.Format("\\{0}\\ImageCache\\", UserManager.CreateInstance().getLoginName());

            IsoFileHelper.DirectoryExists(imageCacheDirectory);

            return imageCacheDirectory;
        }

        /// <summary>
        /// Attempts to cache the image data in isolated storage for the given Uri.
        /// </summary>
        /// <param name="source">Stream of image data to cache</param>
        /// <param name="u">Uri for that image data</param>
        /// <returns>True if image was cached in isolated storage, otherwise false</returns>
        private static bool CacheImage(Stream source, Uri u)
        {
            string cachedPath = Path.Combine(ImageCacheDirectory(), GetParsePath(u.ToString()));

            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
              
                try
                {
                    using (var file = store.OpenFile(cachedPath, FileMode.Create, FileAccess.Write))
                    {
                        // The whole stream is copied through one buffer sized by Length. Any
                        // failure returns false, and the caller ignores that and decodes the image
                        // anyway.
                        byte[] buffer = new byte[source.Length];
                        source.Read(buffer, 0, (int)source.Length);
                        file.Write(buffer, 0, (int)source.Length);

                    }

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
             
            }
        }

        /// <summary>
        /// Callback invoked when the UriSource property of an Image changes.
        /// </summary>
        /// <param name="o">Image control with Uri changed</param>
        /// <param name="e">Event arguments holding the new Uri</param>
        private static void OnUriSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The cast means the attached property works only on Image controls. A null new value
            // is still queued, and the worker then drops it.
            Image image = (Image)o;
            Uri u = (Uri)e.NewValue;

            // Disabled loading or the designer sets Source directly on the UI thread, with no
            // cache and no background thread.
            if (false == IsEnabled || DesignerProperties.IsInDesignTool)
            {
                image.Source = new BitmapImage(u);
            }
            else
            {
                lock (_syncBlock)
                {
                    // Enqueue and Pulse happen under the same lock the worker waits on, so a
                    // request cannot be missed between its empty check and its Wait.
                    _pendingRequests.Enqueue(new PendingRequest(image, u));
                    Monitor.Pulse(_syncBlock);
                }
            }
        }

        /// <summary>
        /// Callback invoked on GetResponse completion.
        /// </summary>
        /// <param name="result">Asynchronous result of the get response operation</param>
        private static void HandleGetResponseResult(IAsyncResult result)
        {
            lock (_syncBlock)
            {
                // Runs on a network callback thread and only queues the result; EndGetResponse is
                // left to the worker.
                _pendingResponses.Enqueue(result);
                Monitor.Pulse(_syncBlock);
            }
        }

        /// <summary>
        /// Represents a pending request to load an image.
        /// </summary>
        private class PendingRequest
        {
            /// <summary>
            /// Initializes a new instance of the PendingRequest class.
            /// </summary>
            /// <param name="image">Image control requested</param>
            /// <param name="uri">Uri requested</param>
            public PendingRequest(Image image, Uri uri)
            {
                this.Image = image;
                this.Uri = uri;
            }

            /// <summary>
            /// Gets the Image control requested.
            /// </summary>
            public Image Image { get; private set; }

            /// <summary>
            /// Gets the Uri requested.
            /// </summary>
            public Uri Uri { get; private set; }
        }

        /// <summary>
        /// Represents a web response operation in progress.
        /// </summary>
        private class ResponseState
        {
            /// <summary>
            /// Initializes a new instance of the ResponseState class.
            /// </summary>
            /// <param name="webRequest">The request actually executing</param>
            /// <param name="image">Image control being loaded</param>
            /// <param name="uri">Uri being loaded</param>
            public ResponseState(WebRequest webRequest, Image image, Uri uri)
            {
                // The request is kept so the worker can finish it with EndGetResponse; Image and
                // Uri carry the target through to the completion.
                this.WebRequest = webRequest;
                this.Image = image;
                this.Uri = uri;
            }

            /// <summary>
            /// Gets the request actually executing.
            /// </summary>
            public WebRequest WebRequest { get; private set; }

            /// <summary>
            /// Gets the Image control being loaded.
            /// </summary>
            public Image Image { get; private set; }

            /// <summary>
            /// Gets the Uri being loaded.
            /// </summary>
            public Uri Uri { get; private set; }
        }

        /// <summary>
        /// Represents a pending image completion ready to start background decoding.
        /// </summary>
        private class PendingCompletion
        {
            /// <summary>
            /// Initializes a new instance of the PendingCompletion class.
            /// </summary>
            /// <param name="image">Image control to be updated</param>
            /// <param name="uri">Uri essentially used as a unique key for the desired image</param>
            /// <param name="stream">Stream of raw image data, presumed to be in PNG or JPEG format</param>
            public PendingCompletion(Image image, Uri uri, Stream stream)
            {
                this.Image = image;
                this.Uri = uri;
                this.Stream = stream;
            }

            /// <summary>
            /// Gets the Image control to be updated.
            /// </summary>
            public Image Image { get; private set; }

            /// <summary>
            /// Gets the Uri used as a unique key for queueing and checking consistency of image download and assignment.
            /// </summary>
            public Uri Uri { get; private set; }

            /// <summary>
            /// Gets the Stream containing image data.
            /// </summary>
            /// <remarks>
            /// This stream is disposed by the image data processing code.
            /// </remarks>
            public Stream Stream { get; private set; }
        }
    }
}
