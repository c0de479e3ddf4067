using System;
using System.Data;
using System.IO;
using Ixdalia.Web.Configuration;
using Xunit;

public class LookupTests
{
	/// <summary>
	/// Assembly-qualified so that Type.GetType can load the provider; the same string serves as the
	/// sql element's type-string.
	/// </summary>
	const string Sqlite = "Mono.Data.Sqlite.SqliteConnection, Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756";

	/// <summary>
	/// xUnit creates a new instance for each test, so each test gets its own database file.
	/// </summary>
	readonly string connection = "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");

	void Execute(string sql, string key, string value)
	{
		// The provider is created by name, so no compile-time reference to it is needed.
		using (var conn = (IDbConnection)Activator.CreateInstance(Type.GetType(Sqlite, true)))
		{
			conn.ConnectionString = connection;
			conn.Open();
			using (var command = conn.CreateCommand())
			{
				command.CommandText = sql;
				foreach (var pair in new[] { new[] { "@k", key }, new[] { "@v", value } })
				{
					var parameter = command.CreateParameter();
					parameter.ParameterName = pair[0];
					parameter.Value = pair[1];
					command.Parameters.Add(parameter);
				}
				command.ExecuteNonQuery();
			}
		}
	}

	/// <summary>
	/// cache is extra attribute text for the sql element, or "" for none.
	/// </summary>
	string Query(string cache)
	{
		return "<ixdalia><set key='colour'>"
			+ "<sql type-string='" + Sqlite + "' connection-string='" + connection + "' query-string='SELECT v FROM t WHERE k = @k'" + cache + ">"
			+ "<param name='@k' dbType='String' header='X-Key'/>"
			+ "</sql></set></ixdalia>";
	}

	[Fact]
	public void SqlLooksUpAValueWithParametersAndCachesIt()
	{
		Execute("CREATE TABLE t (k TEXT, v TEXT)", null, null);
		Execute("INSERT INTO t VALUES (@k, @v)", "sky", "blue");
		Execute("INSERT INTO t VALUES (@k, @v)", "grass", "green");
		var context = Rules.NewContext(headers: new System.Collections.Generic.Dictionary<string, string> { { "X-Key", "sky" } });
		var cached = Rules.Parse(Query(" cacheTimeSpan='00:05:00'"), context);
		var live = Rules.Parse(Query(""), context);

		Assert.Equal("blue", Rules.Evaluate(live, context)["colour"]);
		Assert.Equal("blue", Rules.Evaluate(cached, context)["colour"]);
		var other = Rules.NewContext(headers: new System.Collections.Generic.Dictionary<string, string> { { "X-Key", "grass" } });
		// The uncached rule binds @k from each request's header.
		Assert.Equal("green", Rules.Evaluate(live, other)["colour"]);

		// After the update, the uncached rule sees "grey", while the cached one keeps "blue"
		// within its five minutes.
		Execute("UPDATE t SET v = @v WHERE k = @k", "sky", "grey");
		Assert.Equal("grey", Rules.Evaluate(live, context)["colour"]);
		Assert.Equal("blue", Rules.Evaluate(cached, context)["colour"]);
	}

	public class Functions
	{
		/// <summary>
		/// The constructor is private, yet Upper is an instance method and is still invoked, so the
		/// lookup creates the instance itself.
		/// </summary>
		Functions() { }

		public static string Join(string a, string b) { return a + "+" + b; }

		public string Upper(string a) { return a.ToUpperInvariant(); }

		public static string Answer() { return "42"; }
	}

	[Fact]
	public void FunctionIsInvokedByTypeAndNameWithItsParams()
	{
		var type = typeof(Functions).AssemblyQualifiedName;
		var settings = Rules.Run("<ixdalia>"
			+ "<set key='static'><function type='" + type + "' name='Join'><param value='a'/><param server='REMOTE_ADDR'/></function></set>"
			+ "<set key='instance'><function type='" + type + "' name='Upper'><param value='abc'/></function></set>"
			+ "<set key='none'><function type='" + type + "' name='Answer'/></set>"
			+ "</ixdalia>");
		// The test context gives REMOTE_ADDR as 127.0.0.1.
		Assert.Equal("a+127.0.0.1", settings["static"]);
		Assert.Equal("ABC", settings["instance"]);
		Assert.Equal("42", settings["none"]);
	}

	[Fact]
	public void FailedLookupsAreEmptyUnlessThrowErrorIsSet()
	{
		// {0} takes the throwError attribute or nothing.
		string function = "<function type='No.Such.Type, Nowhere' name='Missing'{0}><param value='a'/></function>";
		string sql = "<sql type-string='" + Sqlite + "' connection-string='" + connection + "' query-string='SELECT v FROM missing WHERE k = @k'{0}><param name='@k' value='a'/></sql>";
		Func<string, string, string> section = (body, flag) => "<ixdalia><set key='x'>" + string.Format(body, flag) + "</set></ixdalia>";

		// Without throwError, a missing type or table gives an empty string rather than an
		// exception.
		Assert.Equal("", Rules.Run(section(function, ""))["x"]);
		Assert.Equal("", Rules.Run(section(sql, ""))["x"]);
		Assert.Throws<FunctionLookupException>(() => Rules.Run(section(function, " throwError='true'")));
		Assert.Throws<DatabaseLookupException>(() => Rules.Run(section(sql, " throwError='true'")));
	}
}
