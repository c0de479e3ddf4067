using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace Ixdalia.Web.Performance
{
	/// <summary>
	/// Reads the data that the inner stream holds deflated, inflated.
	/// </summary>
	public sealed class DeflateDecodeStream : InflaterInputStream
	{
		public DeflateDecodeStream(Stream input, DeflateOptions options)
			: base(input, new Inflater(options.NoHeader))
		{
		}
	}
}
