using System.Web;

namespace Ixdalia.Web.Configuration {

	/// <summary>
	/// A property path compiled by DynamicPropertyCompiler. Public, because the types that implement
	/// it are emitted into a dynamic assembly.
	/// </summary>
	public interface IProperty {
		string GetValue(HttpContext context);
	}
}
