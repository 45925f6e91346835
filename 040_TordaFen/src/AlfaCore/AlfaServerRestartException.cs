/*
 * Serializable exception deriving from AlfaServerException, so handlers for that type also catch
 * it; its constructors forward message, inner exception or serialization data to the base.
 */
using System;
using System.Runtime.Serialization;

namespace AlfaCore
{
	[Serializable]
	public class AlfaServerRestartException : AlfaServerException
	{
		public AlfaServerRestartException()
		{
		}

		public AlfaServerRestartException(string message)
			: base(message)
		{
		}

		public AlfaServerRestartException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected AlfaServerRestartException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
    }
}
