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
		System.Net.WebResponse wrapped;

		public ResponseWrapper(System.Net.WebResponse next)
		{
			wrapped = next;
		}
		#region Overriden methods of WebResponse class
		public override long ContentLength
		{
			get { return wrapped.ContentLength; }
			set { wrapped.ContentLength = value; }
		}
		public override string ContentType
		{
			get { return wrapped.ContentType; }
			set { wrapped.ContentType = value; }
		}
		public override Uri ResponseUri
		{
			get { return wrapped.ResponseUri; }
		}
		public override WebHeaderCollection Headers
		{
			get { return wrapped.Headers; }
		}
		public override void Close()
		{
			wrapped.Close();
		}
		public override Stream GetResponseStream()
		{
			// HTTP's "deflate" is read as raw deflate data, as the analyzer does.
			switch ((wrapped.Headers["Content-Encoding"] + "").ToLowerInvariant())
			{
				case "gzip":
					return new GzipDecodeStream(wrapped.GetResponseStream());
				case "deflate":
					return new DeflateDecodeStream(wrapped.GetResponseStream(), new DeflateOptions(true));
				default:
					return wrapped.GetResponseStream();
			}
		}
		#endregion
	}
}
