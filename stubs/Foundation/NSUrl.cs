// Stand-ins for Xamarin.Mac's Foundation URL loading classes (macOS is a host these machines lack).
// The URL loading system serves a request from a registered NSUrlProtocol that can init with it, a file: URL
// from disk and about:blank as an empty page; nothing comes from the network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObjCRuntime;

namespace Foundation
{
	public class NSUrl : NSObject
	{
		public NSUrl(string url)
		{
			AbsoluteString = url;
		}

		public NSUrl(string path, bool isDir) : this(new Uri(Path.GetFullPath(path)).AbsoluteUri)
		{
		}

		public string AbsoluteString { get; }

		public string Scheme => AbsoluteString.Contains(":") ? AbsoluteString.Substring(0, AbsoluteString.IndexOf(':')) : null;

		public override string ToString() => AbsoluteString;

		public override bool Equals(object obj) => obj is NSUrl other && other.AbsoluteString == AbsoluteString;

		public override int GetHashCode() => AbsoluteString.GetHashCode();
	}

	public class NSUrlRequest : NSObject
	{
		public NSUrlRequest(NSUrl url)
		{
			Url = url;
		}

		public NSUrl Url { get; protected set; }

		public override NSObject MutableCopy() => new NSMutableUrlRequest(Url);
	}

	public class NSMutableUrlRequest : NSUrlRequest
	{
		public NSMutableUrlRequest(NSUrl url) : base(url)
		{
		}

		public new NSUrl Url
		{
			get { return base.Url; }
			set { base.Url = value; }
		}
	}

	public class NSUrlResponse : NSObject
	{
		public NSUrlResponse(NSUrl url, string mimeType, long expectedContentLength)
		{
			Url = url;
			MimeType = mimeType;
			ExpectedContentLength = expectedContentLength;
		}

		public NSUrl Url { get; }

		public string MimeType { get; }

		public long ExpectedContentLength { get; internal set; }
	}

	public class NSHttpUrlResponse : NSUrlResponse
	{
		/// <summary>
		/// ExpectedContentLength is -1 here whatever the Content-Length header says; Foundation
		/// takes it from that header.
		/// </summary>
		public NSHttpUrlResponse(NSUrl url, nint statusCode, string httpVersion, NSDictionary headerFields)
			: base(url, (headerFields["Content-Type"]?.ToString() ?? "text/html").Split(';')[0], -1)
		{
			StatusCode = statusCode;
			AllHeaderFields = headerFields;
		}

		public nint StatusCode { get; }

		public NSDictionary AllHeaderFields { get; }
	}

	public class NSCachedUrlResponse : NSObject
	{
	}

	public enum NSUrlCacheStoragePolicy { Allowed, AllowedInMemoryOnly, NotAllowed }

	/// <summary>
	/// What a protocol tells the URL loading system about the load it serves.
	/// </summary>
	public class NSUrlProtocolClient : NSObject
	{
		readonly Action<NSUrlResponse, byte[], NSError> done;
		NSUrlResponse response;
		readonly MemoryStream data = new MemoryStream();

		internal NSUrlProtocolClient(Action<NSUrlResponse, byte[], NSError> done)
		{
			this.done = done;
		}

		public void ReceivedResponse(NSUrlProtocol protocol, NSUrlResponse response, NSUrlCacheStoragePolicy policy) => this.response = response;

		/// <summary>
		/// Bytes are kept in memory and reach done in one piece at FinishedLoading, with
		/// ExpectedContentLength set to their count; Foundation passes data on as it arrives.
		/// </summary>
		public void DataLoaded(NSUrlProtocol protocol, NSData data) => this.data.Write(data.Bytes, 0, data.Bytes.Length);

		public void FinishedLoading(NSUrlProtocol protocol)
		{
			response.ExpectedContentLength = data.Length;
			done(response, data.ToArray(), null);
		}

		public void FailedWithError(NSUrlProtocol protocol, NSError error) => done(response, null, error);
	}

	public class NSUrlProtocol : NSObject
	{
		static readonly List<Type> classes = new List<Type>();

		protected NSUrlProtocol(NSObjectFlag flag) : base(flag)
		{
		}

		public NSUrlRequest Request { get; private set; }

		public NSUrlProtocolClient Client { get; private set; }

		[Export("initWithRequest:cachedResponse:client:")]
		NSObject Init(NSUrlRequest request, NSCachedUrlResponse cachedResponse, NSObject client)
		{
			Request = request;
			Client = (NSUrlProtocolClient)client;
			return this;
		}

		/// <summary>
		/// Accepts any type and returns true; Foundation refuses a class that does not derive from
		/// NSURLProtocol. As in Foundation, the class registered last is tried first.
		/// </summary>
		public static bool RegisterClass(Type protocolClass)
		{
			classes.Insert(0, protocolClass);
			return true;
		}

		public virtual void StartLoading()
		{
		}

		public virtual void StopLoading()
		{
		}

		/// <summary>
		/// Loads the request's content and calls done on the main thread with the response and
		/// the bytes, or with an error.
		/// </summary>
		internal static void Load(NSUrlRequest request, Action<NSUrlResponse, byte[], NSError> done)
		{
			var url = request.Url.AbsoluteString;
			var protocolClass = classes.FirstOrDefault(type => (bool)Runtime.FindExport(type, "canInitWithRequest:", false).Invoke(null, new object[] { request }));
			if (protocolClass != null)
			{
				var constructor = protocolClass.GetConstructors().First(c => c.GetCustomAttributes(typeof(ExportAttribute), false).Length > 0);
				var protocol = (NSUrlProtocol)constructor.Invoke(new object[] { request, null, new NSUrlProtocolClient(done) });
				protocol.StartLoading();
				return;
			}
			AppKit.NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
			{
				if (url == "about:blank")
					done(new NSUrlResponse(request.Url, "text/html", 0), new byte[0], null);
				else if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile && File.Exists(uri.LocalPath))
				{
					var bytes = File.ReadAllBytes(uri.LocalPath);
					var mimeType = Path.GetExtension(uri.LocalPath).StartsWith(".htm") ? "text/html" : "text/plain";
					done(new NSUrlResponse(request.Url, mimeType, bytes.Length), bytes, null);
				}
				else
					done(null, null, new NSError(new NSString("NSURLErrorDomain"), uri?.IsFile == true ? -1100 : -1009, new NSDictionary()));
			});
		}
	}
}
