using System;
using System.Net;
using System.IO;


namespace Ixdalia.Web.Performance
{
	/// <summary>
	/// Decorates another WebRequest: every member forwards to the wrapped request, and responses
	/// come back inside ResponseWrapper.
	/// </summary>
	public sealed class WebRequest : System.Net.WebRequest
	{
		const string deflate_gzip = "deflate, gzip";
		System.Net.WebRequest _;

		public WebRequest(System.Net.WebRequest next)
		{
			_ = next;
			// Set in the constructor so every request asks for compression, overwriting any
			// Accept-Encoding already on the wrapped request.
			_.Headers["Accept-Encoding"] = deflate_gzip;
		}
		#region Overriden methods of WebRequest class
		public override string Method 
		{
			get	{ return _.Method; }
			set	{ _.Method = value; }
		}
		public override Uri RequestUri 
		{
			get { return _.RequestUri; }
		}
		public override WebHeaderCollection Headers 
		{
			get { return _.Headers; }
		}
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
		public override ICredentials Credentials
		{
			get { return _.Credentials; }
			set { _.Credentials = value; }
		}
		public override bool PreAuthenticate
		{
			get { return _.PreAuthenticate; }
			set { _.PreAuthenticate = value; }
		}
		public override Stream GetRequestStream()
		{
			return _.GetRequestStream();
		}
		public override IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
		{
			return _.BeginGetRequestStream(callback, state);
		}
		public override Stream EndGetRequestStream(IAsyncResult asyncResult)
		{
			return _.EndGetRequestStream(asyncResult);
		}
		public override System.Net.WebResponse GetResponse()
		{
			// Wrapping here is what hands callers a ResponseWrapper instead of the raw server
			// response.
			return new ResponseWrapper(_.GetResponse());
		}
		public override IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
		{
			// Returns the inner async result unchanged; EndGetResponse adds the wrapper, so
			// callers must end through this class to get it.
			return _.BeginGetResponse(callback, state);
		}
		public override System.Net.WebResponse EndGetResponse(IAsyncResult asyncResult)
		{
			return new ResponseWrapper(_.EndGetResponse(asyncResult));
		}
		#endregion
	}
}
