/*
 * Returns a list of names for a given property descriptor.
 */
using QuanoLix;

namespace PrideRen
{
	public interface IAlfaNameValueCollectionDescriptor
	{
		AlfaStrArray GetNameList(AlfaObjPropDescriptor aProperty);
	}
}
