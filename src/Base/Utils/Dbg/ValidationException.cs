/*
 * Exception that Diag.ValidationError throws outside a validation scope, carrying its message.
 */
using System;

namespace Base.Utils.Dbg
{
	public class ValidationException : Exception
	{
		public ValidationException(string message)
		  : base(message)
		{
		}
	}
}
