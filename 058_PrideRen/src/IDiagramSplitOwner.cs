/*
 * Returns the parents of an object as an AlfaIntArray.
 */
using QuanoLix;

namespace PrideRen
{
	public interface IDiagramSplitOwner
	{
		AlfaIntArray GetParents(object anObject);
	}
}
