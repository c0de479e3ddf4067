using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Xml;
using Ixdalia.Web.Configuration;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Parses a section the way the configuration system hands it to the handler, behind the licence
/// check (on a handler made without its constructor), and evaluates it for a request.
/// </summary>
static class Rules
{
	public sealed class Request : SimpleWorkerRequest
	{
		readonly Dictionary<string, string> headers;

		public Request(string query, Dictionary<string, string> headers)
			: base("page.aspx", query, new StringWriter())
		{
			this.headers = headers ?? new Dictionary<string, string>();
		}

		public override string GetKnownRequestHeader(int index)
		{
			string value;
			headers.TryGetValue(GetKnownRequestHeaderName(index), out value);
			return value;
		}

		public override string[][] GetUnknownRequestHeaders()
		{
			var list = new List<string[]>();
			foreach (var pair in headers)
				if (GetKnownRequestHeaderIndex(pair.Key) < 0)
					list.Add(new[] { pair.Key, pair.Value });
			return list.ToArray();
		}
	}

	static Rules()
	{
		// What the ASP.NET host records about the application, so System.Web's configuration
		// system finds web.config (appSettings) beside the test assembly.
		AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory + "/");
		AppDomain.CurrentDomain.SetData(".appVPath", "/app");
		AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
	}

	public static HttpContext NewContext(string query = "", Dictionary<string, string> headers = null)
	{
		return new HttpContext(new Request(query, headers));
	}

	public static object Parse(string section, HttpContext context = null)
	{
		HttpContext.Current = context ?? NewContext();
		var document = new XmlDocument();
		document.LoadXml(section);
		var handler = (IConfigurationSectionHandler)FormatterServices.GetUninitializedObject(typeof(ConfigurationSectionHandler));
		var configurationContext = (HttpConfigurationContext)Activator.CreateInstance(typeof(HttpConfigurationContext),
			BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { "/app/page.aspx" }, null);
		return handler.Create(null, configurationContext, document.DocumentElement);
	}

	public static NameValueCollection Evaluate(object evaluator, HttpContext context = null)
	{
		var settings = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
		try
		{
			return (NameValueCollection)evaluator.GetType().GetMethod("Evaluate")
				.Invoke(evaluator, new object[] { context ?? NewContext(), settings });
		}
		catch (TargetInvocationException e)
		{
			throw e.InnerException;
		}
	}

	public static NameValueCollection Run(string section, HttpContext context = null)
	{
		context = context ?? NewContext();
		return Evaluate(Parse(section, context), context);
	}
}
