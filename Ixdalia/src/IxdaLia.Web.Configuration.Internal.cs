using System;
using System.Data;
using System.Web;
using System.Web.Util;
using System.Web.Caching;
using System.Web.Configuration;
using System.Reflection;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Resources;
using System.Threading;
using System.Reflection.Emit;
using System.Text;
using Ixdalia.Web.Configuration;

#pragma warning disable 0169

	//
	// a cached precompiled regex object
	//

	sealed class PatternMatcher
	{
		private Regex _regex;
		private string _pattern;

		public PatternMatcher(string pattern)
		{
			_pattern = pattern;
		}

		public void Compile()
		{
			if (_regex == null)
				_regex = new Regex(_pattern, RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.IgnoreCase);
		}

		public Match Find(string input)
		{
			Compile();

			return _regex.Match(input);
		}

		public string Pattern
		{
			get { return _pattern; }
		}

		public Regex Regex
		{
			get
			{
				Compile();

				return _regex;
			}
		}

	} // class PatternMatcher

	//
	// cached dynamic calls
	//

	sealed class DynamicPropertyCompiler
	{
		static AssemblyBuilder _asmb;
		static ModuleBuilder _mdlb;
		static Hashtable _varcache = new Hashtable();

		//
		// static regex for variable parsing
		//

		readonly static Regex _varregex = new Regex(@"(?<method>\w+)\(|(?<property>\w+)|\[(?<index>\d+)\]|\[\'(?<key>\w+)\'\]?", RegexOptions.Singleline|RegexOptions.IgnoreCase);

		//
		// static constructor
		//

		static DynamicPropertyCompiler()
		{
			//
			// initialize the assembly and module builder
			//
		
			AssemblyName asmn = new AssemblyName();

			asmn.Name = "DynamicPropertyAssembly";

			// Run-only dynamic assembly shared by every compiled property chain in this app
			// domain.
			_asmb = Thread.GetDomain().DefineDynamicAssembly(asmn, AssemblyBuilderAccess.Run);
			_mdlb = _asmb.DefineDynamicModule("DynamicPropertyModule");
		}

		//
		// add a new property chain to the cache
		//

		public static void Register(string path)
		{
			// Each path is compiled into a dynamic type only once; later calls with the same path
			// do nothing.
			if (_varcache.ContainsKey(path) == false)
			{
				// Turns the path into a type name: separators become underscores and parentheses
				// are dropped, e.g. "Request.Headers['Host']" becomes "Request_Headers__Host__".
				string name = path.Replace(".", "_").Replace("[", "_").Replace("]", "_").Replace("'", "_").Replace("(", "").Replace(")", "");

				IProperty property = DynamicPropertyCompiler.Resolve(path, name);

				_varcache.Add(path, property);
			}
		}

		//
		// retrieve the string value of a variable
		//

		public static string Evaluate(string property, HttpContext context)
		{
			//
			// invoke the property chain
			//

			IProperty desired = (IProperty) _varcache[property];

			//
			// invoke the chain
			//
			// if the client of the property chain throws an exception
			// the property value will be an empty string
			//

			try
			{
				// An unregistered path leaves desired null; that exception is also caught and
				// yields an empty string.
				return desired.GetValue(context);
			}
			catch
			{
				return "";
			}
		}

		//
		// generate and evaluate a property chain
		//

		private static IProperty Resolve(string path, string name)
		{
			TypeBuilder typeb = _mdlb.DefineType(name, TypeAttributes.Public);

			// public class X : IProperty

			typeb.AddInterfaceImplementation(typeof(IProperty));

			//
			// generate the type signature of the method we will override later
			//

			Type[] methodParamTypes = new Type[] {typeof(HttpContext)};
			Type retType = typeof(string);

			//
			// define a new method with method type parameters and return value
			//

			MethodBuilder methodb = typeb.DefineMethod("GetValue", MethodAttributes.Public | MethodAttributes.Virtual, retType, methodParamTypes);

			//
			// generate the method's il
			//

			ILGenerator generator = methodb.GetILGenerator();

			//
			// load the first argument onto the evaluation stack
			//

			generator.Emit(OpCodes.Ldarg_1);

			//
			// split the property path into its atomic elements
			//

			MatchCollection matches = _varregex.Matches(path);

			// Tracks the static type of the value on top of the evaluation stack, starting with
			// the HttpContext argument (argument 0 is the instance itself).
			Type type = typeof(HttpContext);

			for (int i = 0; i < matches.Count; i ++)
			{
				Match match = matches[i];

				//
				// call method
				//

				if (match.Groups["method"].Captures.Count != 0)
				{
					Type[] pta = new Type[1];

					pta.SetValue(type, 0);

					// A method segment does not call the named method; it converts the current
					// value to string through the Convert.ToString overload for its type.
					MethodInfo methodi = typeof(Convert).GetMethod("ToString", pta);

					generator.EmitCall(OpCodes.Call, methodi, null);

					type = typeof(string);

					continue;
				}

				//
				// access indexed property
				//

				if (match.Groups["index"].Captures.Count != 0)
				{
					// An index segment such as "[2]" pushes the integer and calls the int Item
					// indexer; later segments are looked up on the indexer's type.
					generator.Emit(OpCodes.Ldc_I4, Convert.ToInt32(match.Groups["index"].Value));

					Type[] pta = new Type[1];

					pta.SetValue(typeof(int), 0);

					PropertyInfo propertyi = type.GetProperty("Item", pta);

					MethodInfo methodi = propertyi.GetGetMethod();

					generator.EmitCall(OpCodes.Callvirt, methodi, null);

					type = propertyi.PropertyType;

					continue;
				}

				//
				// access keyed property
				//

				if (match.Groups["key"].Captures.Count != 0)
				{
					// A key segment such as "['Host']" pushes the key and calls the string Item
					// indexer; later segments are looked up on the indexer's type.
					generator.Emit(OpCodes.Ldstr, match.Groups["key"].Value);

					Type[] pta = new Type[1];

					pta.SetValue(typeof(string), 0);

					PropertyInfo propertyi = type.GetProperty("Item", pta);

					MethodInfo methodi = propertyi.GetGetMethod();

					generator.EmitCall(OpCodes.Callvirt, methodi, null);

					type = propertyi.PropertyType;

					continue;
				}

				//
				// access property
				//

				PropertyInfo property = type.GetProperty(match.Groups["property"].Value);

				MethodInfo method = property.GetGetMethod();

				generator.EmitCall(OpCodes.Callvirt, method, null);

				// Later segments are looked up on this property's declared type.
				type = property.PropertyType;
			}

			//
			// if the resulting property isn't a string cast:
			//		(string) Convert.ToString(ptype);
			//

			if (type.Equals(typeof(string)) == false)
			{
				// GetValue must return string, so any other final type is converted through the
				// matching Convert.ToString overload.
				Type[] pta = new Type[1];

				pta.SetValue(type, 0);

				MethodInfo methodi = typeof(Convert).GetMethod("ToString", pta);

				generator.EmitCall(OpCodes.Call, methodi, null);
			}

			//
			// return
			//

			generator.Emit(OpCodes.Ret);

			//
			// override the interface method
			//

			MethodInfo interfacemethodi = typeof(IProperty).GetMethod("GetValue");

			// Binds the emitted method to the interface slot so calls through IProperty reach it.
			typeb.DefineMethodOverride(methodb, interfacemethodi);

			//
			// instantiate an instance
			//

			typeb.CreateType();

			// The type must be created before the instance; CreateInstance finds it by name in the
			// dynamic assembly.
			return (IProperty) _asmb.CreateInstance(name);
		}

	} // class DynamicPropertyCompiler

	//
	// saved symbol map for environment
	//

	sealed class RuleContext
	{
		private bool _branchTaken;
		private ArrayList _matches;
		private ArrayList _regexes;
		private HttpContext _context;
		private NameValueCollection _dictionary;
		private RuleEvaluator _evaluator;
		private bool _exceptions;

		//
		// ctor
		//

		public RuleContext(RuleEvaluator evaluator, NameValueCollection dictionary, HttpContext context, bool exceptions)
		{
			_evaluator		= evaluator;
			_context		= context;
			_dictionary		= dictionary;
			_matches		= new ArrayList();
			_regexes		= new ArrayList();
			_exceptions		= exceptions;
		}

		//
		// a copy whose settings and matches change apart from this context's
		//

		public RuleContext Copy()
		{
			RuleContext copy = new RuleContext(_evaluator, new NameValueCollection(_dictionary), _context, _exceptions);
			copy._matches = new ArrayList(_matches);
			copy._regexes = new ArrayList(_regexes);
			return copy;
		}

		//
		// maintain a stack of regular expressions for backreference resolution
		//

		public void PushMatch(Regex regex, Match match)
		{
			// Regexes and matches live in parallel lists; every PushMatch must be paired with one
			// PopMatch.
			_regexes.Add(regex);
			_matches.Add(match);
		}

		public void PopMatch()
		{
			_regexes.RemoveAt(_regexes.Count - 1);
			_matches.RemoveAt(_matches.Count - 1);
		}

		//
		// encode value
		//

		public string ApplyEncoding(EncodeType type, string value)
		{
			if (value != null)
			{
				// Resolves "~/x" against the application path, e.g. "/app" gives "/app/x" and the
				// root "/" trims to "" giving "/x".
				if (value.StartsWith("~/")) // resolve aspnet vpath
					value = _context.Request.ApplicationPath.TrimEnd('/') + value.Substring(1);
			}

			// Any encoding not listed leaves the value unchanged.
			switch (type)
			{
				case EncodeType.UrlDecode:
					value = _context.Server.UrlDecode(value);
					break;

				case EncodeType.HtmlDecode:
					value = _context.Server.HtmlDecode(value);
					break;

				case EncodeType.HtmlEncode:
					value = _context.Server.HtmlEncode(value);
					break;

				case EncodeType.UrlEncode:
					value = _context.Server.UrlEncode(value);
					break;

				case EncodeType.UrlPathEncode:
					value = _context.Server.UrlPathEncode(value);
					break;
			}

			return value;
		}

		//
		// get collection elements
		//

		public string GetParameter(EncodeType type, string name)
		{
			string result = _dictionary[name];

			if (result != null)
				return ApplyEncoding(type, result);

			return "";
		}

		//
		// get client headers
		//

		public string GetHeader(EncodeType type, string header)
		{
			string result = _context.Request.Headers[header];

			if (result != null)
				return ApplyEncoding(type, result);

			return "";
		}

		//
		// get server variables
		//

		public string GetServerVariable(EncodeType type, string variable)
		{
			string result = _context.Request.ServerVariables[variable];

			if (result != null)
				return ApplyEncoding(type, result);

			return "";
		}


		//
		// get evaluated value
		//

		public string GetPropertyValue(EncodeType type, string path)
		{
			string result = DynamicPropertyCompiler.Evaluate(path, _context);

			if (result != null)
				return ApplyEncoding(type, result);

			return "";
		}

		//
		// get application settings
		//

		public string GetAppSetting(EncodeType type, string setting)
		{
			string result = ConfigurationSettings.AppSettings[setting];

			if (result != null)
				return ApplyEncoding(type, result);

			return "";
		}

		//
		// get a regex capture below the current regex
		//

		public string GetCapturedValue(EncodeType type, string variable)
		{
			if (_matches == null)
				return "";

			// Walks from the innermost match outward, so nearer captures shadow outer ones of the
			// same name; an unsuccessful group falls through to the outer matches.
			for (int i = _matches.Count; i > 0;)
			{
				i --;
			
				int index = ((Regex) _regexes[i]).GroupNumberFromName(variable);

				if (index >= 0)
				{
					Group group = ((Match) _matches[i]).Groups[index];

					if (group.Success == true)
					{
						return ApplyEncoding(type, group.ToString());
					}
				}
			}

			return "";
		}

		//
		// perform database lookup
		//
		
		public string QueryDatabase(EncodeType type, string dbtype, string dbconstr, string dbquery, SqlParameter[] dbparameters, bool dbexceptions, TimeSpan dbcacheduration, CacheItemPriority dbcachepriority)
		{
			string result = null;
			string[] values = new string[dbparameters.Length];

			// Key built from hash codes of the connection string, query, and each parameter name
			// and resolved value.
			string cachekey = string.Format("{0}: {1:X8} {2:X8}", "IxdaLia.ASPConfiguration", dbconstr.GetHashCode(), dbquery.GetHashCode());

			for (int i = 0; i < dbparameters.Length; i ++)
			{
				values[i] = dbparameters[i].Resolve(this);

				cachekey += string.Format("\n{0:X8} {1:X8}", dbparameters[i].ParameterName.GetHashCode(), values[i].GetHashCode());
			}

			//
			// definitions
			//

			if (dbcacheduration != TimeSpan.Zero)
				result = (string) _context.Cache[cachekey];

			if (result == null)
			{
				IDbConnection conn = null;
				IDbCommand comm = null;

				try
				{
					// An empty type name selects OleDb; otherwise the type must load or an
					// exception is thrown and handled below.
					if (dbtype.Length > 0)
					{
						Type type2 = Type.GetType(dbtype, true);

						conn = (IDbConnection) Activator.CreateInstance(type2);
					}
					else
						conn = new System.Data.OleDb.OleDbConnection();

					conn.ConnectionString = dbconstr;

					comm = conn.CreateCommand();
					comm.CommandText = dbquery;
					comm.CommandType = CommandType.Text;

					//
					// add command parameters
					//

					for (int i = 0; i < dbparameters.Length; i ++)
					{
						IDbDataParameter param = comm.CreateParameter();

						param.ParameterName = dbparameters[i].ParameterName;
						param.DbType = dbparameters[i].DataType;

						if (dbparameters[i].Size > 0)
							param.Size = dbparameters[i].Size;

						param.Value = values[i];

						comm.Parameters.Add(param);
					}


					//
					// evaluate value or return null on error
					//

					result = (string) _context.Cache[cachekey];

					conn.Open();

					result = Convert.ToString(comm.ExecuteScalar());
				}
				catch (Exception exception)
				{
					// Rethrown only when both the lookup and the context allow exceptions;
					// otherwise the result becomes empty and is cached like any other value.
					if (dbexceptions == true && _exceptions)
						throw new DatabaseLookupException("Database lookup exception", exception);
					
					result = string.Empty;
				}
				finally
				{
					//
					// clean up
					//

					if (comm != null)
						comm.Dispose();

					if (conn != null)
					{
						if (conn.State == ConnectionState.Open)
							conn.Close();

						conn.Dispose();
					}
				}

				//
				// cache value
				//

				if (dbcacheduration != TimeSpan.Zero)
					_context.Cache.Insert(cachekey, result, null, Cache.NoAbsoluteExpiration, dbcacheduration, dbcachepriority, null);
			}

			//
			// encode result
			//

			return ApplyEncoding(type, result);
		}

		//
		// perform function lookup
		//

		public string InvokeFunction(EncodeType etype, string lookupname, string typename, SqlParameter[] parameters, bool exceptions)
		{
			string result = null;

			try
			{
				Type type = Type.GetType(typename, true);

				//
				// evaluate function name and parameters
				//

				object instance;
				object[] values = new object[parameters.Length];

				for (int i = 0; i < parameters.Length; i ++)
					values[i] = parameters[i].Resolve(this);

				// Found as InvokeMember below finds it: public or not, by its argument types.
				MethodInfo minfo = type.GetMethod(lookupname, BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Static|BindingFlags.Instance, null, Type.GetTypeArray(values), null);

				// Instance methods need a parameterless constructor, public or not.
				if (minfo.IsStatic)
					instance = null;
				else instance = Activator.CreateInstance(type, BindingFlags.CreateInstance|BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance, null, null, null);

				// A null return throws here and is handled like any other failure.
				result = type.InvokeMember(lookupname, BindingFlags.InvokeMethod|BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Static|BindingFlags.Instance, null, instance, values).ToString();
			}
			catch (Exception functionException)
			{
				if (exceptions == true && _exceptions)
					throw new FunctionLookupException("Function lookup exception", functionException);
					
				result = String.Empty;
			}

			return ApplyEncoding(etype, result);
		}


		//
		// set the value of an environment variable
		//

		public void SetValue(EncodeType encodeType, string name, string value)
		{
			//
			// resolve the current dictionary
			//

			_dictionary[name] = ApplyEncoding(encodeType, value);
		}

		//
		// add a value to the environment
		//

		public void AddValue(EncodeType encodeType, string name, string value)
		{
			//
			// resolve variables
			//

			_dictionary.Add(name, ApplyEncoding(encodeType, value));
		}

		//
		// remove a value from the environment
		//

		public void RemoveValue(string name)
		{
			// Removes every value stored under the name.
			_dictionary.Remove(name);
		}
		
		//
		// accessors
		//

		public bool BranchTaken
		{
			get { return _branchTaken; }
			set { _branchTaken = value; }
		}

		public HttpContext Context
		{
			get { return _context; }
		}

		public bool Exceptions
		{
			get { return _exceptions; }
		}

	} // class RuleContext

	//
	// Ixdalia.Web.Configuration.Internal
	//

	sealed class RuleEvaluator
	{
		private static object	_synctoken = new object();
		private const string	_traceinfo = "Ixdalia.Web.Configuration.Evaluator";

		static int _contextCounter;

		public string							Name;
		public Hashtable						Variables;
		public Rule								RootRule;
		internal static DynamicPropertyCompiler	PropertyCompiler;

		//
		// clear the rule tree
		//
	
		public void ClearRules()
		{
			RootRule = null;
		}

		//
		// wrap the rules in a root rule
		//

		public void SetRules(ArrayList rules)
		{
			// An empty list leaves the existing tree unchanged.
			if (rules.Count == 0)
				return;

			// The existing root becomes the first child of the new root, so earlier rules still
			// run first.
			if (RootRule != null)
				rules.Insert(0, RootRule);

			RootRule = new IfRule(RuleType.If, null, rules);
		}

	//
	// evaluate configuration expressions
	//

	public NameValueCollection Evaluate(HttpContext context, NameValueCollection dictionary)
	{
		if (RootRule != null)
		{
			// Contexts created here always allow exceptions and tracing.
			RuleContext ruleContext = new RuleContext(this, dictionary, context, true);

			RootRule.Execute(ruleContext);
		}

		return dictionary;
	}
	//
	// copy constructor or default ctor
	//

	public RuleEvaluator(RuleEvaluator evaluator)
	{
		// Interlocked keeps the numbered names unique across threads.
		int seed = Interlocked.Increment(ref _contextCounter);

		Name = _traceinfo + seed.ToString() + " ";

		if (evaluator != null)
		{
			// The copy shares the rule tree; the Variables table is copied shallowly.
			RootRule = evaluator.RootRule;

			if (evaluator.Variables != null)
				Variables = new Hashtable(evaluator.Variables);
		}
		else ClearRules();
	}

	} // class RuleEvaluator

	//
	// Resources
	//

	sealed class ResourceStrings
	{
		private System.Resources.ResourceManager _resourceManager;

		private string LoadString(string name)
		{
			if (_resourceManager == null)
			{
				// Checked again under the lock so only one manager is created.
				lock (this) 
				{
					if (_resourceManager == null) 
						_resourceManager = new System.Resources.ResourceManager("System.Web", typeof(System.Web.HttpRuntime).Module.Assembly);
				}
			}
	    
			return _resourceManager.GetString(name, null);
		}

		static ResourceStrings _resources = new ResourceStrings();

		private static string Lookup(string name)
		{
			return _resources.LoadString(name);
		}

		public static string GetString(string name)
		{
			return Lookup(name);
		}

		public static string GetFormattedString(string name, string value)
		{
			string format = Lookup(name);

			// A missing resource yields null instead of being formatted.
			if (format == null)
				return null;

			return string.Format(format, value);
		}

		public static string GetFormattedString(string name, string value1, string value2)
		{
			string format = Lookup(name);

			if (format == null)
				return null;

			return string.Format(format, value1, value2);
		}

	} // class ResourceStrings

	//
	// rule
	//
	// rule base class
	//

	abstract class Rule
	{
		public RuleType RuleKind;

		protected Rule(RuleType type)
		{
			this.RuleKind = type;
		}

		public abstract void Execute(RuleContext context);
	}

#pragma warning restore 0169
