namespace Ixdalia.Web.Configuration {

	/// <summary>
	/// The encodings that RuleContext.ApplyEncoding applies, named by the "encoding" attributes.
	/// </summary>
	internal enum EncodeType {
		None,
		UrlDecode,
		HtmlDecode,
		HtmlEncode,
		UrlEncode,
		UrlPathEncode
	}
}
