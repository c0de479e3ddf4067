using System.Configuration;
using System.Resources;
using Xunit;

public class ErrorTests
{
	[Theory]
	[InlineData("<set key='a' colour='red'/>")]
	[InlineData("<set value='1'/>")]
	[InlineData("<set key='a' encoding='Rot13'/>")]
	[InlineData("<set key='a' static='maybe'/>")]
	[InlineData("<sql/>")]
	[InlineData("<set key='a'><bogus/></set>")]
	[InlineData("<set key='a'><sql type-string='x' connection-string='y' query-string='z' cacheTimeSpan='soon'/></set>")]
	public void InvalidSectionsAreRefused(string rule)
	{
		var e = Record.Exception(() => Rules.Parse("<ixdalia>" + rule + "</ixdalia>"));
		// Mono's System.Web holds none of the messages that ResourceStrings loads, so there the
		// refusal surfaces while its message is being looked up.
		Assert.True(e is ConfigurationException || e is MissingManifestResourceException, e == null ? "accepted" : e.ToString());
	}
}
