// Stand-ins for Xamarin.Mac's Foundation value classes (macOS is a host these machines lack).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Foundation
{
	public class NSString : NSObject
	{
		readonly string value;

		public NSString(string value)
		{
			this.value = value;
		}

		public static explicit operator NSString(string value) => value == null ? null : new NSString(value);

		public override string ToString() => value;

		public override bool Equals(object obj) => obj is NSString other && other.value == value;

		public override int GetHashCode() => value.GetHashCode();
	}

	public class NSNumber : NSObject
	{
		readonly object value;

		public NSNumber(long value)
		{
			this.value = value;
		}

		public NSNumber(double value)
		{
			this.value = value;
		}

		NSNumber(bool value)
		{
			this.value = value;
		}

		public static NSNumber FromBoolean(bool value) => new NSNumber(value);

		public bool IsBoolean => value is bool;

		public bool BoolValue => Convert.ToBoolean(value);

		public int Int32Value => Convert.ToInt32(value);

		public ulong UInt64Value => Convert.ToUInt64(value);

		public double DoubleValue => Convert.ToDouble(value);

		public override string ToString() => value is bool b ? (b ? "1" : "0") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);

		public override bool Equals(object obj) => obj is NSNumber other && other.value.Equals(value);

		public override int GetHashCode() => value.GetHashCode();
	}

	public class NSDictionary : NSObject
	{
		internal readonly Dictionary<NSObject, NSObject> items = new Dictionary<NSObject, NSObject>();

		public NSDictionary(params NSObject[] keysAndValues)
		{
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
				items[keysAndValues[i]] = keysAndValues[i + 1];
		}

		/// <summary>
		/// Its setter lets any NSDictionary change, where Foundation allows that only in
		/// NSMutableDictionary.
		/// </summary>
		public NSObject this[NSObject key]
		{
			get { return items.TryGetValue(key, out var value) ? value : null; }
			set { items[key] = value; }
		}

		public NSObject this[string key]
		{
			get { return this[(NSString)key]; }
			set { this[(NSString)key] = value; }
		}

		public bool TryGetValue(NSObject key, out NSObject value) => items.TryGetValue(key, out value);

		public bool ContainsKey(NSObject key) => items.ContainsKey(key);

		public void SetValueForKey(NSObject value, NSString key) => items[key] = value;
	}

	public class NSMutableDictionary : NSDictionary
	{
		public void Add(NSObject key, NSObject value) => items.Add(key, value);
	}

	public class NSSet : NSObject
	{
		/// <summary>
		/// The objects are dropped, so every set here is empty, unlike Foundation.
		/// </summary>
		public NSSet(params NSObject[] objects)
		{
		}
	}

	public class NSSet<T> : NSSet where T : NSObject
	{
		public NSSet(params T[] objects) : base(objects)
		{
		}
	}

	public class NSData : NSObject
	{
		internal byte[] Bytes { get; private set; }

		public static NSData FromStream(Stream stream)
		{
			var copy = new MemoryStream();
			stream.CopyTo(copy);
			return new NSData { Bytes = copy.ToArray() };
		}
	}

	public class NSError : NSObject
	{
		/// <summary>
		/// Only the code is kept; the domain and userInfo, which Foundation keeps, are dropped.
		/// </summary>
		public NSError(NSString domain, nint code, NSDictionary userInfo)
		{
			Code = code;
		}

		public nint Code { get; }
	}

	public class NSCoder : NSObject
	{
	}

	public class NSUserDefaults : NSObject
	{
		readonly Dictionary<string, bool> values = new Dictionary<string, bool>();

		public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults();

		public void SetBool(bool value, string key) => values[key] = value;

		/// <summary>
		/// Values live only in memory for this run; Synchronize writes nothing and reports success.
		/// </summary>
		public bool Synchronize() => true;
	}
}
