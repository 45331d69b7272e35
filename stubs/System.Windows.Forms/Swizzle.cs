// Stand-in for two members that the maker's Windows Forms for macOS adds: Swizzle<T> (an exchange of an
// Objective-C method's implementation) and DateTimeUtility.
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Foundation;
using ObjCRuntime;

namespace System.Windows.Forms
{
	/// <summary>
	/// While it lives, the selector sent to the target runs the replacement.
	/// </summary>
	public class Swizzle<T> : IDisposable where T : class
	{
		readonly NSObject target;
		readonly string selector;
		readonly T replacement;

		public Swizzle(NSObject target, string selector, T replacement, bool alwaysInvokeOriginal)
		{
			this.target = target;
			this.selector = selector;
			this.replacement = replacement;
			ObjCRuntime.Runtime.SetOverride(target, selector, (Delegate)(object)replacement);
		}

		Swizzle(Swizzle<T> swizzle)
		{
			target = swizzle.target;
			selector = swizzle.selector;
			replacement = swizzle.replacement;
			ObjCRuntime.Runtime.SetOverride(target, selector, null);
			Delegate = Original();
		}

		/// <summary>
		/// The original implementation, with the replacement lifted until the result is disposed.
		/// </summary>
		public Swizzle<T> Restore() => new Swizzle<T>(this);

		public T Delegate { get; private set; }

		T Original()
		{
			var parameters = typeof(T).GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
			var args = Expression.NewArrayInit(typeof(object), parameters.Skip(2).Select(p => Expression.Convert(p, typeof(object))));
			var send = Expression.Call(typeof(ObjCRuntime.Runtime).GetMethod("Send", Reflection.BindingFlags.Static | Reflection.BindingFlags.NonPublic),
				Expression.Constant(target), Expression.Constant(selector), Expression.Constant(false), args);
			return Expression.Lambda<T>(send, parameters).Compile();
		}

		public void Dispose()
		{
			if (Delegate == null)
				ObjCRuntime.Runtime.SetOverride(target, selector, null);
			else
				ObjCRuntime.Runtime.SetOverride(target, selector, (Delegate)(object)replacement);
		}
	}

	public static class DateTimeUtility
	{
		public static string ToString(DateTime date, string format) => date.ToString(format, CultureInfo.CurrentCulture);
	}
}
