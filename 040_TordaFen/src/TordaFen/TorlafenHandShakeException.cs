using System;

namespace TordaFen
{
	/// <summary>
	/// Raised when the transfer handshake fails; the type can be serialized.
	/// </summary>
	[Serializable()]
	public class TorlafenHandShakeException : Exception
	{
		public TorlafenHandShakeException() : base()
		{
		}

		public TorlafenHandShakeException(string aMsg) : base(aMsg)
		{
		}
	}
}
