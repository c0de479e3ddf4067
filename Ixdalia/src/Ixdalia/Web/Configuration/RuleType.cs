namespace Ixdalia.Web.Configuration {

	/// <summary>
	/// The rule elements of a configuration section, each named by its element.
	/// </summary>
	internal enum RuleType {
		If,
		When,
		Choose,
		Otherwise,
		Set,
		Use,
		Add,
		Unset
	}
}
