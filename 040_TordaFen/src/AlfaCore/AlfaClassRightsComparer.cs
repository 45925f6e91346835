/*
 * Orders class-rights entries by ClassName using string.CompareTo; each argument must be an
 * AlfaClassRights.
 */
using System;
using System.Collections;

namespace AlfaCore
{
	/// <summary>
	/// Function to sort classRights
	/// </summary>
	class AlfaClassRightsComparer: IComparer
	{
		public int Compare(object aClassRights1,object aClassRights2)
		{
			return ((AlfaClassRights)aClassRights1).ClassName.CompareTo(((AlfaClassRights)aClassRights2).ClassName);
		}
	}
}
