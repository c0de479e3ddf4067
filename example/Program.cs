using System;
using System.Collections.Specialized;
using System.IO;
using System.Web.Services.Protocols;
using Ixdalia.Web.Configuration;
using Xheo.Licensing.ExternalActivationServer;

/// <summary>
/// Does the host's part for each public surface of the library: a compressed fetch, an activation,
/// and a configuration section read through the handler.
/// </summary>
static class Program
{
	static int Main(string[] args)
	{
		if (args.Length != 1)
		{
			Console.Error.WriteLine("usage: mono Example.exe <url>");
			return 2;
		}

		Ixdalia.Web.Performance.WebRequest request = new Ixdalia.Web.Performance.WebRequest(System.Net.WebRequest.Create(args[0]));
		using (System.Net.WebResponse response = request.GetResponse())
		using (StreamReader body = new StreamReader(response.GetResponseStream()))
			Console.WriteLine(body.ReadToEnd());

		try
		{
			Console.WriteLine("Activation: " + new XheoLicensingActivationServer().Activate("<License/>", "", ""));
		}
		catch (SoapException e)
		{
			Console.WriteLine("Activation: " + e.Message);
		}

		try
		{
			NameValueCollection settings = ConfigurationSectionHandler.GetSettings("ixdalia");
			foreach (string key in settings)
				Console.WriteLine("Setting: " + key + " = " + settings[key]);
		}
		catch (Exception e)
		{
			while (e.InnerException != null && !(e is System.Configuration.ConfigurationException))
				e = e.InnerException;
			Console.WriteLine("Settings: " + e.Message);
		}
		return 0;
	}
}
