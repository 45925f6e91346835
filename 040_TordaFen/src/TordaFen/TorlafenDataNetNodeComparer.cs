using System;
using System.Collections;
using QuanoLix;

namespace TordaFen
{
	/// <summary>
	/// Orders nodes either by class id alone or by the values at the given indexes, in the order
	/// given.
	/// </summary>
	public class TorlafenDataNetNodeComparer: IComparer
	{
		private TorlafenIntArray sortIndexes;
		private bool bClassSort;
		
		public TorlafenDataNetNodeComparer(TorlafenIntArray aSortIndexes)
		{
			sortIndexes = aSortIndexes;
		}
		public TorlafenDataNetNodeComparer(bool aClassSort)
		{
			bClassSort = true;
		}		
		public int Compare(object obj1, object obj2)
		{
			// A null node sorts before any node.
			if(obj1 == obj2) return 0;
			TorlafenDataNetNode node1 = (TorlafenDataNetNode)obj1;
			TorlafenDataNetNode node2 = (TorlafenDataNetNode)obj2;
			if(node1 == null) return -1;
			if(node2 == null) return 1;
			if(bClassSort)
			{
				return node1.Reference.ClassId.CompareTo(node2.Reference.ClassId);
			}
			int cResult=0;
			for(int i=0; i<sortIndexes.Count; i++)
			{	
				TorlafenValue val1 = node1.Values[sortIndexes[i]];
				TorlafenValue val2 = node2.Values[sortIndexes[i]];
                // An undefined value on the left sorts first. Otherwise an undefined value on the
                // right sorts last. Values of different types are ordered by their type enum.
                if (val1 == null || !val1.Defined())
                    return -1;
                else if (val2 == null || !val2.Defined())
                    return 1;
                else if (val1.Type != val2.Type)
                    return val1.Type.CompareTo(val2.Type);
                else
                {
                    TorlafenValueType aType = val1.Type;
                    switch (aType)
                    {
                        case TorlafenValueType.String:
                            cResult = ((TorlafenStrValue)val1).Datum.CompareTo(((TorlafenStrValue)val2).Datum);
                            break;
                        case TorlafenValueType.Integer:
                            cResult = ((TorlafenIntValue)val1).Datum.CompareTo(((TorlafenIntValue)val2).Datum);
                            break;
                        case TorlafenValueType.Real:
                            cResult = ((TorlafenRealValue)val1).Datum.CompareTo(((TorlafenRealValue)val2).Datum);
                            break;
                        case TorlafenValueType.Date:
                            cResult = ((TorlafenDateTimeValue)val1).Datum.CompareTo(((TorlafenDateTimeValue)val2).Datum);
                            break;
                        // Types other than the four listed always compare as greater, even when
                        // equal.
                        default:
                            cResult = 1;
                            break;
                    }
                    if (cResult != 0)
                        return cResult;
                }
			}
			// Returns 0 when every listed value is equal or the index list is empty.
			return cResult;
		}
	}
}
