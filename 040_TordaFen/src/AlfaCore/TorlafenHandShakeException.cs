/*
 * Plain exception type with default and message constructors, marked serializable.
 */
using System;

namespace AlfaCore
{
	[Serializable()]
	public class AlfaHandShakeException : Exception
	{
		public AlfaHandShakeException() : base()
		{
		}

		public AlfaHandShakeException(string aMsg) : base(aMsg)
		{
		}
	}
}
