// Stand-ins for Xamarin.Mac's native-sized System.nint and System.nfloat (macOS is a host these machines lack).
namespace System
{
	public struct nint
	{
		readonly long value;

		nint(long value)
		{
			this.value = value;
		}

		public static implicit operator nint(long value) => new nint(value);

		public static implicit operator long(nint value) => value.value;

		public override string ToString() => value.ToString();
	}

	public struct nfloat
	{
		readonly double value;

		nfloat(double value)
		{
			this.value = value;
		}

		public static implicit operator nfloat(double value) => new nfloat(value);

		public static implicit operator double(nfloat value) => value.value;

		public override string ToString() => value.ToString();
	}
}
