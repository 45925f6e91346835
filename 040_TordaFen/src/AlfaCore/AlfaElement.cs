/*
 * Declares an empty public class with only a parameterless constructor.
 */
namespace AlfaCore
{
	public class AlfaElement
	{
		public AlfaElement() {}
	}
}
