using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace Ixdalia.Web.Performance
{
	/// <summary>
	/// Deflates what is written into output at the zlib level that the Level holds. Size counts the
	/// compressed bytes, and is final once the stream is closed.
	/// </summary>
	public sealed class CompressionMeterStream : DeflaterOutputStream, ICompressionMeter
	{
		public CompressionMeterStream(Stream output, Level level)
			: base(output, new Deflater((int)level))
		{
		}

		public long Size
		{
			get { return deflater_.TotalOut; }
		}
	}
}
