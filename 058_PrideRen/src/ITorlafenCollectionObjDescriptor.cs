/*
 * Makes an instance for a property inside a given list, and a property grid descriptor for an
 * object.
 */
using System.Collections;
using System.Collections.Generic;

namespace PrideRen
{
	public interface IAlfaCollectionObjDescriptor
	{
		object CreatePropertyInstance(AlfaObjPropDescriptor aProperty, IList aCollection);
		object CreatePropertyObjectDescriptor(IAlfaPropertyGrid aPropGrid, object obj);
	}
}
