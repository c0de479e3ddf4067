using System;
using System.Web;
using System.Web.Services.Protocols;
using Xheo.Licensing.ExternalActivationServer;
using Xunit;

public class ActivationTests
{
	[Fact]
	public void ActivateReachesTheStandInAndIsRefused()
	{
		// Inside the web application, the client finds the stand-in through web.config.
		HttpContext.Current = Rules.NewContext();
		var client = new XheoLicensingActivationServer();
		Assert.StartsWith("http://127.0.0.1:", client.Url);
		var server = ActivationServer.Start(new Uri(client.Url).GetLeftPart(UriPartial.Authority) + "/");
		try
		{
			client.LicenseCultureSoapHeaderValue = new LicenseCultureSoapHeader { CultureName = "fr-FR" };
			var refused = Assert.Throws<SoapException>(() => client.Activate("<License id='1'/>", "KEY-1", "hash-1"));
			// 17 is the length of "<License id='1'/>".
			Assert.Equal("Activation refused for profile 'hash-1' with keys 'KEY-1' and a licence of 17 characters (culture 'fr-FR'): this stand-in activation server grants no licences.", refused.Message);

			refused = Assert.Throws<SoapException>(() => client.EndActivate(client.BeginActivate("<License/>", "KEY-2", "hash-2", null, null)));
			Assert.StartsWith("Activation refused for profile 'hash-2' with keys 'KEY-2'", refused.Message);
		}
		finally
		{
			// Stops the listener loop and frees the port.
			server.Close();
		}
	}
}
