/*
 * Resolves the string values used by the configuration rules. Each subclass keeps its encoding in
 * the base class. In Resolve it either returns a fixed literal or asks the RuleContext for a
 * server variable, header, app setting, parameter, function result or database query, passing its
 * EncodeMode along. Sources nest: a CachedSqlQuery resolves its type, connection and query sources
 * on every call, and each SqlParameter joins its own parts. Every source except LiteralValue
 * writes the resolved value to the request trace under the handler's trace category when tracing
 * is enabled and the context's Exceptions flag is set.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Text;
using Ixdalia.Web.Configuration;

    internal sealed class ServerVariableValue : ValueSource {
        internal string serverName;

        internal ServerVariableValue(EncodeType encoding, string serverName)
            : base(encoding) { 
            this.serverName = serverName;
        }

        /// <summary>
        /// The value is read through the context on each call, and the trace shows it as returned,
        /// inside quotes.
        /// </summary>
        internal sealed override string Resolve(RuleContext context) {
            string value = context.GetServerVariable(EncodeMode, serverName);
            if (context.Context.Trace.IsEnabled && context.Exceptions) {
                context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, String.Format("resolve (server:{0}) = \"{1}\"", serverName, value));
            }
            return value;
        }
    }
    internal sealed class HeaderValue : ValueSource {
        internal string headerName;

        internal HeaderValue(EncodeType encoding, string headerName)
            : base(encoding) { 
            this.headerName = headerName;
        }

        internal sealed override string Resolve(RuleContext context) {
            // The lookup goes through the context with this source's EncodeMode, so any encoding
            // is applied there.
            string value = context.GetHeader(EncodeMode, headerName); 
            if (context.Context.Trace.IsEnabled && context.Exceptions) {
                context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, String.Format("resolve (header:{0}) = \"{1}\"", headerName, value));
            }
            return value;
        }
    }
    internal sealed class AppSettingValue : ValueSource {
        internal string settingName;
        internal AppSettingValue(EncodeType encoding, string settingName)
            : base(encoding) { 
            this.settingName = settingName;
        }

        internal sealed override string Resolve(RuleContext context) {
            string value = context.GetAppSetting(EncodeMode, settingName);
            if (context.Context.Trace.IsEnabled && context.Exceptions) {
                context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, String.Format("resolve (setting:{0}) = \"{1}\"", settingName, value));
            }
            return value;
        }
    }

    internal sealed class EnvironmentVariableValue : ValueSource {
        internal string variableName;

        internal EnvironmentVariableValue(EncodeType encoding, string variableName)
            : base(encoding) { 
            // A null name becomes empty so Resolve can test Length without a null check.
            // CreateFragments builds an empty-named source as the placeholder when a node yields
            // no other fragment.
            if (variableName == null)
                this.variableName = "";
            else   
                this.variableName = variableName;
        }

        internal sealed override string Resolve(RuleContext context) {
            string value = context.GetParameter(EncodeMode, variableName);
            // Unlike the other sources, a source with an empty name writes no trace line, so the
            // placeholder stays out of the trace.
            if (context.Context.Trace.IsEnabled) {
                if (context.Exceptions && variableName.Length > 0)
                    context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, String.Format("resolve (variable:{0}) = \"{1}\"", variableName, value));
            }
            return value;
        }
    }

    internal sealed class LiteralValue : ValueSource {
        internal string literalText;
        internal LiteralValue(EncodeType encoding, string literalText)
            : base(encoding) { 
            this.literalText = literalText;
        }

        /// <summary>
        /// The encoding passed to the constructor is not applied here. In static mode
        /// CreateFragments replaces other sources with literals holding the value resolved at parse
        /// time.
        /// </summary>
        internal sealed override string Resolve(RuleContext context) {
            return literalText;
        }
    }

	internal sealed class FunctionValue : ValueSource {
		internal string functionName, functionType;
		internal SqlParameter[] parameters;
		internal bool throwError;

		internal FunctionValue(EncodeType encoding, string functionName, string functionType, global::System.Collections.ArrayList parameters, bool throwError): base(encoding) { 
			this.functionName = functionName;
			this.functionType = functionType;
			// ArrayList.ToArray with a type throws InvalidCastException if any element is not a
			// SqlParameter, so every fragment handed in must be a param.
			this.parameters = (SqlParameter[])parameters.ToArray(typeof(SqlParameter));
			this.throwError = throwError;
		}

		internal sealed override string Resolve(RuleContext context) {
			// throwError is passed to InvokeFunction unchanged, and what happens on failure is
			// decided there.
			string result = context.InvokeFunction(EncodeMode, functionName, functionType, parameters, throwError);
			if (context.Context.Trace.IsEnabled && context.Exceptions) {
				context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, String.Format("resolve (function:{0}) = {1}", functionName, result));
			}
			return result;
		}
	}

	internal sealed class CachedSqlQuery : ValueSource {
		internal ValueSource queryRule;
		internal ValueSource typeRule;
		internal ValueSource connectionRule;
		internal SqlParameter[] parameters;
		internal bool throwError;
		internal TimeSpan cacheTimeSpan;
		internal CacheItemPriority cachePriority;

		internal CachedSqlQuery(EncodeType encoding, ValueSource typeRule, ValueSource connectionRule, ValueSource queryRule, global::System.Collections.ArrayList parameters, bool throwError, TimeSpan cacheTimeSpan, CacheItemPriority cachePriority): base(encoding) { 
			this.connectionRule = connectionRule;
			this.queryRule = queryRule;
			this.typeRule = typeRule;
			// The same cast applies as in FunctionValue: each element must be a SqlParameter.
			this.parameters = (SqlParameter[])parameters.ToArray(typeof(SqlParameter));
			this.throwError = throwError;
			this.cacheTimeSpan = cacheTimeSpan;
			this.cachePriority = cachePriority;
		}

		internal sealed override string Resolve(RuleContext context) {
			// The type, connection and query are resolved in that order before the call, so each
			// may come from a parameter that an earlier rule set. The cache timespan and priority
			// are only passed through to QueryDatabase.
			string result = context.QueryDatabase(EncodeMode, typeRule.Resolve(context), connectionRule.Resolve(context), queryRule.Resolve(context), parameters, throwError, cacheTimeSpan, cachePriority);
			if (context.Context.Trace.IsEnabled && context.Exceptions) {
				// The query is resolved a second time for the trace, and runs of whitespace
				// collapse to one space, so "SELECT a\n   FROM t" is logged as "SELECT a FROM t".
				context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, String.Format("resolve (sql:{0}) = {1}", System.Text.RegularExpressions.Regex.Replace(queryRule.Resolve(context), @"\s+", " "), result));
			}
			return result;
		}
	}


	/// <summary>
	/// A named, typed query argument whose value is the joined text of its parts. The name, type
	/// and size are read through the properties below, while Resolve supplies the value.
	/// </summary>
	internal sealed class SqlParameter : ValueSource {
		internal string parameterName;
		internal System.Data.DbType dataType;
		internal int size;
		internal ValueSource[] parts;

		/// <summary>
		/// CreateFragment passes DbType.Object and size 0 when the dbType or size attribute is
		/// absent, and a null name when name is missing.
		/// </summary>
		internal SqlParameter(EncodeType encoding, string parameterName, System.Data.DbType dataType, int size, global::System.Collections.ArrayList parts): base(encoding) { 
			this.parameterName = parameterName;
			this.dataType = dataType;
			this.size = size;
			this.parts = (ValueSource[])parts.ToArray(typeof(ValueSource));
		}

		internal sealed override string Resolve(RuleContext context) {
			string lookupValue; 
            StringBuilder stringBuilder;

			// Up to six parts are joined with a single concatenation expression, and zero parts or
			// more than six go through the StringBuilder loop. Both paths treat a null part as
			// empty, so parts resolving to "ab", null and "c" give "abc", and zero parts give an
			// empty string.
			switch (parts.Length) {
				case 1:
					// Appending "" turns a null result into an empty string, so the returned value
					// is never null.
					lookupValue = parts[0].Resolve(context) + ""; 
					break;
				case 2:
					lookupValue = parts[0].Resolve(context) + parts[1].Resolve(context) + ""; 
					break;
				case 3:
					lookupValue = parts[0].Resolve(context) + parts[1].Resolve(context) + parts[2].Resolve(context) + ""; 
					break;
				case 4:
					lookupValue = parts[0].Resolve(context) + parts[1].Resolve(context) + parts[2].Resolve(context) + parts[3].Resolve(context) + ""; 
					break;
				case 5:
					lookupValue = parts[0].Resolve(context) + parts[1].Resolve(context) + parts[2].Resolve(context) + parts[3].Resolve(context) + parts[4].Resolve(context) + "";
					break;
				case 6:
					lookupValue = parts[0].Resolve(context) + parts[1].Resolve(context) + parts[2].Resolve(context) + parts[3].Resolve(context) + parts[4].Resolve(context) + parts[5].Resolve(context) + "";
					break;
				default:
                    stringBuilder = new StringBuilder();
					for (int i = 0; i < parts.Length; i++)
						stringBuilder.Append(parts[i].Resolve(context));
					lookupValue = stringBuilder.ToString();
					break;
			}
			if (context.Context.Trace.IsEnabled && context.Exceptions)
				context.Context.Trace.Write(ConfigurationSectionHandler.traceCategory, String.Format("set (parameter:{0}) = \"{1}\"", parameterName, lookupValue));
			return lookupValue;
		}

		internal string ParameterName {
			get { return parameterName; }
		}

		internal System.Data.DbType DataType {
			get { return dataType; }
		}

		internal int Size {
			get { return size; }
		}
	}
