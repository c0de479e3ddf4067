/*
 * Wraps another System.Net.WebRequest and forwards every overridden property and request-stream
 * call to it. The constructor forces the Accept-Encoding header to "deflate, gzip". Synchronous
 * responses, and responses from EndGetResponse, come back inside a ResponseWrapper.
 * BeginGetResponse passes through unchanged, so asynchronous callers must finish with this class's
 * EndGetResponse to receive the wrapped response.
 */
using System;
using System.Net;
using System.IO;


namespace Ixdalia.Web.Performance
{
	public sealed class WebRequest : System.Net.WebRequest
	{
		const string deflate_gzip = "deflate, gzip";
		System.Net.WebRequest wrapped;

		public WebRequest(System.Net.WebRequest next)
		{
			wrapped = next;
			// The indexer replaces any Accept-Encoding value already present. Headers returns this
			// same collection, so a caller who sets the header afterwards overwrites it.
			wrapped.Headers["Accept-Encoding"] = deflate_gzip;
		}
		#region Overriden methods of WebRequest class
		public override string Method 
		{
			get	{ return wrapped.Method; }
			set	{ wrapped.Method = value; }
		}
		public override Uri RequestUri 
		{
			get { return wrapped.RequestUri; }
		}
		public override WebHeaderCollection Headers 
		{
			get { return wrapped.Headers; }
		}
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
		public override ICredentials Credentials
		{
			get { return wrapped.Credentials; }
			set { wrapped.Credentials = value; }
		}
		public override bool PreAuthenticate
		{
			get { return wrapped.PreAuthenticate; }
			set { wrapped.PreAuthenticate = value; }
		}
		public override Stream GetRequestStream()
		{
			return wrapped.GetRequestStream();
		}
		public override IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
		{
			return wrapped.BeginGetRequestStream(callback, state);
		}
		public override Stream EndGetRequestStream(IAsyncResult asyncResult)
		{
			return wrapped.EndGetRequestStream(asyncResult);
		}
		public override System.Net.WebResponse GetResponse()
		{
			return new ResponseWrapper(wrapped.GetResponse());
		}
		public override IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
		{
			// The callback gets the inner request's async result, and the response is wrapped only
			// in EndGetResponse.
			return wrapped.BeginGetResponse(callback, state);
		}
		public override System.Net.WebResponse EndGetResponse(IAsyncResult asyncResult)
		{
			return new ResponseWrapper(wrapped.EndGetResponse(asyncResult));
		}
		#endregion
	}
}
