// Stand-in for Xamarin.Mac's Foundation.NSObject and its attributes (macOS is a host these machines lack).
using System;
using ObjCRuntime;

namespace Foundation
{
	public enum NSObjectFlag { Empty }

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute(string selector)
		{
			Selector = selector;
		}

		public string Selector { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute()
		{
		}

		public RegisterAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		public bool IsWrapper { get; set; }
	}

	public class NSObject : IDisposable
	{
		IntPtr handle;

		public NSObject()
		{
			handle = Runtime.Register(this);
		}

		protected NSObject(NSObjectFlag flag) : this()
		{
		}

		internal NSObject(IntPtr handle)
		{
			this.handle = Runtime.Register(this, handle);
		}

		public IntPtr Handle
		{
			get { return handle; }
			protected set { handle = Runtime.Register(this, value); }
		}

		/// <summary>
		/// A send to super goes to the same object, starting at its base class.
		/// </summary>
		public IntPtr SuperHandle => handle;

		public bool IsDirectBinding => GetType().Assembly == typeof(NSObject).Assembly;

		public virtual bool RespondsToSelector(Selector sel) => Runtime.RespondsTo(this, sel.Name);

		public virtual NSObject MutableCopy()
		{
			var copy = (NSObject)MemberwiseClone();
			copy.handle = Runtime.Register(copy);
			return copy;
		}

		public void BeginInvokeOnMainThread(Action action) => AppKit.NSApplication.SharedApplication.BeginInvokeOnMainThread(action);

		/// <summary>
		/// Does nothing here; Xamarin.Mac releases the native object and zeroes Handle.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Observers are not notified here, unlike Foundation's key-value observing.
		/// </summary>
		public void WillChangeValue(string key)
		{
		}

		public void DidChangeValue(string key)
		{
		}
	}
}
