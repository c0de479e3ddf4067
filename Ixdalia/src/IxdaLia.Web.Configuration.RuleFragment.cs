/*
 * Runs the rule tree against a shared RuleContext. IfRule tests a resolved value, either by a
 * case-insensitive comparison or by a regex. It pushes any match so that nested rules can read its
 * captures, runs its children in order, then pops the match. AssignRule joins the resolved
 * ValueSources and adds, sets or removes an entry in the context's dictionary. ValueSource
 * subclasses supply values from regex captures or from HttpContext property paths. BranchTaken on
 * the shared context lets a passed When rule stop its parent from running the siblings that follow
 * it. Trace output is written only when tracing is enabled and the context's Exceptions flag is
 * set.
 */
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
		/// <summary>
		/// When non-null, this selects comparison mode, which Execute checks before LastMatch and
		/// Matcher.
		/// </summary>
		public string				ExpectedValue;
		public ValueSource			Operand;
		/// <summary>
		/// Used for matching in pattern mode; in back-reference mode it only supplies the Regex
		/// whose group names resolve the captures of LastMatch.
		/// </summary>
		public PatternMatcher		Matcher;
		public Rule[]				Children;
		/// <summary>
		/// A match made before execution; Execute pushes it as it is and does not match again.
		/// </summary>
		public Match				LastMatch;

		public IfRule(RuleType type, string comparison, ValueSource subject, ArrayList children) : this(type, subject, children)
		{
			this.ExpectedValue = comparison;
		}

		/// <summary>
		/// Operand is null here because the match already exists, so Execute never resolves a value
		/// in this mode.
		/// </summary>
		public IfRule(RuleType type, PatternMatcher matcher, Match match, ArrayList children) : this(type, matcher, (ValueSource) null, children)
		{
			this.LastMatch = match;
		}

		public IfRule(RuleType type, PatternMatcher matcher, ValueSource subject, ArrayList children) : this(type, subject, children)
		{
			this.Matcher = matcher;
		}

		public IfRule(RuleType type, ValueSource subject, ArrayList children) : base(type)
		{
			this.Operand = subject;

			// Every element of the ArrayList must be a Rule, or ToArray throws
			// InvalidCastException.
			this.Children = (Rule[]) children.ToArray(typeof(Rule));
		}

		public sealed override void Execute(RuleContext context)
		{
			// BranchTaken marks that a When branch was taken: cleared on entry, set on exit only for a
			// When rule that passed, so the parent loop stops after it and later siblings act as
			// else branches; a failed test returns early with it false.
			context.BranchTaken = false;

			//
			// comparison
			//

			if (ExpectedValue != null)
			{
				string actual = this.Operand.Resolve(context);

				// The comparison ignores case and uses the invariant culture, so an expected "GET"
				// passes against "get".
				if (string.Compare(ExpectedValue, actual, true, CultureInfo.InvariantCulture) == 0)
				{
					//
					// passed
					//

					if (context.Context.Trace.IsEnabled && context.Exceptions == true)
						context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, string.Format("compare passed [{0}]", ExpectedValue));
				}
				else
				{
					//
					// failed
					//

					if (context.Context.Trace.IsEnabled && context.Exceptions == true)
						context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, string.Format("compare failed [{0}] with \"{1}\"", ExpectedValue, actual));

					// Nothing was pushed in this branch, so returning before the children keeps
					// push and pop balanced. BranchTaken stays false, so the parent goes on to the
					// next sibling.
					return;
				}
			}

			//
			// back-reference
			//

			else if (LastMatch != null)
			{
				if (context.Context.Trace.IsEnabled && context.Exceptions == true)
				{
					context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, string.Format("matched [{0}]", Matcher.Pattern));

					for (int i = 0; i < LastMatch.Groups.Count; ++i)
					{
						Group group = LastMatch.Groups[i];
			
						if (group.Success)
							context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, string.Format("captured [{0}] = \"{1}\"", Matcher.Regex.GroupNameFromNumber(i), group.Value));
					}
				}

				// The match is pushed before the children run so that CaptureValueSource in them
				// can find its groups; it is popped after the loop.
				context.PushMatch(Matcher.Regex, LastMatch);
			}

			//
			// named group resumé
			//

			// =~ (?<protocol>\w+)
			//
			// from context: "protocol" -> "http"

			else if (Matcher != null)
			{
				string value = Operand.Resolve(context);
				// Find compiles the pattern on first use, and later calls reuse the compiled
				// Regex.
				Match match  = Matcher.Find(value);

				if (match.Success == false)
				{
					//
					// failed
					//

					if (context.Context.Trace.IsEnabled && context.Exceptions == true)
						context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, string.Format("nomatch [{0}] with \"{1}\"", Matcher.Pattern, value));

					// This returns before any push, so no PopMatch is owed.
					return;
				}
				else
				{
					//
					// passed
					//

					if (context.Context.Trace.IsEnabled && context.Exceptions == true)
					{
						context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, string.Format("matched [{0}] with \"{1}\"", Matcher.Pattern, value));

						for (int i = 0; i < match.Groups.Count; ++i)
						{
							//
							// trace all the captures
							//

							Group group = match.Groups[i];
			
							if (group.Success)
								context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, string.Format("captured [{0}] = \"{1}\"", Matcher.Regex.GroupNameFromNumber(i), group.Value));
						}
					}

					context.PushMatch(Matcher.Regex, match);
				}
			}

			//
			// emit
			//
	
			for (int i = 0; i < Children.Length; i ++)
			{
				// A child that is a passed When rule leaves BranchTaken true, which ends this
				// loop, so the remaining children act as else branches.
				Children[i].Execute(context);

				//
				// if-else
				//

				if (context.BranchTaken == true)
					break;
			}

			// This pops the entry pushed above, so the captures of this rule are not visible to
			// later siblings.
			if (LastMatch != null || Matcher != null)
				context.PopMatch();

			//
			// if-else
			//

			context.BranchTaken = (RuleKind == RuleType.When);
		}

	} // class IfRule

	//
	// assignment
	//

	sealed class AssignRule : Rule
	{
		public string				TargetName;
		/// <summary>
		/// The parts are joined in order. The two-argument constructor leaves this null, which is
		/// why Execute tests for Unset before it reads Values.
		/// </summary>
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

		public sealed override void Execute(RuleContext context)
		{
			if (RuleKind == RuleType.Unset)
			{
				context.RemoveValue(TargetName);
			}
			else
			{
				//
				// evaluate value
				//
			
				string value;

				// Lengths from 1 to 6 are joined directly. Any other length, including 0, goes to
				// the StringBuilder path, and an empty array yields "".
				switch (Values.Length)
				{
					case 1:
						value = Values[0].Resolve(context);
						break;

					case 2:
						value = Values[0].Resolve(context) + Values[1].Resolve(context);
						break;

					case 3:
						value = Values[0].Resolve(context) + Values[1].Resolve(context) + Values[2].Resolve(context);
						break;

					case 4:
						value = Values[0].Resolve(context) + Values[1].Resolve(context) + Values[2].Resolve(context) + Values[3].Resolve(context);
						break;

					case 5:
						value = Values[0].Resolve(context) + Values[1].Resolve(context) + Values[2].Resolve(context) + Values[3].Resolve(context) + Values[4].Resolve(context);
						break;

					case 6:
						value = Values[0].Resolve(context) + Values[1].Resolve(context) + Values[2].Resolve(context) + Values[3].Resolve(context) + Values[4].Resolve(context) + Values[5].Resolve(context);
						break;

					default:

						StringBuilder builder = new StringBuilder();

						for (int i = 0; i < Values.Length; i ++)
							builder.Append(Values[i].Resolve(context));

						value = builder.ToString();
						break;
				}

				//
				// trace name
				//

				if (context.Context.Trace.IsEnabled && context.Exceptions)
				{
					// The trace encodes a copy for display only; the raw value goes to AddValue or
					// SetValue, which encode it once.
					if (this.RuleKind == RuleType.Use)
						context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, string.Format("use \"{0}\"", context.ApplyEncoding(Encoding, value)));
					else context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, string.Format("{0} [{1}] = \"{2}\"", this.RuleKind, TargetName, context.ApplyEncoding(Encoding, value)));
				}

				//
				// set environment
				//

				switch (RuleKind)
				{
					case RuleType.Add:
						// NameValueCollection.Add keeps any existing value under the same key, so
						// reading the key returns the values joined by commas.
						context.AddValue(Encoding, TargetName, value);
						break;

					case RuleType.Set:
					// Use and Set both overwrite the key and differ only in their trace text;
					// other rule kinds write nothing.
					case RuleType.Use:
						context.SetValue(Encoding, TargetName, value);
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
		/// <summary>
		/// Passed to the RuleContext getter, which applies it to the resolved value.
		/// </summary>
		public EncodeType EncodeMode;

		protected ValueSource(EncodeType encode)
		{
			this.EncodeMode = encode;
		}

		internal abstract string Resolve(RuleContext context);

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

		internal sealed override string Resolve(RuleContext context)
		{
			// The capture stack is searched from the newest match down. The result is "" when no
			// pushed regex has a successful group with this name.
			string result = context.GetCapturedValue(EncodeMode, CaptureName);

			if (context.Context.Trace.IsEnabled)
			{
				if (context.Exceptions)
					context.Context.Trace.Write("Ixdalia.ASPConfiguration", string.Format("resolve (capture:{0}) = \"{1}\"", this.CaptureName, result));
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

		internal sealed override string Resolve(RuleContext context)
		{
			// If the path was never given to DynamicPropertyCompiler.Register, the cache lookup
			// yields null and the resulting exception is caught inside Evaluate, so the result is
			// "".
			string result = context.GetPropertyValue(EncodeMode, ContextKey);

			if (context.Context.Trace.IsEnabled == true)
			{
				if (context.Exceptions == true)
					context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, string.Format("resolve (context:{0}) = \"{1}\"", this.ContextKey, result));
			}

			return result;
		}

	} // class ContextValueSource

#pragma warning restore 0169
