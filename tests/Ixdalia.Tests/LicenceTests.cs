using System;
using System.ComponentModel;
using System.Configuration;
using System.Reflection;
using Ixdalia.Web.Configuration;
using Xunit;

public class LicenceTests
{
	[Fact]
	public void SectionIsRefusedWithoutLicence()
	{
		// web.config registers the handler; the configuration system creates it and its licence
		// check refuses.
		var e = Assert.Throws<TargetInvocationException>(() => ConfigurationSectionHandler.GetSettings("ixdalia", Rules.NewContext()));
		var refusal = Assert.IsType<ConfigurationException>(e.InnerException);
		Assert.IsType<LicenseException>(refusal.InnerException);
	}
}
