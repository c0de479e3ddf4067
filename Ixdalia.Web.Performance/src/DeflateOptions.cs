namespace Ixdalia.Web.Performance
{
	/// <summary>
	/// How deflate data is framed: true for raw deflate with no zlib header around it (as HTTP's
	/// "deflate" content coding is sent), false for data with one.
	/// </summary>
	public sealed class DeflateOptions
	{
		internal readonly bool NoHeader;

		public DeflateOptions(bool noHeader)
		{
			NoHeader = noHeader;
		}
	}
}
