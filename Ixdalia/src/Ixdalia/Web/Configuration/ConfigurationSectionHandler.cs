using System;
using System.IO;
using System.Text;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Data.Common;
using System.Collections.Specialized;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.Caching;
using System.Web.Configuration;

namespace Ixdalia.Web.Configuration {

	/// <summary>
	/// Processes configuration section bodies for IxdaLia configuration sections.
	/// </summary>
	[LicenseProvider(typeof(Xheo.Licensing.ExtendedLicenseProvider))]
	public sealed class ConfigurationSectionHandler : global::System.Configuration.IConfigurationSectionHandler {
		private static object syncRoot = new object();
		private static RuleEvaluator configurationRules;

		public const string traceCategory = "IxdaLia.ASPConfiguration";

		/// <summary>
		/// Every construction is gated on the license check, and any licensing failure is rethrown
		/// as a ConfigurationException so it is reported like other configuration errors.
		/// </summary>
		private ConfigurationSectionHandler() {
			try {
				LicenseManager.Validate(typeof(ConfigurationSectionHandler));
			}
			catch (Exception exception) {
				throw new ConfigurationException(exception.Message, exception);
			}
		}

		/// <summary>
		/// Returns configuration settings for the specified configuration key (section path).
		/// </summary>
		/// <param name="configKey">Configuration key.</param>
		/// <returns>A <see cref="System.Collections.Specialized.NameValueCollection"/> that contains the configuration 
		/// settings.</returns>
		/// <remarks>Setting names are case-insensitive.</remarks>
		public static NameValueCollection GetSettings(string configKey) {
			// Uses the request bound to the calling thread, which is null outside a request.
			HttpContext context = HttpContext.Current;
			// Starts from an empty collection whose setting names compare case-insensitively under
			// the invariant culture, so "Key" and "KEY" are one setting.
			NameValueCollection settings = new NameValueCollection(
				new CaseInsensitiveHashCodeProvider(CultureInfo.InvariantCulture),
				new CaseInsensitiveComparer(CultureInfo.InvariantCulture)
				);
			return GetSettings(configKey, context, settings);
		}

		/// <summary>
		/// Returns configuration settings for the specified configuration key (section path) and context.
		/// </summary>
		/// <param name="configKey">Configuration key.</param>
		/// <param name="context">Context (e.g. HTTP context).</param>
		/// <returns>A <see cref="System.Collections.Specialized.NameValueCollection"/> that contains the configuration 
		/// settings.</returns>
		/// <remarks>Setting names are case-insensitive.</remarks>
		public static NameValueCollection GetSettings(string configKey, HttpContext context) {
			NameValueCollection settings = new NameValueCollection(
				new CaseInsensitiveHashCodeProvider(CultureInfo.InvariantCulture),
				new CaseInsensitiveComparer(CultureInfo.InvariantCulture)
				);
			return GetSettings(configKey, context, settings);
		}

		/// <summary>
		/// Returns configuration settings for the specified configuration key (section path) and context, using 
		/// an initial collection of settings.
		/// </summary>
		/// <param name="configKey">Configuration key.</param>
		/// <param name="context">Context (e.g. HTTP context).</param>
		/// <param name="settings">Initial collection of settings to use.</param>
		/// <returns>A <see cref="System.Collections.Specialized.NameValueCollection"/> that contains the configuration 
		/// settings.</returns>
		/// <remarks>Setting names are case-insensitive.</remarks>
		public static NameValueCollection GetSettings(string configKey, HttpContext context, NameValueCollection settings) {
			// Returns null when the section is absent or was created outside a web configuration
			// context, and callers must handle that null.
			RuleEvaluator configurationRules = (RuleEvaluator)ConfigurationSettings.GetConfig(configKey);

			if (configurationRules == null)
				return null;

			return configurationRules.Evaluate(context, settings);
		}

        #region Handler Implementation

		/// <summary>
		/// Requires the exact HttpConfigurationContext type; a subclass or any other context object
		/// does not count.
		/// </summary>
		internal static bool IsWebConfigurationContext(object context) {
			if (context != null && context.GetType() == typeof(global::System.Web.Configuration.HttpConfigurationContext))
				return true;
			return false;
		}

		object global::System.Configuration.IConfigurationSectionHandler.Create(object parent, object configurationContext, XmlNode section) {
			// If this is not an HTTP request then we are configuring an HTTP thread, and as such cannot share our 
			//  configuration.
			if (!IsWebConfigurationContext(configurationContext))
				return null;

			// If VirtualPath is not null, we are configuring an HTTP request through a virtual path.  In this case
			//  we need to preserve a distinct rule set for each configured page.
			if (((HttpConfigurationContext)configurationContext).VirtualPath != null)
				return Create(parent, configurationContext, section);

			// If we are configuring an application (because VirtualPath is null), and the configuration section
			//  has not yet been created (configurationRules == null), then create the configuration section and
			//  make sure there is only one instance of this section (as it is global for the application).
			if (configurationRules == null) {
				// Double-checked lock: the outer test skips the lock once the shared evaluator
				// exists, and the inner test stops a second thread that was waiting on the lock
				// from building another copy.
				Monitor.Enter(syncRoot);
				try {
					if (configurationRules == null)
						configurationRules = (RuleEvaluator)Create(parent, configurationContext, section);
				}
				finally {
					Monitor.Exit(syncRoot);
				}
			}

			// All application-level callers receive this same instance, so it is shared across
			// requests and threads.
			return configurationRules;
		}

		private object Create(object parent, object configurationContext, XmlNode section) {
			// The parent evaluator, when there is one, is handed to the new one so inherited
			// sections stay linked.
			RuleEvaluator rules = new RuleEvaluator((RuleEvaluator)parent);
			NameValueCollection settings = new NameValueCollection(
				new CaseInsensitiveHashCodeProvider(CultureInfo.InvariantCulture), 
				new CaseInsensitiveComparer(CultureInfo.InvariantCulture) 
				);
			// Parse-time context: Set, Use, Add, If and Choose rules run against it while parsing,
			// so static values and parse-time matches see the settings built up so far.
			RuleContext context = new RuleContext(rules, settings, HttpContext.Current, false);
			// Child elements are parsed in document order, which is also the order later rules see
			// the settings left by earlier ones.
			ArrayList definitions = CreateDefinitions(rules, context, section);
			rules.SetRules(definitions);
			return rules;
		}

		private static ArrayList CreateDefinitions(RuleEvaluator rules, RuleContext context, XmlNode parentNode) {
			ArrayList list = new ArrayList();
			// Only elements become rules. Comments, whitespace and CDATA are skipped, and any
			// other node kind, including stray text, fails the whole section.
			foreach (XmlNode childNode in parentNode.ChildNodes) {
				switch (childNode.NodeType) {
					case XmlNodeType.Element:
						Rule definition = CreateProgram(rules, context, childNode);
						// A null rule is a static condition that was false at parse time, and
						// leaving it out drops its whole body.
						if (definition != null)
							list.Add(definition);
						break;
					case XmlNodeType.Attribute:
						throw new ConfigurationException(ResourceStrings.GetString("Config_base_unrecognized_element"), childNode);
					case XmlNodeType.Text:
						throw new ConfigurationException(ResourceStrings.GetString("Config_base_unrecognized_element"), childNode);
					case XmlNodeType.EntityReference:
						throw new ConfigurationException(ResourceStrings.GetString("Config_base_unrecognized_element"), childNode);
					case XmlNodeType.CDATA:
					case XmlNodeType.Comment:
					case XmlNodeType.Whitespace:
						break;
					default:
						throw new ConfigurationException(ResourceStrings.GetString("Config_base_unrecognized_element"), childNode);
				}
			}
			return list;
		}

		/// <summary>
		/// Builds the value sources for one node. The node's attributes are consumed and checked
		/// before its children are read, and the result is never empty.
		/// </summary>
		private static ArrayList CreateFragments(RuleEvaluator rules, RuleContext context, XmlNode parentNode, bool allowMultiple, bool allowTrimLines, EncodeType encoding, bool isStatic) {
			ArrayList list = new ArrayList();
			string attribute;
			ValueSource fragment;

			// Set the default encoding for all sub-fragments through this attribute.
			attribute = GetOptionalAttribute(parentNode, "encoding");
			// An encoding here overrides the caller's default for this node and for the text and
			// CDATA children added below, compared case-insensitively.
			if (attribute != null) {
				try {
					encoding = (EncodeType)Enum.Parse(typeof(EncodeType), attribute, true);
				}
				catch (ArgumentException) {
					throw new ConfigurationException(
						ResourceStrings.GetFormattedString("Invalid_enum_attribute", "encoding", String.Join(", ", Enum.GetNames(typeof(EncodeType)))), 
						parentNode);
				}
			}

			attribute = GetOptionalAttribute(parentNode, "static");
			if (attribute != null) {
				try {
					// Convert.ToBoolean accepts only "true" or "false" in any case, so "1" or
					// "yes" is rejected.
					isStatic = Convert.ToBoolean(attribute);
				}
				catch {
					throw new ConfigurationException(
						ResourceStrings.GetFormattedString("Invalid_boolean_attribute", "static"),
						parentNode);
				}
			}

			// Handle literal attribute.
			attribute = GetOptionalAttribute(parentNode, "value");
			// Attributes are appended in this fixed order whatever order they appear in the XML,
			// and their values are joined in this order.
			if (attribute != null)
				list.Add(new LiteralValue(encoding, attribute));

			// Handle name attribute.
			attribute = GetOptionalAttribute(parentNode, "name");
			if (attribute != null) {
				fragment = new EnvironmentVariableValue(encoding, attribute);
				// When static, the variable is read once now and frozen as a literal, so later
				// changes to that variable are not seen per request.
				if (isStatic)
					fragment = new LiteralValue(fragment.EncodeMode, fragment.Resolve(context));
				list.Add(fragment);
			}

			// Handle with attribute.
			attribute = GetOptionalAttribute(parentNode, "with");
			if (attribute != null) {
				fragment = new EnvironmentVariableValue(encoding, attribute);
				if (isStatic)
					fragment = new LiteralValue(fragment.EncodeMode, fragment.Resolve(context));
				list.Add(fragment);
			}

			// Handle variable attribute.
			attribute = GetOptionalAttribute(parentNode, "variable");
			if (attribute != null) {
				fragment = new EnvironmentVariableValue(encoding, attribute);
				if (isStatic)
					fragment = new LiteralValue(fragment.EncodeMode, fragment.Resolve(context));
				list.Add(fragment);
			}

			// Handle header attribute.
			attribute = GetOptionalAttribute(parentNode, "header");
			if (attribute != null) {
				fragment = new HeaderValue(encoding, attribute);
				if (isStatic)
					fragment = new LiteralValue(fragment.EncodeMode, fragment.Resolve(context));
				list.Add(fragment);
			}

			// Handle context attribute.
			attribute = GetOptionalAttribute(parentNode, "context");
			if (attribute != null) {
				fragment = new ContextValueSource(encoding, attribute);
				// The context expression is registered while parsing so it can be evaluated later.
				DynamicPropertyCompiler.Register(attribute);
				if (isStatic)
					fragment = new LiteralValue(fragment.EncodeMode, fragment.Resolve(context));
				list.Add(fragment);
			}

			// Handle setting attribute.
			attribute = GetOptionalAttribute(parentNode, "setting");
			if (attribute != null) {
				fragment = new AppSettingValue(encoding, attribute);
				if (isStatic)
					fragment = new LiteralValue(fragment.EncodeMode, fragment.Resolve(context));
				list.Add(fragment);
			}

			// Handle capture attribute.
			attribute = GetOptionalAttribute(parentNode, "capture");
			if (attribute != null) {
				fragment = new CaptureValueSource(encoding, attribute);
				if (isStatic)
					fragment = new LiteralValue(fragment.EncodeMode, fragment.Resolve(context));
				list.Add(fragment);
			}

			// Handle server attribute.
			attribute = GetOptionalAttribute(parentNode, "server");
			if (attribute != null) {
				fragment = new ServerVariableValue(encoding, attribute);
				if (isStatic)
					fragment = new LiteralValue(fragment.EncodeMode, fragment.Resolve(context));
				list.Add(fragment);
			}

			// Must stay after every GetOptionalAttribute call: each call removes the attribute it
			// reads, so whatever remains is unknown. Reading an attribute after this line would
			// let an unknown one through unreported.
			RejectUnknownAttributes(parentNode);

			// When multiple values are not allowed, child nodes are ignored and only attributes
			// contribute.
			if (allowMultiple) {
				string[] lines;
				string line;
				int index;

				foreach (XmlNode childNode in parentNode.ChildNodes) {
					switch (childNode.NodeType) {
						case XmlNodeType.Element:
							list.Add(CreateFragment(rules, context, childNode));
							break;
						case XmlNodeType.Text:
							// Each line is stripped of tabs and trimmed, and the lines are then
							// joined with no separator. For example "  a\n\tb  " becomes "ab", so
							// a space meant between words must come from a CDATA section or a text
							// element instead.
							if (allowTrimLines) {
								lines = childNode.Value.Split('\n', '\r');
								line = String.Empty;
								for (index = 0; index < lines.Length; index++) {
									if (lines[index].Length > 0)
										line += lines[index].Replace("\t", "").Trim();
								}
								list.Add(new LiteralValue(encoding, line));
							}
							else
								list.Add(new LiteralValue(encoding, childNode.Value));
							break;
						case XmlNodeType.CDATA:
							// CDATA is always kept verbatim, which gives a way to keep leading or
							// trailing whitespace.
							list.Add(new LiteralValue(encoding, childNode.Value));
							break;
						default:
							throw new ConfigurationException(ResourceStrings.GetString("Config_base_unrecognized_element"), childNode);
						case XmlNodeType.Attribute:
						case XmlNodeType.Comment:
						case XmlNodeType.Whitespace:
							break;
					}
				}
			}

			// An empty-named variable is added as a placeholder so callers can always take element
			// 0. A node with neither attributes nor children still yields one source.
			if (list.Count == 0)
				list.Add(new EnvironmentVariableValue(encoding, ""));

			return list;
		}

		/// <summary>
		/// Turns one element into a rule. The element name selects the rule type
		/// (case-insensitive), and a null result means a static condition that failed.
		/// </summary>
		private static Rule CreateProgram(RuleEvaluator rules, RuleContext context, XmlNode parentNode) {
			ArrayList childNodes, definitions;
			ValueSource fragment;
			Rule program;

			string ruleTypeString = parentNode.Name;
			string temp;

			string pattern = String.Empty;
			string compare, encodingString, keyString;
			EncodeType encoding;
			bool isStatic;
			RuleType ruleType;

			try {
				ruleType = (RuleType)Enum.Parse(typeof(RuleType), ruleTypeString, true);
			}
			catch (ArgumentException) {
				throw new ConfigurationException(
					ResourceStrings.GetFormattedString("Invalid_enum_attribute", ruleTypeString, String.Join(", ", Enum.GetNames(typeof(RuleType)))), 
					parentNode);
			}

			switch (ruleType) {
				case RuleType.Unset:
					keyString = GetOptionalAttribute(parentNode, "key");
					// "key" wins over "name"; "name" is required only when "key" is absent, so
					// giving both leaves "name" as an unknown attribute and fails.
					if (keyString == null)
						keyString = GetRequiredAttribute(parentNode, "name");
					RejectUnknownAttributes(parentNode);
					program = new AssignRule(ruleType, keyString);
					break;
				case RuleType.Set:
				case RuleType.Use:
				case RuleType.Add:
					encodingString = GetOptionalAttribute(parentNode, "encoding");
					if (encodingString == null)
						encoding = EncodeType.None;
					else {
						try {
							encoding = (EncodeType)Enum.Parse(typeof(EncodeType), encodingString, true);
						}
						catch {
							throw new ConfigurationException(
								ResourceStrings.GetFormattedString("Invalid_enum_attribute", "encoding", String.Join(", ", Enum.GetNames(typeof(EncodeType)))),
								parentNode);
						}
					}

					// A use rule of any case takes no key or name attribute.
					if (ruleType == RuleType.Use)
						keyString = "";
					else {
						keyString = GetOptionalAttribute(parentNode, "key");
						if (keyString == null)
							keyString = GetRequiredAttribute(parentNode, "name");
					}

					temp = GetOptionalAttribute(parentNode, "static");
					if (temp == null)
						isStatic = false;
					else {
						try {
							isStatic = Convert.ToBoolean(temp);
						}
						catch {
							throw new ConfigurationException(
								ResourceStrings.GetFormattedString("Invalid_boolean_attribute", "static"), 
								parentNode);
						}
					}

					// The element may have several values, with lines trimmed and joined as in
					// CreateFragments.
					definitions = CreateFragments(rules, context, parentNode, true, true, encoding, isStatic);
					program = new AssignRule(ruleType, encoding, keyString, definitions);

					// Runs at parse time so that later static rules and conditions can read this
					// setting.
					program.Execute(context);

					// A static assignment is replaced by the value it just produced, so it costs
					// only a literal copy per request.
					if (isStatic) {
						definitions.Clear();
						definitions.Add(new LiteralValue(EncodeType.None, context.GetParameter(EncodeType.None, keyString)));
						program = new AssignRule(ruleType, encoding, keyString, definitions);
					}
					break;
				case RuleType.If:
				case RuleType.When:
					// compare takes precedence, and match is required only when compare is absent.
					compare = context.ApplyEncoding(EncodeType.None, GetOptionalAttribute(parentNode, "compare"));
					if (compare == null)
						pattern = context.ApplyEncoding(EncodeType.None, GetRequiredAttribute(parentNode, "match"));

					temp = GetOptionalAttribute(parentNode, "static");
					if (temp == null)
						isStatic = false;
					else {
						try {
							isStatic = Convert.ToBoolean(temp);
						}
						catch {
							throw new ConfigurationException(
								ResourceStrings.GetFormattedString("Invalid_boolean_attribute", "static"), 
								parentNode);
						}
					}

					// Only the first value source is used as the subject of the test.
					definitions = CreateFragments(rules, context, parentNode, false, true, EncodeType.None, false);
					fragment = (ValueSource)definitions[0];
					// Static conditions are decided once while parsing. A false one yields null
					// and its body is never parsed at all.
					if (isStatic) {
						if (compare == null) {
							PatternMatcher matcher = new PatternMatcher(pattern);
							Match match = matcher.Find(fragment.Resolve(context));
							if (match.Success) {
								// The match is pushed so capture attributes in the body can read
								// its groups while the body is parsed, and popped afterwards so it
								// does not reach sibling rules.
								context.PushMatch(matcher.Regex, match);
								childNodes = CreateDefinitions(rules, context, parentNode);
								program = new IfRule(ruleType, matcher, match, childNodes);
								context.PopMatch();
							}
							else
								program = null;
						}
						else {
							// compare is a case-insensitive whole-string equality under the
							// invariant culture, not a pattern.
							if (String.Compare(compare, fragment.Resolve(context), true, CultureInfo.InvariantCulture) == 0) {
								childNodes = CreateDefinitions(rules, context, parentNode);
								program = new IfRule(ruleType, fragment, childNodes);
							}
							else
								program = null;
						}
					}
					else {
						// The body is parsed on a copy of the context, so its assignments reach
						// the settings only through the run below.
						childNodes = CreateDefinitions(rules, context.Copy(), parentNode);
						if (compare == null)
							program = new IfRule(ruleType, new PatternMatcher(pattern), fragment, childNodes);
						else
							program = new IfRule(ruleType, compare, fragment, childNodes);
						// A dynamic rule is also run once at parse time so the settings of a
						// branch taken then are visible to later static rules.
						program.Execute(context);
					}
					break;
				case RuleType.Choose:
				case RuleType.Otherwise:
					RejectUnknownAttributes(parentNode);
					childNodes = CreateDefinitions(rules, context.Copy(), parentNode);
					// Choose and Otherwise take no attributes and have no subject; only their
					// children matter.
					program = new IfRule(ruleType, (ValueSource)null, childNodes);
					program.Execute(context);
					break;
				default:
					throw new ConfigurationException(ResourceStrings.GetString("Config_base_unrecognized_element"), parentNode);
			}
			return program;
		}

		/// <summary>
		/// Builds one value source from a child element of a Set, Use, Add, sql, function or param
		/// element.
		/// </summary>
		private static ValueSource CreateFragment(RuleEvaluator rules, RuleContext context, XmlNode parentNode) {
			string temp;
			ValueSource typeRule;
			ValueSource fragment;
			ValueSource connectionRule;
			ValueSource queryRule;

			temp = GetOptionalAttribute(parentNode, "encoding");
			EncodeType encoding;
			if (temp == null)
				encoding = EncodeType.None;
			else {
				try {
					encoding = (EncodeType)Enum.Parse(typeof(EncodeType), temp, true);
				}
				catch (ArgumentException) {
					throw new ConfigurationException(
						ResourceStrings.GetFormattedString("Invalid_enum_attribute", "encoding", String.Join(", ", Enum.GetNames(typeof(EncodeType)))),
						parentNode);
				}
			}

			temp = GetOptionalAttribute(parentNode, "static");
			bool isStatic;
			if (temp == null)
				isStatic = false;
			else {
				try {
					isStatic = Convert.ToBoolean(temp);
				}
				catch {
					throw new ConfigurationException(
						ResourceStrings.GetFormattedString("Invalid_boolean_attribute", "static"),
						parentNode);
				}
			}

			switch (parentNode.Name) {
				case "sql":
					temp = GetOptionalAttribute(parentNode, "connection");
					if (temp != null) {
						// For each pair, the short attribute names a variable that is read per
						// request, and the "-string" form is a literal; one form of each pair is
						// required.
						connectionRule = new EnvironmentVariableValue(EncodeType.None, temp);
					}
					else {
						temp = GetRequiredAttribute(parentNode, "connection-string");
						connectionRule = new LiteralValue(EncodeType.None, temp);
					}

					temp = GetOptionalAttribute(parentNode, "query");
					if (temp != null) {
						queryRule = new EnvironmentVariableValue(EncodeType.None, temp);
					}
					else {
						temp = GetRequiredAttribute(parentNode, "query-string");
						// Only the literal query takes the element's encoding; the connection and
						// type never do.
						queryRule = new LiteralValue(encoding, temp);
					}

					temp = GetOptionalAttribute(parentNode, "type");
					if (temp != null) {
						typeRule = new EnvironmentVariableValue(EncodeType.None, temp);
					}
					else {
						temp = GetRequiredAttribute(parentNode, "type-string");
						typeRule = new LiteralValue(EncodeType.None, temp);
					}

					bool throwError = false;
					temp = GetOptionalAttribute(parentNode, "throwError");
					if (temp != null) {
						try {
							throwError = Convert.ToBoolean(temp);
						}
						catch {
							throw new ConfigurationException(
								ResourceStrings.GetFormattedString("Invalid_boolean_attribute", "throwError"), 
								parentNode);
						}
					}

					// Default the Cache Item Priority to Default
					CacheItemPriority cacheItemPriority;
					temp = GetOptionalAttribute(parentNode, "cacheItemPriority");
					if (temp != null) {
						try {
							cacheItemPriority = (CacheItemPriority)Enum.Parse(typeof(CacheItemPriority), temp, true);
						}
						catch {
							throw new ConfigurationException(
								ResourceStrings.GetFormattedString("Invalid_enum_attribute", "cacheItemPriority", String.Join(", ", Enum.GetNames(typeof(CacheItemPriority)))),
								parentNode);
						}
					}
					else {
						// Default priority and zero lifetime are used when the cache attributes
						// are absent.
						cacheItemPriority = CacheItemPriority.Default;
					}

					// Default value is TimeSpan.Zero
					TimeSpan cacheTimeSpan;
					temp = GetOptionalAttribute(parentNode, "cacheTimeSpan");
					if (temp != null) {
						try {
							// Uses TimeSpan.Parse format, so "00:05:00" is five minutes and
							// "1.00:00:00" is one day.
							cacheTimeSpan = TimeSpan.Parse(temp);
						}
						catch {
							throw new ConfigurationException(
								ResourceStrings.GetFormattedString("Config_base_unrecognized_attribute", "cacheTimeSpan"), 
								parentNode);
						}
					} else {
						cacheTimeSpan = TimeSpan.Zero;
					}

					RejectUnknownAttributes(parentNode);
					// Children become the query parameters, and every child must be a param
					// element for the array conversion in CachedSqlQuery to succeed. Without
					// any, only the empty-named placeholder comes back, and it is dropped.
					ArrayList parameters = CreateFragments(rules, context, parentNode, true, true, encoding, isStatic);
					if (parentNode["param"] == null)
						parameters.Clear();
					fragment = new CachedSqlQuery(encoding, typeRule, connectionRule, queryRule, parameters, throwError, cacheTimeSpan, cacheItemPriority);
					break;
				case "function":
					string name = GetRequiredAttribute(parentNode, "name");
					string typeString = GetRequiredAttribute(parentNode, "type");

					throwError = false;
					temp = GetOptionalAttribute(parentNode, "throwError");
					if (temp != null) {
						try {
							throwError = Convert.ToBoolean(temp);
						}
						catch {
							throw new ConfigurationException(
								ResourceStrings.GetFormattedString("Invalid_boolean_attribute", "throwError"), 
								parentNode);
						}
					}

					RejectUnknownAttributes(parentNode);
					// Same rule as for sql: every child must be a param element.
					parameters = CreateFragments(rules, context, parentNode, true, true, encoding, isStatic);
					if (parentNode["param"] == null)
						parameters.Clear();
					fragment = new FunctionValue(encoding, name, typeString, parameters, throwError);
					break;
				case "value-of":
					// Takes only the attributes, with exactly one source expected; a bare value-of
					// gives the empty-named placeholder.
					parameters = CreateFragments(rules, context, parentNode, false, true, encoding, isStatic);
					fragment = (ValueSource)parameters[0];
					break;
				case "param":
					string keyName = GetOptionalAttribute(parentNode, "name");
					string dbType = GetOptionalAttribute(parentNode, "dbType");
					string dbSize = GetOptionalAttribute(parentNode, "size");

					int dbSizeAmount;
					// A missing size is 0, and a missing dbType is DbType.Object.
					if (dbSize == null)
						dbSizeAmount = 0;
					else {
						try {
							dbSizeAmount = Convert.ToInt32(dbSize);
						}
						catch {
							throw new ConfigurationException(
								ResourceStrings.GetFormattedString("Invalid_positive_integer_attribute", "size"), 
								parentNode);
						}
					}

					DbType dbTypeCode;
					if (dbType != null) {
						try {
							dbTypeCode = (DbType)Enum.Parse(typeof(DbType), dbType, true);
						}
						catch {
							throw new ConfigurationException(
								ResourceStrings.GetFormattedString("Invalid_enum_attribute", "dbType", String.Join(", ", Enum.GetNames(typeof(DbType)))), 
								parentNode);
						}
					}
					else {
						dbTypeCode = DbType.Object;
					}

					parameters = CreateFragments(rules, context, parentNode, true, true, encoding, isStatic);
					fragment = new SqlParameter(encoding, keyName, dbTypeCode, dbSizeAmount, parameters);
					break;
				case "text":
					// Text is kept with its line breaks and whitespace untouched, unlike other
					// elements.
					parameters = CreateFragments(rules, context, parentNode, true, false, encoding, isStatic);
					fragment = (ValueSource)parameters[0];
					break;
				default:
					throw new ConfigurationException(ResourceStrings.GetString("Config_base_unrecognized_element"), parentNode);
			}
			return fragment;
		}

	    internal static void RejectUnknownAttributes(XmlNode node) {
	        // Intended to run only after all known attributes have been removed, so any attribute
	        // left over is reported as unknown.
	        if (node.Attributes.Count != 0)
	            throw new ConfigurationException(ResourceStrings.GetFormattedString("Config_base_unrecognized_attribute", node.Attributes[0].Name), node.Attributes[0]);
	    }

	    internal static string GetOptionalAttribute(XmlNode node, string attribute) {
	        // Removing, not just reading, is what allows RejectUnknownAttributes to spot
	        // leftovers, and it also means a second read of the same name returns null.
	        XmlNode attributeNode = node.Attributes.RemoveNamedItem(attribute);

	        if (attributeNode != null)
	            return attributeNode.Value;

	        return null;
		}

	    internal static string GetRequiredAttribute(XmlNode node, string attribute) {
	        XmlNode attributeNode = node.Attributes.RemoveNamedItem(attribute);

	        if (attributeNode == null)
	            throw new ConfigurationException(ResourceStrings.GetFormattedString("Config_base_required_attribute_missing", attribute), node);

	        // A present but empty required attribute is rejected just like a missing one.
	        if (attributeNode.Value.Length == 0)
	            throw new ConfigurationException(ResourceStrings.GetFormattedString("Config_base_required_attribute_empty", attribute), node);

	        return attributeNode.Value;
	    }

        #endregion
   }

	/// <summary>
	/// Represents the exception that is thrown when a value cannot be looked up from a database.
	/// </summary>
	[Serializable()]
	 public class DatabaseLookupException : Exception {
		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseLookupException"/> class.
		/// </summary>
		public DatabaseLookupException() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseLookupException"/> class with a specified error
		/// message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public DatabaseLookupException(string message)
			: base(message) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseLookupException"/> class with a specified error 
		/// message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="innerException">The exception that is the cause of the current exception. If the
		/// <paramref name="innerException"/> parameter is not a null reference, the current exception is raised in 
		/// a catch block that handles the inner exception.</param>
		public DatabaseLookupException(string message, Exception innerException)
			: base(message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseLookupException"/> class with serialized data.
		/// </summary>
		/// <param name="info">The SerializationInfo that holds the serialized object data about the exception being 
		/// thrown.</param>
		/// <param name="context">The StreamingContext that contains contextual information about the source or 
		/// destination.</param>
		protected DatabaseLookupException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}
	}
}
