using System.Text;

namespace Base.Serialization.Streams
{
	public static class Defaults
	{
		/// <summary>
		/// UTF-8 without a byte order mark.
		/// </summary>
		public static readonly Encoding EncodingUTF8 = new UTF8Encoding(false);
	}
}
