using System;

namespace AlfaCore
{

/// <summary>
/// Carries only a message, no inner exception.
/// </summary>
public class AlfaLockException : System.Exception
{
	public AlfaLockException (string aMsg)
		:base(aMsg)
	{
	}
	
} // end of class
} // end of namespace
