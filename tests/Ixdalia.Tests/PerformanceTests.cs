using System;
using System.IO;
using System.Linq;
using System.Text;
using Ixdalia.Web.Performance;
using Xunit;

public class PerformanceTests
{
	static string ReadAll(Stream stream)
	{
		using (var reader = new StreamReader(stream))
			return reader.ReadToEnd();
	}

	[Fact]
	public void WrappedRequestAsksForCompressionAndReadsThePlainBody()
	{
		using (var server = new TestServer())
		{
			var gzip = new Ixdalia.Web.Performance.WebRequest(System.Net.WebRequest.Create(server.Url + "gzip"));
			using (var response = gzip.GetResponse())
				Assert.Equal(TestServer.Body, ReadAll(response.GetResponseStream()));
			Assert.Equal("deflate, gzip", server.LastHeaders["Accept-Encoding"]);

			var deflate = new Ixdalia.Web.Performance.WebRequest(System.Net.WebRequest.Create(server.Url + "deflate"));
			using (var response = deflate.EndGetResponse(deflate.BeginGetResponse(null, null)))
			{
				Assert.Equal("deflate", response.Headers["Content-Encoding"]);
				Assert.Equal(TestServer.Body, ReadAll(response.GetResponseStream()));
			}
		}
	}

	[Fact]
	public void MetersCompressBelowTheInputAndHighIsNoLargerThanLow()
	{
		var input = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 2000).Select(i => "line " + (i % 97) + " of a page\n")));
		var sizes = new[] { Level.low, Level.normal, Level.high }.Select(level =>
		{
			var meter = new CompressionMeterStream(new NullStream(), level);
			meter.Write(input, 0, input.Length);
			meter.Close();
			return meter.Size;
		}).ToArray();

		Assert.All(sizes, size => Assert.InRange(size, 1, input.Length - 1));
		Assert.True(sizes[2] <= sizes[0], string.Join(", ", sizes));
	}

	[Theory]
	[InlineData("gzip")]
	[InlineData("deflate")]
	public void CorruptDataRaisesAnError(string coding)
	{
		var corrupt = new MemoryStream(Encoding.ASCII.GetBytes("this was never compressed by anyone at all"));
		Stream decoder = coding == "gzip" ? (Stream)new GzipDecodeStream(corrupt) : new DeflateDecodeStream(corrupt, new DeflateOptions(true));
		Assert.ThrowsAny<Exception>(() => ReadAll(decoder));
	}
}
