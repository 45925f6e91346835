/*
 * Orders data-net nodes for sorting, either by the class id of their references or by a list of
 * value columns compared in turn. In column mode the first column that differs decides. Undefined
 * values sort before defined ones, values of different types are ordered by their type, and four
 * scalar types are ordered by their data.
 */
using System;
using System.Collections;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaDataNetNodeComparer: IComparer
	{
		private AlfaIntArray sortIndexes;
		private bool bClassSort;
		
		public AlfaDataNetNodeComparer(AlfaIntArray aSortIndexes)
		{
			sortIndexes = aSortIndexes;
		}
		public AlfaDataNetNodeComparer(bool aClassSort)
		{
			bClassSort = true;
		}		
		public int Compare(object obj1, object obj2)
		{
			// The same object, including two nulls, compares equal; otherwise a null node sorts
			// first.
			if(obj1 == obj2) return 0;
			AlfaDataNetNode node1 = (AlfaDataNetNode)obj1;
			AlfaDataNetNode node2 = (AlfaDataNetNode)obj2;
			if(node1 == null) return -1;
			if(node2 == null) return 1;
			if(bClassSort)
			{
				// Class mode compares only ClassId and ignores the values.
				return node1.Reference.ClassId.CompareTo(node2.Reference.ClassId);
			}
			// Example: with sortIndexes [2,0], nodes that tie in column 2 are ordered by column 0.
			// If every listed column ties, the result is 0.
			int cResult=0;
			for(int i=0; i<sortIndexes.Count; i++)
			{	
				AlfaValue val1 = node1.Values[sortIndexes[i]];
				AlfaValue val2 = node2.Values[sortIndexes[i]];
                // Two undefined values compare equal; otherwise an undefined value on the left sorts
                // first and one on the right sorts last. Values of different types are ordered by
                // their type enum.
                bool undef1 = val1 == null || !val1.Defined();
                bool undef2 = val2 == null || !val2.Defined();
                if (undef1 && undef2)
                    cResult = 0;
                else if (undef1)
                    return -1;
                else if (undef2)
                    return 1;
                else if (val1.Type != val2.Type)
                    return val1.Type.CompareTo(val2.Type);
                else
                {
                    AlfaValueType aType = val1.Type;
                    switch (aType)
                    {
                        case AlfaValueType.String:
                            cResult = ((AlfaStrValue)val1).Datum.CompareTo(((AlfaStrValue)val2).Datum);
                            break;
                        case AlfaValueType.Integer:
                            cResult = ((AlfaIntValue)val1).Datum.CompareTo(((AlfaIntValue)val2).Datum);
                            break;
                        case AlfaValueType.Real:
                            cResult = ((AlfaRealValue)val1).Datum.CompareTo(((AlfaRealValue)val2).Datum);
                            break;
                        case AlfaValueType.Date:
                            cResult = ((AlfaDateTimeValue)val1).Datum.CompareTo(((AlfaDateTimeValue)val2).Datum);
                            break;
                        // Types other than the four listed compare as equal.
                        default:
                            cResult = 0;
                            break;
                    }
                    if (cResult != 0)
                        return cResult;
                }
			}
			return cResult;
		}
	}
}
