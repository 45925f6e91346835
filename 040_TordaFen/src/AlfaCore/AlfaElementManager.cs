/*
 * Declares a public class whose only member is an empty parameterless constructor.
 */
using QuanoLix;

namespace AlfaCore
{
	public class AlfaElementManager
	{
		public AlfaElementManager()	{
			
		}
	}
}
