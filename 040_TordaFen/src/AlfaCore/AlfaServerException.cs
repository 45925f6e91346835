/*
 * Serializable exception type deriving from AlfaExceptionBaseException, with the usual
 * constructors, each forwarding its message, inner exception or serialization data to the base.
 */
using System;
using System.Runtime.Serialization;
using QuanoLix;

namespace AlfaCore
{

	[Serializable]
	public class AlfaServerException : AlfaExceptionBaseException
	{
		public AlfaServerException()
		{
		}

		public AlfaServerException(string message)
			: base(message)
		{
		}

		public AlfaServerException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected AlfaServerException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
};
