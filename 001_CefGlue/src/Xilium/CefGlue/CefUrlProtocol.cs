using System;
using System.IO;
using System.Threading;
using AppKit;
using Foundation;
using ObjCRuntime;
using WebKit;

namespace Xilium.CefGlue
{
    // Register provides the RegisterAttribute that is required for the class
    // The RegisterAttribute allows naming a class explicitly, which can be a 
    // behavior required when restoring into this class from native code.
    // The name does not have to match the c# name or namespace.
    [Register("CefUrlProtocol")]
    public class CefUrlProtocol : NSUrlProtocol
    {
        /// <summary>
        /// The native selector this constructor is exported under. It must match the selector used
        /// for initWithRequestSelectorHandle, because the system loader creates instances by
        /// sending this message.
        /// </summary>
        const string InitWithRequestSignature = "initWithRequest:cachedResponse:client:";
        const int BufferSize = 65536;
        const string HTTP_1_1 = "HTTP/1.1";
        const string ContentTypeHeader = "Content-Type";
        const string CacheControlHeader = "Cache-Control";
        const string NoCache = "no-cache";

        bool stopped;

        CefCallback readCallback;
        CefResourceHandler handler;
        CefResponse response;
        NSHttpUrlResponse resp;
        MemoryStream stream;
        ManualResetEvent dataReady = new ManualResetEvent(false);

        /// <summary>
        /// Looked up once and reused by the constructor to run the native initializer.
        /// </summary>
        static readonly IntPtr initWithRequestSelectorHandle = Selector.GetHandle("initWithRequest:cachedResponse:client:");

        /// <summary>
        /// The scheme is lowercased before the lookup, so keys in CefRuntime.factories must be
        /// lowercase to match. A request with no URL or no scheme returns false and is left to
        /// other protocols.
        /// </summary>
        [Export("canInitWithRequest:")]
        public new static bool canInitWithRequest(NSUrlRequest request)
        {
            string scheme = request.Url?.Scheme?.ToLowerInvariant();
            return (scheme != null && CefRuntime.factories.ContainsKey(scheme));
        }

        [Export("canonicalRequestForRequest:")]
        public new static NSUrlRequest GetCanonicalRequest(NSUrlRequest request)
        {
            // A request that is already mutable is returned as is. Any other request is replaced
            // by a mutable copy.
            return (request as NSMutableUrlRequest) ?? (NSUrlRequest)request.MutableCopy();
        }

        /// <summary>
        /// base(NSObjectFlag.Empty) skips the default init so that Handle comes from the native
        /// initializer below. A null cached response is passed as a nil pointer.
        /// </summary>
        [Export(InitWithRequestSignature)]
        public CefUrlProtocol(NSUrlRequest request, NSCachedUrlResponse cachedResponse, NSObject client)
            : base(NSObjectFlag.Empty)
        {
            if (IsDirectBinding)
                Handle = Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr(
                    Handle, initWithRequestSelectorHandle, request.Handle, cachedResponse != null ? cachedResponse.Handle : IntPtr.Zero, client.Handle);
            else
                Handle = Messaging.IntPtr_objc_msgSendSuper_IntPtr_IntPtr_IntPtr(
                    SuperHandle, initWithRequestSelectorHandle, request.Handle, cachedResponse != null ? cachedResponse.Handle : IntPtr.Zero, client.Handle);
        }

        public override void StartLoading()
        {
            CefUtility.WriteLine("CefUrlProtocol.StartLoading(" + Request.Url.AbsoluteString + ")");

            CefSchemeHandlerFactory factory;

            if (CefRuntime.factories.TryGetValue(Request.Url.Scheme.ToLowerInvariant(), out factory))
            {
                CefRequest request = CefRequest.FromNative(Request, null);
                handler = factory.create(null, null, Request.Url.Scheme, request);

                if (handler != null)
                {
                    CefCallback callback = new CefCallback(
                        new CefUrlProtocolCallback(
                            new Action(ProcessRequest_Continue),
                            new Action(ProcessRequest_Cancel)));

                    // A true result means the handler will later call Continue or Cancel on the
                    // callback, and the response is then sent from ProcessRequest_Continue.
                    if (handler.processRequest(request, callback))
                    {
                        return;
                    }
                }
            }

            // Reached when there is no factory or handler, or the handler declined the request.
            // The load finishes with an empty 204 response unless a response was already sent.
            BeginInvokeOnMainThread(() =>
            {
                if (response == null)
                {
                    using (NSHttpUrlResponse response = new NSHttpUrlResponse(Request.Url, 204, HTTP_1_1, new NSDictionary()))
                    {
                        Client.ReceivedResponse(this, response, NSUrlCacheStoragePolicy.NotAllowed);
                    }
                }
                Client.FinishedLoading(this);
            });
        }

        /// <summary>
        /// Runs only once, and never during a read. Setting dataReady wakes a ReadResponse that is
        /// waiting, so it sees stopped and exits.
        /// </summary>
        protected virtual void Stop()
        {
            lock (dataReady)
            {
                if (!stopped)
                {
                    stopped = true;
                    if (handler != null) handler.release();
                    dataReady.Set();
                }
            }
        }

        public override void StopLoading()
        {
            CefUtility.WriteLine("CefUrlProtocol.StopLoading(" + Request.Url.AbsoluteString + ")");
            Stop();
        }

        internal void ProcessRequest_Continue()
        {
            // Guards against a second Continue sending the response headers twice.
            if (response != null) return;

            response = CefResponse.Create();
            long response_length;
            string redirect_url;
            handler.getResponseHeaders(response, out response_length, out redirect_url);

            NSMutableDictionary headers = new NSMutableDictionary();
            if (response.MimeType != null) headers.Add((NSString)ContentTypeHeader, (NSString)response.MimeType);
            // Together with NotAllowed below, this keeps scheme content out of the URL cache.
            headers.Add((NSString)CacheControlHeader, (NSString)NoCache);

            resp = new NSHttpUrlResponse(Request.Url, (nint)response.Status, HTTP_1_1, headers);
            BeginInvokeOnMainThread(() => Client.ReceivedResponse(this, resp, NSUrlCacheStoragePolicy.NotAllowed));

            stream = new MemoryStream();
            readCallback = new CefCallback(
                new CefUrlProtocolCallback(
                    new Action(ReadResponse_Continue),
                    new Action(ReadResponse_Cancel)));

            // Reading runs on the thread pool because ReadResponse waits on dataReady.
            ThreadPool.QueueUserWorkItem(ReadResponse);
        }

        internal void ProcessRequest_Cancel()
        {
            handler.cancel();
            Stop();
            // The client is told, as on a stopped read, so the load ends.
            BeginInvokeOnMainThread(FailCancelled);
        }

        /// <summary>
        /// A cancelled or stopped load is reported to the client as an error.
        /// </summary>
        void FailCancelled()
        {
            Client.FailedWithError(this, new NSError(new NSString("Request cancelled by the user"), 0, new NSDictionary()));
        }

        internal void ReadResponse(object o)
        {
            int bytes_read = 0;
            bool read;
            // Reset before the read, so a Continue given during or after it is kept.
            dataReady.Reset();
            // Each pass asks for up to BufferSize bytes, which are appended to the shared stream.
            // A false result ends the load. Stop waits for the read, so the handler is not
            // released under it.
            lock (dataReady) read = !stopped && handler.readResponse(stream, BufferSize, out bytes_read, readCallback);
            if (read)
            {
                if (bytes_read > 0)
                {
                    // Steps back over the bytes just written so FromStream picks up only the new
                    // chunk. For example, at position 66536 after reading 1000 bytes, the stream
                    // seeks to 65536.
                    stream.Seek(-bytes_read, SeekOrigin.Current);
                    NSData data = NSData.FromStream(stream);
                    BeginInvokeOnMainThread(() => Client.DataLoaded(this, data));
                }

                // When the handler gave no bytes, waits on dataReady, which is set by
                // ReadResponse_Continue or by Stop.
                else dataReady.WaitOne();

                if (!stopped)
                {
                    // Each chunk is queued as a new work item instead of looping on this thread.
                    ThreadPool.QueueUserWorkItem(ReadResponse);
                    return;
                }
            }

            stream.Close();

            BeginInvokeOnMainThread(() =>
            {
                // A stopped load is reported as an error. Otherwise it finishes normally.
                if (stopped) FailCancelled();
                else Client.FinishedLoading(this);
            });
        }

        internal void ReadResponse_Continue()
        {
            dataReady.Set();
        }

        internal void ReadResponse_Cancel()
        {
            Stop();
        }

        internal void Cancel(CefRequest request, CefResourceHandler handler)
        {
            Stop();
        }
    }

    /// <summary>
    /// Adapts the callback's continue and cancel to plain actions. A null action is ignored.
    /// </summary>
    internal class CefUrlProtocolCallback : ICefCallback
    {
        Action continueDelegate;
        Action cancelDelegate;

        public CefUrlProtocolCallback(Action continueDelegate, Action cancelDelegate)
        {
            this.continueDelegate = continueDelegate;
            this.cancelDelegate = cancelDelegate;
        }

        public void Continue()
        {
            if (continueDelegate != null) continueDelegate();
        }

        public void Cancel()
        {
            if (cancelDelegate != null) cancelDelegate();
        }
    }
}
