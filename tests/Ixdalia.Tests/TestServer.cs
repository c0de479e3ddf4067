/*
 * Serves each request on a background thread until the listener stops. For each request it records
 * the headers and chooses gzip, deflate or no compression from the URL path. It builds the whole
 * body in memory, then sends it with a matching Content-Encoding header and an exact length. Tests
 * read LastHeaders after a request and dispose the server to end the loop.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// An HTTP server on 127.0.0.1 for the tests. The path names the body's coding (/gzip, /deflate,
/// anything else plain), and the last request's headers are kept.
/// </summary>
sealed class TestServer : IDisposable
{
	public const string Body = "<html><body>Hello, compressed world. Hello, compressed world. Hello, compressed world.</body></html>";

	readonly HttpListener listener = new HttpListener();
	public readonly string Url;
	public WebHeaderCollection LastHeaders;

	public TestServer()
	{
		// Binding to port 0 lets the operating system pick a free port. The probe is stopped right
		// away so HttpListener can take that port.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		listener.Prefixes.Add(Url);
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			// GetContext blocks until a request arrives. It throws once Dispose closes the
			// listener, and that ends the thread.
			try { context = listener.GetContext(); }
			catch (Exception) { return; }
			// This is overwritten on each request, so only the latest headers remain.
			LastHeaders = (WebHeaderCollection)context.Request.Headers;
			string coding = context.Request.Url.AbsolutePath.Trim('/');
			var plain = Encoding.UTF8.GetBytes(Body);
			var body = new MemoryStream();
			// Passing true as the leaveOpen argument keeps body usable after the encoder is
			// disposed.
			Stream encoder = coding == "gzip" ? (Stream)new GZipStream(body, CompressionMode.Compress, true)
				: coding == "deflate" ? new DeflateStream(body, CompressionMode.Compress, true) : null;
			if (encoder == null)
				body.Write(plain, 0, plain.Length);
			else
			{
				// Disposing the encoder flushes the last compressed block into body. Reading
				// body.Length before that would give a short count.
				using (encoder)
					encoder.Write(plain, 0, plain.Length);
				context.Response.AddHeader("Content-Encoding", coding);
			}
			context.Response.ContentType = "text/html";
			// The length is taken from the finished buffer, so it matches the encoded bytes rather
			// than the plain text.
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body.ToArray(), 0, (int)body.Length);
			context.Response.Close();
		}
	}

	public void Dispose()
	{
		// Closing the listener makes the pending GetContext throw, so Serve returns.
		listener.Close();
	}
}
