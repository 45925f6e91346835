/*
 * Pairs a diagram object with an integer z-order so that a list of them sorts by that number;
 * ArisModel uses it to restack a diagram's objects.
 */
using System;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// ARISDgrmObj class
    /// </summary>
    public class ArisDgrmObj : IComparable<ArisDgrmObj>
    {
        private AlfaDiagramObject obj;
        private int zOrder;

        public ArisDgrmObj(AlfaDiagramObject anObj, int anOrder)
        {
            obj = anObj;
            zOrder = anOrder;
        }

        public AlfaDiagramObject Object
        {
            get { return obj; }
        }

        public int CompareTo(ArisDgrmObj anObj)
        {
            // A null argument counts as smaller, so it sorts ahead of every object.
            if (anObj == null)
            {
                return 1;
            }
            return zOrder.CompareTo(anObj.zOrder);
        }
    }
}
