/*
 * A list of AlfaExplNode items that can append another such list in order or overwrite a run of
 * its existing slots with one.
 */
using System;
using System.Collections.Generic;
using AlfaCore;

namespace PrideRen;

public class AlfaExplNodeArray : List<AlfaExplNode>
{
    public AlfaExplNodeArray() : base()
    {
    }

    public AlfaExplNodeArray(int aSize) : base(aSize)
    {
    }

    public void Add(AlfaExplNodeArray anArray)
    {
        for (int a = 0; a < anArray.Count; a++)
        {
            Add(anArray[a]);
        }
    }

    public virtual void SetRange(int index, AlfaExplNodeArray range)
    {
        // Never grows the list: index 3 with 2 items needs a Count of at least 5.
        if (index + range.Count > this.Count)
        {
            throw new ArgumentOutOfRangeException(Tr.Translate("range"));
        }

        for (int a = index; a < index + range.Count; a++)
        {
            this[a] = range[a - index];
        }
    }
}
