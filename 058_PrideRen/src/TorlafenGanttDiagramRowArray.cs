/*
 * Typed ArrayList of rows: the indexer casts each entry to a row, and lookup by reference returns
 * the first matching index or -1.
 */
using System.Collections;
using QuanoLix;

namespace PrideRen;

public class AlfaGanttDiagramRowArray : ArrayList
{
    public AlfaGanttDiagramRowArray()
    {
    }
    public new AlfaGanttDiagramRow this[int index]
    {
        get { return ((AlfaGanttDiagramRow)(base[index])); }
        set { base[index] = value; }
    }
    public int GetRowIndexByReference(AlfaReference aRef)
    {
        for (int i = 0; i < Count; i++)
        {
            if (this[i].RefImage.Reference.Equals(aRef))
                return i;
        }
        return -1;
    }
   
}
