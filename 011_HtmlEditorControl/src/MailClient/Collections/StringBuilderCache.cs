using System.Text;

namespace MailClient.Collections
{
	/// <summary>
	/// One string builder per thread, taken and given back to save allocations.
	/// </summary>
	public static class StringBuilderCache
	{
		[System.ThreadStatic]
		static StringBuilder cached;

		public static StringBuilder Acquire()
		{
			var sb = cached;
			if (sb == null)
				return new StringBuilder();
			cached = null;
			sb.Clear();
			return sb;
		}

		public static void Release(StringBuilder sb)
		{
			cached = sb;
		}

		public static string GetStringAndRelease(StringBuilder sb)
		{
			var result = sb.ToString();
			Release(sb);
			return result;
		}
	}
}
