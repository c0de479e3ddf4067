using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace Ixdalia.Web.Performance
{
	/// <summary>
	/// Reads the data that the inner stream holds in gzip format, inflated.
	/// </summary>
	public sealed class GzipDecodeStream : GZipInputStream
	{
		public GzipDecodeStream(Stream input)
			: base(input)
		{
		}
	}
}
