using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Data;
using System.Web;
using System.Web.Configuration;
using System.Web.Caching;
using Ixdalia.Web.Configuration;

#pragma warning disable 0169

	//
	// compare
	//

	sealed class IfRule : Rule
	{
		public string				ExpectedValue;
		public ValueSource			Operand;
		public PatternMatcher		Matcher;
		public Rule[]				Children;
		public Match				LastMatch;

		public IfRule(RuleType type, string comparison, ValueSource subject, ArrayList functions) : this(type, subject, functions)
		{
			this.ExpectedValue = comparison;
		}

		public IfRule(RuleType type, PatternMatcher regex, Match match, ArrayList functions) : this(type, regex, (ValueSource) null, functions)
		{
			this.LastMatch = match;
		}

		public IfRule(RuleType type, PatternMatcher regex, ValueSource subject, ArrayList functions) : this(type, subject, functions)
		{
			this.Matcher = regex;
		}

		public IfRule(RuleType type, ValueSource subject, ArrayList functions) : base(type)
		{
			this.Operand = subject;

			this.Children = (Rule[]) functions.ToArray(typeof(Rule));
		}

		public sealed override void Execute(RuleContext dictionary)
		{
			// Header marks that a When branch was taken: cleared on entry, set on exit only for a
			// When rule that passed, so the parent loop stops after it and later siblings act as
			// else branches; a failed test returns early with it false.
			dictionary.Header = false;

			//
			// comparison
			//

			if (ExpectedValue != null)
			{
				string actual = this.Operand.Resolve(dictionary);

				if (string.Compare(ExpectedValue, actual, true, CultureInfo.InvariantCulture) == 0)
				{
					//
					// passed
					//

					if (dictionary.Context.Trace.IsEnabled && dictionary.Exceptions == true)
						dictionary.Context.Trace.Write("IxdaLia.ASPConfiguration", string.Format("compare passed [{0}]", ExpectedValue));
				}
				else
				{
					//
					// failed
					//

					if (dictionary.Context.Trace.IsEnabled && dictionary.Exceptions == true)
						dictionary.Context.Trace.Write("IxdaLia.ASPConfiguration", string.Format("compare failed [{0}] with \"{1}\"", ExpectedValue, actual));

					return;
				}
			}

			//
			// back-reference
			//

			else if (LastMatch != null)
			{
				if (dictionary.Context.Trace.IsEnabled && dictionary.Exceptions == true)
				{
					dictionary.Context.Trace.Write("IxdaLia.ASPConfiguration", string.Format("matched [{0}]", Matcher.Pattern));

					for (int i = 0; i < LastMatch.Groups.Count; ++i)
					{
						Group group = LastMatch.Groups[i];
			
						if (group.Success)
							dictionary.Context.Trace.Write("IxdaLia.ASPConfiguration", string.Format("captured [{0}] = \"{1}\"", Matcher.Regex.GroupNameFromNumber(i), group.Value));
					}
				}

				// A back-reference rule reuses a match already made; pushing it lets children read
				// its captures.
				dictionary.PushMatch(Matcher.Regex, LastMatch);
			}

			//
			// named group resumé
			//

			// =~ (?<protocol>\w+)
			//
			// from context: "protocol" -> "http"

			else if (Matcher != null)
			{
				string value = Operand.Resolve(dictionary);
				// Matching is case-insensitive and single-line.
				Match match  = Matcher.Find(value);

				if (match.Success == false)
				{
					//
					// failed
					//

					if (dictionary.Context.Trace.IsEnabled && dictionary.Exceptions == true)
						dictionary.Context.Trace.Write("IxdaLia.ASPConfiguration", string.Format("nomatch [{0}] with \"{1}\"", Matcher.Pattern, value));

					// Returns before any push, so no pop is needed.
					return;
				}
				else
				{
					//
					// passed
					//

					if (dictionary.Context.Trace.IsEnabled && dictionary.Exceptions == true)
					{
						dictionary.Context.Trace.Write("IxdaLia.ASPConfiguration", string.Format("matched [{0}] with \"{1}\"", Matcher.Pattern, value));

						for (int i = 0; i < match.Groups.Count; ++i)
						{
							//
							// trace all the captures
							//

							Group group = match.Groups[i];
			
							if (group.Success)
								dictionary.Context.Trace.Write("IxdaLia.ASPConfiguration", string.Format("captured [{0}] = \"{1}\"", Matcher.Regex.GroupNameFromNumber(i), group.Value));
						}
					}

					dictionary.PushMatch(Matcher.Regex, match);
				}
			}

			//
			// emit
			//
	
			for (int i = 0; i < Children.Length; i ++)
			{
				Children[i].Execute(dictionary);

				//
				// if-else
				//

				if (dictionary.Header == true)
					break;
			}

			// Pops only what this rule pushed above.
			if (LastMatch != null || Matcher != null)
				dictionary.PopMatch();

			//
			// if-else
			//

			dictionary.Header = (RuleKind == RuleType.When);
		}

	} // class IfRule

	//
	// assignment
	//

	sealed class AssignRule : Rule
	{
		public string				TargetName;
		public ValueSource[]		Values;
		public EncodeType			Encoding;

		public AssignRule(RuleType type, EncodeType encode, string name, ArrayList values) : this(type, name)
		{
			this.Encoding = encode;
			this.Values = (ValueSource[]) values.ToArray(typeof(ValueSource));
		}

		public AssignRule(RuleType type, string name) : base(type)
		{
			this.TargetName	= name;
		}

		public sealed override void Execute(RuleContext dictionary)
		{
			if (RuleKind == RuleType.Unset)
			{
				dictionary.RemoveValue(TargetName);
			}
			else
			{
				//
				// evaluate value
				//
			
				string value;

				// Up to six parts are concatenated directly; more use a StringBuilder, and zero
				// parts give an empty string.
				switch (Values.Length)
				{
					case 1:
						value = Values[0].Resolve(dictionary);
						break;

					case 2:
						value = Values[0].Resolve(dictionary) + Values[1].Resolve(dictionary);
						break;

					case 3:
						value = Values[0].Resolve(dictionary) + Values[1].Resolve(dictionary) + Values[2].Resolve(dictionary);
						break;

					case 4:
						value = Values[0].Resolve(dictionary) + Values[1].Resolve(dictionary) + Values[2].Resolve(dictionary) + Values[3].Resolve(dictionary);
						break;

					case 5:
						value = Values[0].Resolve(dictionary) + Values[1].Resolve(dictionary) + Values[2].Resolve(dictionary) + Values[3].Resolve(dictionary) + Values[4].Resolve(dictionary);
						break;

					case 6:
						value = Values[0].Resolve(dictionary) + Values[1].Resolve(dictionary) + Values[2].Resolve(dictionary) + Values[3].Resolve(dictionary) + Values[4].Resolve(dictionary) + Values[5].Resolve(dictionary);
						break;

					default:

						StringBuilder builder = new StringBuilder();

						for (int i = 0; i < Values.Length; i ++)
							builder.Append(Values[i].Resolve(dictionary));

						value = builder.ToString();
						break;
				}

				//
				// trace name
				//

				if (dictionary.Context.Trace.IsEnabled && dictionary.Exceptions)
				{
					// The trace shows the encoded value; the real encoding is applied again inside
					// SetValue or AddValue.
					if (this.RuleKind == RuleType.Use)
						dictionary.Context.Trace.Write("IxdaLia.ASPConfiguration", string.Format("use \"{0}\"", dictionary.ApplyEncoding(Encoding, value)));
					else dictionary.Context.Trace.Write("IxdaLia.ASPConfiguration", string.Format("{0} [{1}] = \"{2}\"", this.RuleKind, TargetName, dictionary.ApplyEncoding(Encoding, value)));
				}

				//
				// set environment
				//

				switch (RuleKind)
				{
					// Add appends to any existing values for the name; Set and Use replace them.
					case RuleType.Add:
						dictionary.AddValue(Encoding, TargetName, value);
						break;

					case RuleType.Set:
					case RuleType.Use:
						dictionary.SetValue(Encoding, TargetName, value);
						break;
				}
			}
		}

	} // class AssignRule

	//
	// value source
	//

	abstract class ValueSource
	{
		public EncodeType EncodeMode;

		protected ValueSource(EncodeType encode)
		{
			this.EncodeMode = encode;
		}

		internal abstract string Resolve(RuleContext dictionary);

		public EncodeType DataType
		{
			get { return EncodeMode; }
		}

	} // class ValueSource

	//
	// regex capture
	//

	sealed class CaptureValueSource : ValueSource
	{
		public string CaptureName;

		public CaptureValueSource(EncodeType encode, string variable) : base(encode)
		{
			this.CaptureName	= variable;
		}

		internal sealed override string Resolve(RuleContext dictionary)
		{
			string result = dictionary.GetCapturedValue(EncodeMode, CaptureName);

			// Traces only when the context also allows exceptions.
			if (dictionary.Context.Trace.IsEnabled)
			{
				if (dictionary.Exceptions)
					dictionary.Context.Trace.Write("Ixdalia.ASPConfiguration", string.Format("resolve (capture:{0}) = \"{1}\"", this.CaptureName, result));
			}

			return result;
		}

	} // class CaptureValueSource

	//
	// context property
	//

	sealed class ContextValueSource : ValueSource
	{

		public string ContextKey;

		public ContextValueSource(EncodeType encode, string variable) : base(encode)
		{
			this.ContextKey	= variable;
		}

		internal sealed override string Resolve(RuleContext dictionary)
		{
			// The path must already be registered with the property compiler, otherwise the value
			// is empty.
			string result = dictionary.GetPropertyValue(EncodeMode, ContextKey);

			if (dictionary.Context.Trace.IsEnabled == true)
			{
				if (dictionary.Exceptions == true)
					dictionary.Context.Trace.Write("IxdaLia.ASPConfiguration", string.Format("resolve (context:{0}) = \"{1}\"", this.ContextKey, result));
			}

			return result;
		}

	} // class ContextValueSource

#pragma warning restore 0169
