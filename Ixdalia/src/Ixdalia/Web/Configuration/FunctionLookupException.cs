using System;
using System.Runtime.Serialization;

namespace Ixdalia.Web.Configuration {

	/// <summary>
	/// Represents the exception that is thrown when a value cannot be looked up from a function.
	/// </summary>
	[Serializable()]
	public class FunctionLookupException : Exception {
		/// <summary>
		/// Initializes a new instance of the <see cref="FunctionLookupException"/> class with a specified error 
		/// message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		public FunctionLookupException(string message, Exception innerException)
			: base(message, innerException) {
		}

		protected FunctionLookupException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}
	}
}
