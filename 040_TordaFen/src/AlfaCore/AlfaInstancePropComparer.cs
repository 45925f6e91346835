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

                // A missing or undefined value on the left always sorts first, even when the right
                // one is missing too, so two undefined values never compare equal.
                if (av1 == null || !av1.Defined())
                    return -1;
                if (av2 == null || !av2.Defined())
                    return 1;

                // Values of different types are not compared; the left one is always ranked after
                // the right, so swapping the arguments gives an inconsistent order.
                if (av1.Type != av2.Type)
                    return 1;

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

                    // Types that have no comparison here always rank the left value after the
                    // right.
                    default:
                        res = 1;
                        break;

                }

                if (res != 0)
                    return res;

            }

            return 0;

        }

    }
}
