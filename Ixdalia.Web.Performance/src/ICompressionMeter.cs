namespace Ixdalia.Web.Performance
{
	/// <summary>
	/// Measures how large the data written so far is once compressed.
	/// </summary>
	public interface ICompressionMeter
	{
		long Size { get; }
	}
}
