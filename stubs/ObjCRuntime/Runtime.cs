// Stand-in for Xamarin.Mac's ObjCRuntime (the Objective-C runtime of macOS, a host these machines lack).
// Objects are found by their handle, and a selector is sent to the member exported under its name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Foundation;

namespace ObjCRuntime
{
	public static class Runtime
	{
		static readonly Dictionary<IntPtr, WeakReference<NSObject>> objects = new Dictionary<IntPtr, WeakReference<NSObject>>();
		static readonly Dictionary<(IntPtr, string), Delegate> overrides = new Dictionary<(IntPtr, string), Delegate>();
		static long lastHandle = 0x7F0000000000;

		internal static IntPtr Register(NSObject obj, IntPtr handle = default)
		{
			lock (objects)
			{
				if (handle == IntPtr.Zero)
					handle = new IntPtr(++lastHandle);
				objects[handle] = new WeakReference<NSObject>(obj);
			}
			return handle;
		}

		public static NSObject GetNSObject(IntPtr handle)
		{
			lock (objects)
			{
				if (objects.TryGetValue(handle, out var reference) && reference.TryGetTarget(out var obj))
					return obj;
			}
			// A Windows Forms control's handle is its view.
			return System.Windows.Forms.Control.FromHandle(handle) != null ? new AppKit.NSView(handle) : null;
		}

		internal static void SetOverride(NSObject target, string selector, Delegate implementation)
		{
			lock (overrides)
			{
				if (implementation == null)
					overrides.Remove((target.Handle, selector));
				else
					overrides[(target.Handle, selector)] = implementation;
			}
		}

		internal static MethodBase FindExport(Type type, string selector, bool instance = true)
		{
			var flags = BindingFlags.Public | BindingFlags.NonPublic | (instance ? BindingFlags.Instance : BindingFlags.Static);
			for (; type != null; type = type.BaseType)
			{
				var members = type.GetMethods(flags | BindingFlags.DeclaredOnly).Cast<MemberInfo>()
					.Concat(type.GetProperties(flags | BindingFlags.DeclaredOnly));
				foreach (var member in members)
				{
					var export = member.GetCustomAttribute<ExportAttribute>();
					if (export?.Selector == selector)
						return member is PropertyInfo property ? property.GetMethod : (MethodBase)member;
				}
			}
			return null;
		}

		/// <summary>
		/// Sends the selector to the object: a replacement put there by Swizzle first, else the
		/// member exported under that name, searched from the object's class or, for a send to
		/// super, from its base class. Returns null when the object does not respond.
		/// </summary>
		internal static object Send(NSObject target, string selector, bool toSuper, params object[] args)
		{
			if (target == null)
				return null;
			Delegate replacement;
			lock (overrides)
				overrides.TryGetValue((target.Handle, selector), out replacement);
			if (replacement != null && !toSuper)
				return replacement.DynamicInvoke(new object[] { target.Handle, Selector.GetHandle(selector) }.Concat(args).ToArray());
			var method = FindExport(toSuper ? target.GetType().BaseType : target.GetType(), selector);
			if (method == null)
				return null;
			var parameters = method.GetParameters();
			var converted = parameters.Select((p, i) => Convert(i < args.Length ? args[i] : null, p.ParameterType)).ToArray();
			try
			{
				return method.Invoke(target, converted);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		internal static bool RespondsTo(NSObject target, string selector) => FindExport(target.GetType(), selector) != null;

		static object Convert(object value, Type type)
		{
			if (value is IntPtr pointer && type != typeof(IntPtr))
			{
				if (typeof(NSObject).IsAssignableFrom(type))
					return GetNSObject(pointer);
				if (type == typeof(Selector))
					return new Selector(Selector.NameOf(pointer));
				value = pointer.ToInt64();
			}
			if (value == null || type.IsInstanceOfType(value))
				return value;
			return type.IsEnum ? Enum.ToObject(type, value) : System.Convert.ChangeType(value, type);
		}

		internal static IntPtr ToPointer(object result)
		{
			switch (result)
			{
				case NSObject obj: return obj.Handle;
				case bool b: return new IntPtr(b ? 1 : 0);
				case IntPtr p: return p;
				case null: return IntPtr.Zero;
				default: return new IntPtr(System.Convert.ToInt64(result));
			}
		}
	}

	public class Selector
	{
		/// <summary>
		/// A selector handle here is the name's index in this list, not a pointer from the
		/// Objective-C runtime; slot 0 holds null, so no name gets handle zero.
		/// </summary>
		static readonly List<string> names = new List<string> { null };

		public Selector(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public IntPtr Handle => GetHandle(Name);

		public static IntPtr GetHandle(string name)
		{
			lock (names)
			{
				var index = names.IndexOf(name);
				if (index < 0)
				{
					names.Add(name);
					index = names.Count - 1;
				}
				return new IntPtr(index);
			}
		}

		internal static string NameOf(IntPtr handle)
		{
			lock (names)
				return names[handle.ToInt32()];
		}
	}

	public static class Messaging
	{
		/// <summary>
		/// A selector the receiver does not export gives IntPtr.Zero here, where the Objective-C
		/// runtime raises an unrecognized-selector exception; a null receiver gives zero in both.
		/// </summary>
		public static IntPtr IntPtr_objc_msgSend(IntPtr receiver, IntPtr selector) =>
			Runtime.ToPointer(Runtime.Send(Runtime.GetNSObject(receiver), Selector.NameOf(selector), false));

		public static IntPtr IntPtr_objc_msgSend_IntPtr_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) =>
			Runtime.ToPointer(Runtime.Send(Runtime.GetNSObject(receiver), Selector.NameOf(selector), false, arg1, arg2));

		public static IntPtr IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3) =>
			Runtime.ToPointer(Runtime.Send(Runtime.GetNSObject(receiver), Selector.NameOf(selector), false, arg1, arg2, arg3));

		public static IntPtr IntPtr_objc_msgSendSuper_IntPtr_IntPtr_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3) =>
			Runtime.ToPointer(Runtime.Send(Runtime.GetNSObject(receiver), Selector.NameOf(selector), true, arg1, arg2, arg3));
	}
}
