/*
 * Provides a typed list of publication entries that stamps its owner node as parent on every entry
 * added or assigned. This builds the parent links that TopParent walks. An array created with a
 * null owner, as in the def's GetAllNodes, collects entries without changing their parents.
 */
namespace AlfaCore;

public class AlfaPublicationEntryArray : QuanoLix.AlfaObjectArray
{
    internal AlfaPublicationEntryArray(IAlfaPublicationNode aParent)
    {
        parent = aParent;
    }

    private IAlfaPublicationNode parent;

    /// <summary>
    /// Creates a default entry and adds it, so it gets this array's parent, then returns it.
    /// </summary>
    public AlfaPublicationEntry Add()
    {
        AlfaPublicationEntry anEntry = new AlfaPublicationEntry();
        this.Add(anEntry);
        return anEntry;
    }

    /// <summary>
    /// The cast makes any argument that is not an entry throw InvalidCastException.
    /// </summary>
    public override int Add(object anEntry)
    {
        AlfaPublicationEntry entry = (AlfaPublicationEntry)anEntry;
        if (parent != null)
        {
            entry.SetParent(parent);
        }
        return base.Add(entry);
    }

    /// <summary>
    /// Goes through Add one entry at a time, so each entry is given the parent.
    /// </summary>
    public override void AddRange(System.Collections.ICollection anEntryArray)
    {
        foreach (AlfaPublicationEntry e in anEntryArray)
        {
            Add(e);
        }
    }

    public new AlfaPublicationEntry this[int index]
    {
        get
        {
            return (AlfaPublicationEntry)base[index];
        }
        set
        {
            if (parent != null)
            {
                value.SetParent(parent);
            }
            base[index] = value;
        }
    }

    /// <summary>
    /// Joins entry names with CRLF. A separator is added only once the text so far is non-empty, so
    /// names "", "A", "B" give "A\r\nB".
    /// </summary>
    public override string ToString()
    {
        string s = string.Empty;
        for (int i = 0; i < Count; i++)
        {
            if (!string.IsNullOrEmpty(s))
            {
                s += "\r\n";
            }
            s += this[i].ToString();
        }
        return s;
    }
}
