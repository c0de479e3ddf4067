using System.Collections.Generic;
using Xunit;

public class ConditionTests
{
	static Dictionary<string, string> Agent(string agent)
	{
		return new Dictionary<string, string> { { "User-Agent", agent } };
	}

	/// <summary>
	/// Group names are written with &amp;lt; and &amp;gt; inside the attribute. The matching
	/// ignores case, yet a capture keeps the header's text "Firefox".
	/// </summary>
	const string Browser = @"<ixdalia>
		<if header='User-Agent' match='(?&lt;browser&gt;firefox)/(?&lt;version&gt;\d+)'>
			<set key='browser' capture='browser'/>
			<if compare='10' capture='version'><set key='ten' value='yes'/></if>
		</if>
	</ixdalia>";

	[Fact]
	public void MatchCapturesAndCompareGateTheirBodies()
	{
		var evaluator = Rules.Parse(Browser);

		var firefox = Rules.Evaluate(evaluator, Rules.NewContext(headers: Agent("Mozilla/5.0 Firefox/10")));
		Assert.Equal("Firefox", firefox["browser"]);
		Assert.Equal("yes", firefox["ten"]);

		// Version 9 fails compare='10', so only the inner set is skipped.
		var older = Rules.Evaluate(evaluator, Rules.NewContext(headers: Agent("Mozilla/5.0 Firefox/9")));
		Assert.Equal("Firefox", older["browser"]);
		Assert.Null(older["ten"]);

		// When the header doesn't match, the whole body is skipped and nothing is set.
		Assert.Empty(Rules.Evaluate(evaluator, Rules.NewContext(headers: Agent("Opera/7.11"))));
	}

	/// <summary>
	/// compare needs the exact value, while match is a regex search, so "bee" passes '^b'.
	/// </summary>
	const string Choice = @"<ixdalia>
		<choose>
			<when header='X-Mode' compare='a'><set key='branch' value='a'/></when>
			<when header='X-Mode' match='^b'><set key='branch' value='b'/></when>
			<otherwise><set key='branch' value='other'/></otherwise>
		</choose>
		<set key='after' value='1'/>
	</ixdalia>";

	[Theory]
	[InlineData("a", "a")]
	[InlineData("bee", "b")]
	[InlineData("c", "other")]
	public void ChooseTakesTheFirstPassingWhenElseOtherwise(string mode, string branch)
	{
		var evaluator = Rules.Parse(Choice);
		var settings = Rules.Evaluate(evaluator, Rules.NewContext(headers: new Dictionary<string, string> { { "X-Mode", mode } }));
		// Exactly one value shows that only one branch ran.
		Assert.Equal(new[] { branch }, settings.GetValues("branch"));
		// Evaluation goes on after the choose.
		Assert.Equal("1", settings["after"]);
	}

	[Fact]
	public void StaticConditionsAndValuesAreDecidedWhileParsing()
	{
		// Static parts use this parse-time context, not the context of each evaluation.
		var parsing = Rules.NewContext(headers: new Dictionary<string, string> { { "X-Mode", "parse" } });
		var evaluator = Rules.Parse(@"<ixdalia>
			<if static='true' value='a' compare='b'><never-parsed/></if>
			<if static='true' header='X-Mode' match='(?&lt;m&gt;p\w+)'><set key='captured' capture='m'/></if>
			<set key='frozen' static='true'><value-of header='X-Mode'/></set>
			<set key='live'><value-of header='X-Mode'/></set>
			<if header='X-Mode' compare='parse'><set key='taken' value='yes'/></if>
			<if header='X-Mode' match='^r'><set key='untaken' value='yes'/></if>
			<set key='seen' static='true'><value-of name='taken'/>,<value-of name='untaken'/></set>
		</ixdalia>", parsing);

		var settings = Rules.Evaluate(evaluator, Rules.NewContext(headers: new Dictionary<string, string> { { "X-Mode", "request" } }));
		// The capture and frozen value keep "parse" even though the request sends "request".
		Assert.Equal("parse", settings["captured"]);
		Assert.Equal("parse", settings["frozen"]);
		Assert.Equal("request", settings["live"]);
		Assert.Equal("yes,", settings["seen"]);
	}
}
