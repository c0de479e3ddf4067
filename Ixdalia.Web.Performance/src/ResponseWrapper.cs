using System;
using System.Net;
using System.IO;


namespace Ixdalia.Web.Performance
{
	/// <summary>
	/// Decorates the server's response: every member forwards to the wrapped response, and the
	/// body comes back decoded by its Content-Encoding.
	/// </summary>
	public sealed class ResponseWrapper : System.Net.WebResponse
	{
		System.Net.WebResponse _;

		public ResponseWrapper(System.Net.WebResponse next)
		{
			_ = next;
		}
		#region Overriden methods of WebResponse class
		public override long ContentLength
		{
			get { return _.ContentLength; }
			set { _.ContentLength = value; }
		}
		public override string ContentType
		{
			get { return _.ContentType; }
			set { _.ContentType = value; }
		}
		public override Uri ResponseUri
		{
			get { return _.ResponseUri; }
		}
		public override WebHeaderCollection Headers
		{
			get { return _.Headers; }
		}
		public override void Close()
		{
			_.Close();
		}
		public override Stream GetResponseStream()
		{
			// HTTP's "deflate" is read as raw deflate data, as the analyzer does.
			switch ((_.Headers["Content-Encoding"] + "").ToLowerInvariant())
			{
				case "gzip":
					return new GzipDecodeStream(_.GetResponseStream());
				case "deflate":
					return new DeflateDecodeStream(_.GetResponseStream(), new DeflateOptions(true));
				default:
					return _.GetResponseStream();
			}
		}
		#endregion
	}
}
