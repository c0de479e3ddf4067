/*
 * Runs small ixdalia rule documents through Rules.Run and checks the resulting settings. The tests
 * cover how set, add, unset and use change stored values, how text, CDATA and text children are
 * combined, and how encoding attributes transform a value.
 */
using Xunit;

public class SettingTests
{
	[Fact]
	public void SetUseAddAndUnset()
	{
		var settings = Rules.Run(@"<ixdalia>
			<set key='a' value='1'/>
			<add key='a' value='2'/>
			<set name='b' value='x'/>
			<unset key='b'/>
			<use value='u'/>
		</ixdalia>");
		// The test expects add to keep the earlier value, so key a ends up holding two values.
		Assert.Equal(new[] { "1", "2" }, settings.GetValues("a"));
		Assert.Null(settings["b"]);
		// A use element with no key is expected to store its value under the empty key.
		Assert.Equal("u", settings[""]);
	}

	[Fact]
	public void TextLinesAreTrimmedAndJoinedWhileCdataAndTextKeepTheirSpaces()
	{
		var settings = Rules.Run("<ixdalia>"
			+ "<set key='lines'>  a\n\t b  <![CDATA[ c ]]></set>"
			+ "<set key='text'><text>  x\n y</text></set>"
			+ "</ixdalia>");
		// The text lines become a and b once their surrounding whitespace is dropped, and the
		// CDATA " c " is appended unchanged, giving "ab c ".
		Assert.Equal("ab c ", settings["lines"]);
		Assert.Equal("  x\n y", settings["text"]);
	}

	[Fact]
	public void EncodingAppliesToTheSettingAndToEachSource()
	{
		var settings = Rules.Run(@"<ixdalia>
			<set key='url' encoding='UrlEncode' value='a b&amp;c'/>
			<set key='html' encoding='htmlencode' value='&lt;b&gt;'/>
			<set key='decoded'><value-of name='url' encoding='UrlDecode'/></set>
			<set key='path' value='~/x'/>
		</ixdalia>");
		Assert.Equal("a+b%26c", settings["url"]);
		// The lowercase encoding name is expected to work as well; the XML text <b> comes back
		// escaped.
		Assert.Equal("&lt;b&gt;", settings["html"]);
		// Decoding the encoded url setting restores the original a b&c.
		Assert.Equal("a b&c", settings["decoded"]);
		// The test expects ~/ to expand to the /app application root.
		Assert.Equal("/app/x", settings["path"]);
	}
}
