/*
 * Exception derived from ApplicationException, with a parameterless and a message constructor.
 */
using System;

namespace Ixdalia.Web.Performance
{
	public class ZipException : ApplicationException
	{
		#region constructor
		public ZipException()
		{
		}
		public ZipException(string message)
			: base(message)
		{
		}
		#endregion
	}
}
