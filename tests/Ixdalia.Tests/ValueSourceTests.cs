/*
 * Checks each value source attribute of a set element against a request context. That context is
 * built by Rules.NewContext with a query string and one header. The tests also check that sources
 * pointing at absent data yield an empty string rather than null.
 */
using System.Collections.Generic;
using Xunit;

public class ValueSourceTests
{
	[Fact]
	public void EachSourceReadsItsPartOfTheRequest()
	{
		// The query q=query and the X-Test header feed the header, context and length settings
		// below.
		var context = Rules.NewContext("q=query", new Dictionary<string, string> { { "X-Test", "header" } });
		var settings = Rules.Run(@"<ixdalia>
			<set key='first' value='literal'/>
			<set key='variable' name='first'/>
			<set key='with' with='first'/>
			<set key='header' header='X-Test'/>
			<set key='server' server='REMOTE_ADDR'/>
			<set key='context' context=""Request.QueryString['q']""/>
			<set key='length' context=""Request.QueryString['q'].Length""/>
			<set key='setting' setting='greeting'/>
			<set key='joined' value='a'><value-of name='first'/>b</set>
		</ixdalia>", context);
		Assert.Equal("literal", settings["variable"]);
		Assert.Equal("literal", settings["with"]);
		Assert.Equal("header", settings["header"]);
		// The test expects REMOTE_ADDR to be the loopback address.
		Assert.Equal("127.0.0.1", settings["server"]);
		Assert.Equal("query", settings["context"]);
		// The context expression can reach a member of the value: "query".Length is 5, returned as
		// the string "5".
		Assert.Equal("5", settings["length"]);
		// The test expects setting='greeting' to yield hello, a value these rules never set.
		Assert.Equal("hello", settings["setting"]);
		// The value attribute, the value-of child and the text b are joined in order: a + literal
		// + b.
		Assert.Equal("aliteralb", settings["joined"]);
	}

	[Fact]
	public void MissingValuesAreEmpty()
	{
		var settings = Rules.Run(@"<ixdalia>
			<set key='header' header='X-Missing'/>
			<set key='variable' variable='missing'/>
			<set key='context' context='Request.Files[0]'/>
			<set key='capture' capture='nothing'/>
		</ixdalia>");
		Assert.Equal("", settings["header"]);
		Assert.Equal("", settings["variable"]);
		// An index into Request.Files that finds no file is expected to give an empty string, not
		// an error.
		Assert.Equal("", settings["context"]);
		Assert.Equal("", settings["capture"]);
	}
}
