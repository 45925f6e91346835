/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using QuanoLix;

namespace AlfaCore
{
public class AlfaInstanceXMLTransfer
{
	public AlfaInstanceXMLTransfer()
	{

	}	
}
}
