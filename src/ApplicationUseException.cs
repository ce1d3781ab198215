/*
 * Defines an exception with the usual four constructors: empty, message, message plus inner
 * exception, and serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Sage.MINOVIO.TransactionService
{
    [Serializable]
	public class ApplicationUseException : Exception
	{
		public ApplicationUseException()
		{
		}

		/// <summary>
		/// Rebuilds the exception from serialized data through the base constructor.
		/// </summary>
		protected ApplicationUseException(SerializationInfo si, StreamingContext sc): base(si,sc)
		{
		}
		public ApplicationUseException(string errorMessage): base(errorMessage)
		{
		}
		public ApplicationUseException(string errorMessage, System.Exception innerException): base(errorMessage, innerException)
		{
		}
	}

   
}
