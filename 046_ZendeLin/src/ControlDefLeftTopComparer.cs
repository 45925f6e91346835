using QuanoLix;
using AlfaCore;
using System;

using PrideRen; 
using System.Xml.Serialization;

namespace ZendeLin
{
    /// <summary>
    /// Class represents a comparer used for sorting the TorlafenControlDefs. Controls are sorted in the order: left, top.
    /// </summary>
    public class ControlDefLeftTopComparer : System.Collections.IComparer
    {
        public ControlDefLeftTopComparer() { }

        int System.Collections.IComparer.Compare(object x, object y)
        {
            AlfaControlDef c1 = x as AlfaControlDef;
            AlfaControlDef c2 = y as AlfaControlDef;

            // A null on either side sorts first, so two nulls compare as -1 both ways; mixed lists
            // of nulls and controls may not give a stable order.
            if (c1 == null) return -1;
            if (c2 == null) return 1;

            // Left decides first and Top only breaks ties, so controls are ordered column by
            // column: (10,50) comes before (20,5).
            int i = c1.Left.CompareTo(c2.Left);
            if (i == 0) i = c1.Top.CompareTo(c2.Top);
            return i;
        }
    }
}
