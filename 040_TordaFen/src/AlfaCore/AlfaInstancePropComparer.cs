using System;
using System.Collections;

namespace AlfaCore
{

    /// <summary>
    /// Orders instances by the listed properties in turn, with later properties used only when
    /// earlier ones are equal.
    /// </summary>
    public class AlfaInstancePropComparer : IComparer
    {

        // member
        private QuanoLix.AlfaStrArray sortProps;

        // constructor
        public AlfaInstancePropComparer(string aSortProps)
        {

            // Property names are split on commas, e.g. "Name,Size" sorts by Name and then by Size.
            sortProps = new QuanoLix.AlfaStrArray(aSortProps, ',');

        }

        // IComparer
        public int Compare(object obj1, object obj2)
        {

            AlfaInstance val1 = (AlfaInstance)obj1;
            AlfaInstance val2 = (AlfaInstance)obj2;

            for (int i = 0; i < sortProps.Count; i++)
            {

                AlfaValue av1 = val1?.GetValue(sortProps[i]);
                AlfaValue av2 = val2?.GetValue(sortProps[i]);

                // A missing or undefined value sorts before a defined one; two undefined values
                // compare equal on this property.
                bool def1 = av1 != null && av1.Defined();
                bool def2 = av2 != null && av2.Defined();
                if (!def1 && !def2)
                    continue;
                if (!def1)
                    return -1;
                if (!def2)
                    return 1;

                // Values of different types are not compared by value; they are ordered by their
                // type.
                if (av1.Type != av2.Type)
                    return av1.Type.CompareTo(av2.Type);

                int res = 0;

                switch (av1.Type)
                {

                    case QuanoLix.AlfaValueType.String:
                        res = ((AlfaStrValue)av1).Datum.CompareTo(((AlfaStrValue)av2).Datum);
                        break;

                    case QuanoLix.AlfaValueType.Integer:
                        res = ((AlfaIntValue)av1).Datum.CompareTo(((AlfaIntValue)av2).Datum);
                        break;

                    case QuanoLix.AlfaValueType.Real:
                        res = ((AlfaRealValue)av1).Datum.CompareTo(((AlfaRealValue)av2).Datum);
                        break;

                    case QuanoLix.AlfaValueType.Date:
                    case QuanoLix.AlfaValueType.Time:
                    case QuanoLix.AlfaValueType.DateTime:
                        res = ((AlfaDateTimeValue)av1).Datum.CompareTo(((AlfaDateTimeValue)av2).Datum);
                        break;

                    // Types that have no comparison here are treated as equal on this property.
                    default:
                        res = 0;
                        break;

                }

                if (res != 0)
                    return res;

            }

            return 0;

        }

    }
}
