/*
 * An exception that carries only a message, with the constructor needed to rebuild it from
 * serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Sage.MINOVIO.TransactionService
{
    [Serializable]
	public class MetadataException : Exception
	{
		protected MetadataException(SerializationInfo si, StreamingContext sc): base(si,sc)
		{
		}
		public MetadataException(string errorMessage): base(errorMessage)
		{
		}
	}
}
