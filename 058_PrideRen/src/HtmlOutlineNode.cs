/*
 * Models a tree of outline nodes, where each node holds display data and a child list. Building a
 * node with a parent appends it to that parent's child list and copies the parent's outline, so a
 * tree grows from a root built on an HtmlOutlineEx. The Add methods create typed children and
 * throw if the new type differs from the first child's type, which keeps every child of a node the
 * same type. HtmlOutlineNodeArray is the ArrayList that holds the children and casts them back on
 * read.
 */
using QuanoLix;
using AlfaCore;
using System.Collections;

namespace PrideRen;

/// <summary>
/// An untyped ArrayList underneath: the inherited Add takes any object, and only the indexer below
/// casts.
/// </summary>
public class HtmlOutlineNodeArray : ArrayList
{
    public HtmlOutlineNodeArray()
    {
    }
    /// <summary>
    /// Hides the ArrayList indexer; reading an element that is not an HtmlOutlineNode fails the
    /// cast with InvalidCastException.
    /// </summary>
    public new HtmlOutlineNode this[int index]
    {
        get
        {
            return (HtmlOutlineNode)base[index];
        }
        set
        {
            base[index] = value;
        }
    }

    /// <summary>
    /// Empties this list, then copies the references from anArray in order; the nodes are shared
    /// rather than cloned, and their parent fields stay as they were.
    /// </summary>
    public void Set(HtmlOutlineNodeArray anArray)
    {
        Clear();
        for (int i = 0; i < anArray.Count; i++)
            Add(anArray[i]);
    }
}

public class HtmlOutlineNode
{
    /// <summary>
    /// Set by the Add methods right after construction; the first child's type decides which Add
    /// method may add more children.
    /// </summary>
    private HtmlOutlineNodeType type;
    private HtmlOutlineEx outline;
    private HtmlOutlineNode parent;
    private AlfaDataSet ds;
    private object tag;
    private bool bAsterisk;
    private string name = "";
    private string nameAddition = "";
    private string nodeValue = "";
    private string description = "";
    private string href = "";
    private string picture = "";
    private string entryNavigationPicture = "";
    /// <summary>
    /// Filled by the child constructor and never replaced, since Nodes has no setter.
    /// </summary>
    private HtmlOutlineNodeArray nodes = new HtmlOutlineNodeArray();
    /// <summary>
    /// These flags start true, so a new node counts as expanded, visible, caption-visible and built
    /// until told otherwise.
    /// </summary>
    private bool bExpanded = true;
    private string htmlText = "";
    private string image = "";
    private string dsHrefPrefix = "";
    private string dsHrefSuffix = "";
    private bool bVisible = true;
    private bool bCaptionVisible = true;
    /// <summary>
    /// Each width pair starts out summing to 100 (20 and 80, 3 and 97); the setters keep no link
    /// between partners, so changing one leaves the other as it was.
    /// </summary>
    private int nameValFirstColWidth = 20;
    private int nameValSecondColWidth = 80;
    private int topicNavEntriesFirstColWidth = 3;
    private int topicNavEntriesSecondColWidth = 97;
    private int attrSectionColCount = 1;
    private string id = "";
    private string expandHref = "";
    private bool bBuilt = true;
    private string hint = "";
    private string parameters = "";
    private AlfaButtonArray buttons = new AlfaButtonArray();

    /// <summary>
    /// A root has no parent, so its Level is 0 and it joins no list; the outline is set only here
    /// and is passed down to each child.
    /// </summary>
    public HtmlOutlineNode(HtmlOutlineEx anOutline) //create root node
    {
        outline = anOutline;
    }

    /// <summary>
    /// Construction attaches the node: it is appended to aParent's Nodes and takes aParent's
    /// outline. With a null parent it stays detached and its outline stays null.
    /// </summary>
    public HtmlOutlineNode(HtmlOutlineNode aParent)
    {
        parent = aParent;
        if (parent is not null)
        {
            parent.nodes.Add(this);
            outline = parent.outline;
            int l = Level;
        }
    }

    public HtmlOutlineNodeType Type
    {
        get
        {
            return type;
        }
        set
        {
            type = value;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    public string NameAddition
    {
        get
        {
            return nameAddition;
        }
        set
        {
            nameAddition = value;
        }
    }

    public string Parameters
    {
        get
        {
            return parameters;
        }
        set
        {
            parameters = value;
        }
    }

    public AlfaButtonArray Buttons
    {
        get
        {
            return buttons;
        }
        set
        {
            buttons = value;
        }
    }

    public string Hint
    {
        get
        {
            return hint;
        }
        set
        {
            hint = value;
        }
    }

    public string Value
    {
        get
        {
            return nodeValue;
        }
        set
        {
            nodeValue = value;
        }
    }

    public string Description
    {
        get
        {
            return description;
        }
        set
        {
            description = value;
        }
    }

    public string Picture
    {
        get
        {
            return picture;
        }
        set
        {
            picture = value;
        }
    }

    public string EntryNavigationPicture
    {
        get
        {
            return entryNavigationPicture;
        }
        set
        {
            entryNavigationPicture = value;
        }
    }

    public string Href
    {
        get
        {
            return href;
        }
        set
        {
            href = value;
        }
    }

    public bool Expanded
    {
        get
        {
            return bExpanded;
        }
        set
        {
            bExpanded = value;
        }
    }

    public HtmlOutlineNodeArray Nodes
    {
        get
        {
            return nodes;
        }
    }

    public AlfaDataSet DataSet
    {
        get
        {
            return ds;
        }
        set
        {
            ds = value;
        }
    }

    public string HtmlText
    {
        get
        {
            return htmlText;
        }
        set
        {
            htmlText = value;
        }
    }

    public string Image
    {
        get
        {
            return image;
        }
        set
        {
            image = value;
        }
    }

    public int AttributesSectionColCount
    {
        get
        {
            return attrSectionColCount;
        }
        set
        {
            attrSectionColCount = value;
        }
    }

    public string Id
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    public string ExpandHref
    {
        get
        {
            return expandHref;
        }
        set
        {
            expandHref = value;
        }
    }

    public string DatasetRowHrefPrefix
    {
        get
        {
            return dsHrefPrefix;
        }
        set
        {
            dsHrefPrefix = value;
        }
    }

    public string DatasetRowHrefSuffix
    {
        get
        {
            return dsHrefSuffix;
        }
        set
        {
            dsHrefSuffix = value;
        }
    }

    public bool Visible
    {
        get
        {
            return bVisible;
        }
        set
        {
            bVisible = value;
        }
    }

    public bool CaptionVisible
    {
        get
        {
            return bCaptionVisible;
        }
        set
        {
            bCaptionVisible = value;
        }
    }

    public bool Built
    {
        get
        {
            return bBuilt;
        }
        set
        {
            bBuilt = value;
        }
    }

    /// <summary>
    /// Walks the parent chain on each read: a root gives 0, its child 1, and a grandchild 2.
    /// </summary>
    public int Level
    {
        get
        {
            int l = 0;
            for (HtmlOutlineNode p = parent; p is not null; p = p.parent)
                l++;
            return l;
        }
    }

    /// <summary>
    /// True only for a Topic whose first child is a NameValueEntry; when children come only through
    /// the Add methods, that first child's type holds for all of them.
    /// </summary>
    public bool TopicHasNameValueAsFirstEntry
    {
        get
        {
            bool bYes = false;
            if (Type == HtmlOutlineNodeType.Topic && nodes.Count > 0 && nodes[0].Type == HtmlOutlineNodeType.NameValueEntry)
                bYes = true;
            return bYes;
        }
    }

    public object Tag
    {
        get
        {
            return tag;
        }
        set
        {
            tag = value;
        }
    }

    public int NameValueFirstColWidth //In terms of percentages 1-100
    {
        get
        {
            return nameValFirstColWidth;
        }
        set
        {
            nameValFirstColWidth = value;
        }
    }

    public int NameValueSecondColWidth //In terms of percentages 1-100
    {
        get
        {
            return nameValSecondColWidth;
        }
        set
        {
            nameValSecondColWidth = value;
        }
    }

    public int TopicNavEntriesFirstColWidth //In terms of percentages 1-100
    {
        get
        {
            return topicNavEntriesFirstColWidth;
        }
        set
        {
            topicNavEntriesFirstColWidth = value;
        }
    }

    public int TopicNavEntriesSecondColWidth //In terms of percentages 1-100
    {
        get
        {
            return topicNavEntriesSecondColWidth;
        }
        set
        {
            topicNavEntriesSecondColWidth = value;
        }
    }

    public bool Asterisk
    {
        get
        {
            return bAsterisk;
        }
        set
        {
            bAsterisk = value;
        }
    }

    /// <summary>
    /// Only the first child is checked, and an empty list accepts any type. The object initializer
    /// runs after the constructor has appended the new node, and its right-hand sides read the
    /// parent's Id and Nodes, so the count already includes the new node. Example: with parent Id
    /// "t" and two existing children, the new entry gets "t_3", so these ids are 1-based.
    /// </summary>
    private HtmlOutlineNode AddNavigationEntry()
    {
        if (nodes.Count > 0 && nodes[0].type != HtmlOutlineNodeType.NavigationEntry)
            throw new PrideRenException(Tr.Translate("You can only add nodes of the type NavigationEntry to this topic."));
        return new HtmlOutlineNode(this) { Type = HtmlOutlineNodeType.NavigationEntry, Id = Id + "_" + Nodes.Count.ToString() };
    }

    /// <summary>
    /// Each overload calls the shorter one and then sets one more field, so all of them go through
    /// the type check.
    /// </summary>
    public HtmlOutlineNode AddNavigationEntry(string aName)
    {
        HtmlOutlineNode n = AddNavigationEntry();
        n.name = aName;
        return n;
    }

    public HtmlOutlineNode AddNavigationEntry(string aName, string aDescription)
    {
        HtmlOutlineNode n = AddNavigationEntry(aName);
        n.description = aDescription;
        return n;
    }

    public HtmlOutlineNode AddNavigationEntry(string aName, string aDescription, string aPicture)
    {
        HtmlOutlineNode n = AddNavigationEntry(aName, aDescription);
        n.picture = aPicture;
        return n;
    }

    /// <summary>
    /// Follows the same first-child rule as navigation entries, but no Id is derived, so the new
    /// node keeps the empty default.
    /// </summary>
    public HtmlOutlineNode AddAttributesGroupEntry()
    {
        if (nodes.Count > 0 && nodes[0].type != HtmlOutlineNodeType.AttributesGroup)
            throw new PrideRenException(Tr.Translate("You can only add nodes of the type AttributesGroup to this topic."));
        return new HtmlOutlineNode(this) { Type = HtmlOutlineNodeType.AttributesGroup };
    }

    public HtmlOutlineNode AddAttributesGroupEntry(string aName)
    {
        HtmlOutlineNode n = AddAttributesGroupEntry();
        n.name = aName;
        return n;
    }

    /// <summary>
    /// Same rule again; a Topic opened with a name/value entry makes TopicHasNameValueAsFirstEntry
    /// true.
    /// </summary>
    public HtmlOutlineNode AddNameValueEntry()
    {
        if (nodes.Count > 0 && nodes[0].type != HtmlOutlineNodeType.NameValueEntry)
            throw new PrideRenException(Tr.Translate("You can only add nodes of the type NameValueEntry to this topic."));
        return new HtmlOutlineNode(this) { Type = HtmlOutlineNodeType.NameValueEntry };
    }

    public HtmlOutlineNode AddNameValueEntry(string aName)
    {
        HtmlOutlineNode n = AddNameValueEntry();
        n.Name = aName;
        return n;
    }

    public HtmlOutlineNode AddNameValueEntry(string aName, string aValue)
    {
        HtmlOutlineNode n = AddNameValueEntry(aName);
        n.Value = aValue;
        return n;
    }
}
