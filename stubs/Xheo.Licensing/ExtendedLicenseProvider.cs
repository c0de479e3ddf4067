// Stand-in for the third-party Xheo licensing library, which can't be had here. It is not that
// library: it grants no licence to anything, so every LicenseManager.Validate against it fails.
using System;
using System.ComponentModel;

namespace Xheo.Licensing
{
	public class ExtendedLicenseProvider : LicenseProvider
	{
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			return null;
		}
	}
}
