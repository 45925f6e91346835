/*
 * Models a graph of project stereotypes that is loaded from and saved to nested XML, plus a tree
 * of project nodes built from database rows. ReadXml recurses into nested Stereotype elements,
 * linking each child to its enclosing stereotype, and keeps StereotypeRef names as plain strings.
 * WriteXml shares the Marked flag across the whole graph: a stereotype already marked is written
 * again only as a StereotypeRef, so flags left set by an earlier write change the output.
 * ProjectNode trees are filled by one query per node, and their date and mandate methods walk
 * parent and child links recursively.
 */
using System;
using System.Text;
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public class ProjectStereotype : IAlfaXmlSerializable
    {
        /// <summary>
        /// Element name for a stereotype; ReadXml also uses it to recognise nested child
        /// stereotypes and its own closing tag.
        /// </summary>
        public const string XMLTAG = "Stereotype";
        /// <summary>
        /// Element name for a pointer to a stereotype written in full elsewhere in the same output;
        /// it carries only a Name attribute.
        /// </summary>
        const string REFXMLTAG     = "StereotypeRef";

        /// <summary>
        /// These flags start false; ReadXml leaves a flag unchanged when its attribute is missing
        /// or does not parse as a boolean.
        /// </summary>
        bool rdsExpand;
        bool bHasMandates;
        bool bHasSolutions;
        bool bHasAsIsArchitecture;
        bool bHasToBeArchitecture;
        bool bHasMonitoring;
        bool bHasCostCenters;
        bool bDefaultForDemand;
        bool bDefaultForCapture;

        #region Fields

        string name                = "";
        string caption             = "";
        string captionPlural       = "";
        string description         = "";
        string rightsPath          = "";
        /// <summary>
        /// A stereotype can have several parents; ReadXml adds the enclosing stereotype here before
        /// reading a nested child, and HasParent and HasMarkedParent walk these links upward.
        /// </summary>
        ProjectStereotypeArray parents     = new ProjectStereotypeArray();
        /// <summary>
        /// Children read inline from nested Stereotype elements, in document order, and written
        /// back as nested elements by WriteXml.
        /// </summary>
        ProjectStereotypeArray stereotypes = new ProjectStereotypeArray();
        /// <summary>
        /// Names collected from StereotypeRef child elements; blank names are skipped when reading.
        /// </summary>
        AlfaStrArray stereotypeRefs        = new AlfaStrArray();
        /// <summary>
        /// Filled from the comma-separated ArchitectureClasses attribute and written back the same
        /// way when non-empty.
        /// </summary>
        AlfaStrArray architectureClasses   = new AlfaStrArray();
        string id                  = "";

        #endregion  Fields
        /// <summary>
        /// Set by WriteXml as each stereotype is written, so a later encounter writes only a
        /// reference. Mark sets or clears it for a whole subtree, and HasMarkedParent reads it.
        /// </summary>
        internal bool Marked;

        #region Constructors

        public ProjectStereotype()
            : base()
        {
        }

        #endregion Constructors

        #region IAlfaXmlSerializable Members

        public string XmlElementTag
        {
            get { return XMLTAG; }
        }

        #endregion IAlfaXmlSerializable Members

        /// <summary>
        /// Example: name "Program" and an empty id give "Program-".
        /// </summary>
        public override string ToString()
        {
            return name + "-" + id;
        }

        #region Properties

        public AlfaStrArray StereotypeRefs
        {
            get { return stereotypeRefs; }
        }

        public ProjectStereotypeArray Parents
        {
            get { return parents; }
            set { parents = value; }
        }

        public ProjectStereotypeArray Stereotypes
        {
            get { return stereotypes; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public string CaptionPlural
        {
            get { return captionPlural; }
            set { captionPlural = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public bool RDS_Expand
        {
            get { return rdsExpand; }
            set { rdsExpand = value; }
        }

        public bool HasMandates
        {
            get { return bHasMandates; }
            set { bHasMandates = value; }
        }

        public bool HasSolutions
        {
            get { return bHasSolutions; }
            set { bHasSolutions = value; }
        }

        public bool HasMonitoring
        {
            get { return bHasMonitoring; }
            set { bHasMonitoring = value; }
        }

        public bool HasAsIsArchitecture
        {
            get { return bHasAsIsArchitecture; }
            set { bHasAsIsArchitecture = value; }
        }

        public bool HasToBeArchitecture
        {
            get { return bHasToBeArchitecture; }
            set { bHasToBeArchitecture = value; }
        }

        public bool HasCostCenters
        {
            get { return bHasCostCenters; }
            set { bHasCostCenters = value; }
        }

        public string RightsPath
        {
            get { return rightsPath; }
            set { rightsPath = value; }
        }

        public bool DefaultForDemand
        {
            get { return bDefaultForDemand; }
            set { bDefaultForDemand = value; }
        }

        /// <summary>
        /// Stored in XML under the attribute IsDefault, not under the property name.
        /// </summary>
        public bool IsDefaultForCapture
        {
            get { return bDefaultForCapture; }
            set { bDefaultForCapture = value; }
        }

        public AlfaStrArray ArchitectureClasses
        {
            get { return architectureClasses; }
            set { architectureClasses = value; }
        }

        #endregion Properties
        #region XML
        /// <summary>
        /// Expects the reader on a Stereotype start element. Attributes are read first; then,
        /// unless the element is self-closing, child nodes are consumed until this element's own
        /// closing tag, so on return the reader sits on that end tag or on the empty element.
        /// Unrecognised attributes and other child elements are passed over.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                string aName = reader.Name;
                switch (aName)
                {
                    case "id":
                        id = reader.Value;
                        break;
                    case "Name":
                        name = reader.Value;
                        break;
                    case "RDS_Expand":
                        // Lower-casing lets values such as "True" or "FALSE" pass XmlConvert,
                        // which accepts "true", "false", "1" and "0"; any other value throws and
                        // the empty catch keeps the previous value.
                        try
                        { rdsExpand = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); }
                        catch
                        { }
                        break;
                    case "HasSolutions":
                        try
                        { bHasSolutions = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); }
                        catch
                        { }
                        break;
                    case "HasAsIsArchitecture":
                        try
                        { bHasAsIsArchitecture = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); }
                        catch
                        { }
                        break;
                    case "HasToBeArchitecture":
                        try
                        { bHasToBeArchitecture = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); }
                        catch
                        { }
                        break;
                    case "HasMonitoring":
                        try
                        { bHasMonitoring = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); }
                        catch
                        { }
                        break;
                    case "HasCostCenters":
                        try
                        { bHasCostCenters = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); }
                        catch
                        { }
                        break;
                    case "DefaultForDemand":
                        try
                        { bDefaultForDemand = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); }
                        catch
                        { }
                        break;
                    case "RightsPath":
                        rightsPath = reader.Value;
                        break;
                    // The IsDefault attribute feeds the capture default flag, matching what
                    // WriteXml writes.
                    case "IsDefault":
                        try
                        { bDefaultForCapture = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); }
                        catch
                        { }
                        break;
                    case "ArchitectureClasses":
                        // A blank or whitespace-only value leaves the existing list as it is
                        // instead of replacing it with an empty one.
                        string s = reader.Value.Trim();
                        if (!string.IsNullOrEmpty(s))
                            architectureClasses = AlfaStrArray.FromCommaString(s);
                        break;
                }
            }
            // MoveToElement returns from the last attribute to the element node so IsEmptyElement
            // reports on the element; a self-closing element has no children and no end tag to
            // wait for.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // Nested Stereotype elements are read by a recursive ReadXml call that consumes their
            // own end tags, so the first Stereotype end tag seen at this level closes this
            // element.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == XMLTAG)
                        {
                            ProjectStereotype st = new ProjectStereotype();
                            // The parent link is set before reading, so inside the recursive call
                            // grandchildren can already see their full ancestry through HasParent.
                            st.Parents.Add(this);
                            st.ReadXml(reader);
                            // The child is always read to its end tag to keep the reader in step,
                            // but it is kept only if neither this stereotype nor any ancestor has
                            // the same name, which keeps a name from repeating along its own
                            // ancestor chain.
                            if (!HasParent(st.name))
                                stereotypes.Add(st);
                        }
                        else
                        if (reader.Name == REFXMLTAG)
                        {
                            string s = ReadStereotypeRef(reader);
                            if (!string.IsNullOrWhiteSpace(s))
                            {
                                stereotypeRefs.Adjoin(s);
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == XMLTAG)
                        {
                            // Returning here leaves the reader on this element's end tag, which is
                            // where the caller's loop expects it.
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the Name attribute of a StereotypeRef element and moves past it. For a non-empty
        /// element it reads until the next StereotypeRef start or end tag, leaving the reader on
        /// that tag. Returns "" when there is no Name attribute.
        /// </summary>
        private string ReadStereotypeRef(XmlReader reader)
        {
            string str = "";
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                {
                    str = reader.Value;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return str;
            while (reader.Read())
            {
                XmlNodeType type = reader.NodeType;
                if (type == XmlNodeType.Element || type == XmlNodeType.EndElement)
                {
                    if (reader.Name == REFXMLTAG)
                    {
                        return str;
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Writes this stereotype and, depth first, every unmarked child inline; marked children
        /// become StereotypeRef elements placed after all inline children. Example: if B is a child
        /// of both A and C and A is written first, B appears in full under A and only as a
        /// StereotypeRef named B under C. Flags are not reset here, so writing again without
        /// Mark(false) on the roots turns every child into a reference.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            // Marking before the children are written means a child that lists this stereotype
            // among its own children writes a reference instead of recursing back into it.
            this.Marked = true;
            writer.WriteStartElement(XMLTAG);
            writer.WriteAttributeString("Name", name);
            writer.WriteAttributeString("RDS_Expand", XmlConvert.ToString(rdsExpand));
            writer.WriteAttributeString("HasSolutions", XmlConvert.ToString(bHasSolutions));
            writer.WriteAttributeString("HasAsIsArchitecture", XmlConvert.ToString(bHasAsIsArchitecture));
            writer.WriteAttributeString("HasToBeArchitecture", XmlConvert.ToString(bHasToBeArchitecture));
            writer.WriteAttributeString("HasMonitoring", XmlConvert.ToString(bHasMonitoring));
            writer.WriteAttributeString("HasCostCenters", XmlConvert.ToString(bHasCostCenters));
            writer.WriteAttributeString("DefaultForDemand", XmlConvert.ToString(bDefaultForDemand));
            writer.WriteAttributeString("RightsPath", rightsPath);
            writer.WriteAttributeString("IsDefault", XmlConvert.ToString(bDefaultForCapture));

            // Omitted when empty; ReadXml then keeps its default empty list.
            if (architectureClasses.Count > 0)
            {
                writer.WriteAttributeString("ArchitectureClasses", architectureClasses.ToCommaString());
            }
            // Reference names are gathered during the loop and written after it, so in the output
            // all inline children come before any StereotypeRef elements.
            AlfaStrArray aList = new AlfaStrArray();
            foreach (ProjectStereotype t in stereotypes)
            {
                if (t.Marked)
                    aList.Add(t.Name);
                else
                    t.WriteXml(writer);
            }
            foreach (string aName in aList)
            {
                writer.WriteStartElement(REFXMLTAG);
                writer.WriteAttributeString("Name", aName);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion XML

        #region Methods
        /// <summary>
        /// Returns true when this stereotype itself has the name, then searches every ancestor
        /// recursively through Parents. Example: for C whose parent is B whose parent is A,
        /// HasParent is true for A, B and C alike.
        /// </summary>
        public bool HasParent(String aStereotype)
        {
            if (name == aStereotype)
                return true;
            foreach (ProjectStereotype st in parents)
                if (st.HasParent(aStereotype))
                    return true;
            return false;
        }

        /// <summary>
        /// Pre-order: adds this stereotype, then each child subtree in list order; the supplied
        /// array is not cleared first.
        /// </summary>
        public void GetAllChildren(ProjectStereotypeArray array)
        {
            array.Add(this);
            foreach (ProjectStereotype st in stereotypes)
                st.GetAllChildren(array);
        }

        /// <summary>
        /// True when this stereotype or any ancestor along any parent path is marked.
        /// </summary>
        public bool HasMarkedParent()
        {
            if (this.Marked)
                return this.Marked;
            foreach (ProjectStereotype st in parents)
                if (st.HasMarkedParent())
                    return true;
            return false;
        }

        /// <summary>
        /// Sets the flag on this stereotype and every descendant reached through Stereotypes;
        /// parents are left as they are.
        /// </summary>
        public void Mark(bool bMark)
        {
            this.Marked = bMark;
            foreach (ProjectStereotype st in stereotypes)
                st.Mark(bMark);
        }
        #endregion Methods
    }

    public class ProjectStereotypeArray : AlfaObjectArray
    {
        #region Constructors

        public ProjectStereotypeArray()
            : base(4)
        {
        }

        public ProjectStereotypeArray(ProjectStereotype aSt)
            : base(4)
        {
            this.Add(aSt);
        }

        #endregion Constructors

        #region Properties

        public new ProjectStereotype this[int index]
        {
            get { return (ProjectStereotype)base[index]; }
            set { base[index] = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Linear, case-sensitive search; null when no name matches.
        /// </summary>
        public ProjectStereotype Find(String aName)
        {
            for (int i = 0; i < this.Count; i++)
                if (this[i].Name == aName)
                    return this[i];
            return null;
        }

        /// <summary>
        /// Uses the first item with a matching name. Example: for names A, B, C, GetNext("B") is C,
        /// while GetNext("C") and GetNext("X") are null.
        /// </summary>
        internal ProjectStereotype GetNext(String aStereotype)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Name == aStereotype)
                {
                    if (i + 1 < this.Count)
                        return this[i + 1];
                    else
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Mirror of GetNext: for A, B, C, GetPrevious("B") is A and GetPrevious("A") is null.
        /// </summary>
        internal ProjectStereotype GetPrevious(String aStereotype)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Name == aStereotype)
                {
                    if (i > 0)
                        return this[i - 1];
                    else
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Joins the translated plural captions of items whose plural caption is not blank,
        /// separated by " / ". Example: plurals X, blank and Y give the translation of X, then " /
        /// ", then the translation of Y; blank entries add no separator.
        /// </summary>
        public String GetCaptionPlural()
        {
            String aCap = "";
            string delim = " / ";

            for (int i = 0; i < this.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(this[i].CaptionPlural))
                {
                    if (aCap != "")
                        aCap += delim;
                    aCap += this[i].CaptionPlural.TranslateMM();
                }
            }
            return aCap;
        }

        /// <summary>
        /// Same joining rule as GetCaptionPlural, applied to Caption.
        /// </summary>
        public String GetCaption()
        {
            String aCap = "";
            string delim = " / ";

            for (int i = 0; i < this.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(this[i].Caption))
                {
                    if (aCap != "")
                        aCap += delim;
                    aCap += this[i].Caption.TranslateMM();
                }
            }
            return aCap;
        }

        /// <summary>
        /// Same joining rule as GetCaptionPlural, applied to Description.
        /// </summary>
        public String GetDescription()
        {
            String aCap = "";
            string delim = " / ";

            for (int i = 0; i < this.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(this[i].Description))
                {
                    if (aCap != "")
                        aCap += delim;
                    aCap += this[i].Description.TranslateMM();
                }
            }
            return aCap;
        }

        /// <summary>
        /// True as soon as any item has RDS_Expand set; false for an empty list.
        /// </summary>
        public Boolean RDS_Expand()
        {
            for (int i = 0; i < this.Count; i++)
                if (this[i].RDS_Expand)
                    return true;
            return false;
        }

        /// <summary>
        /// Example: names A and B give "'A','B'"; an empty list gives "".
        /// </summary>
        public string ToCommaQoutedString()
        {
            string aCap = "";
            for (int i = 0; i < this.Count; i++)
            {
                if (aCap != "")
                    aCap += ",";
                aCap += "'" + this[i].Name + "'";
            }
            return aCap;
        }

        /// <summary>
        /// Example: names A and B give "A,B". The comma is added only after non-empty text, so an
        /// empty first name followed by B gives "B".
        /// </summary>
        public string ToCommaString()
        {
            string aCap = "";
            for (int i = 0; i < this.Count; i++)
            {
                if (aCap != "")
                    aCap += ",";
                aCap += this[i].Name;
            }
            return aCap;
        }

        public AlfaStrArray ToStrArray()
        {
            AlfaStrArray aList = new AlfaStrArray();
            for (int i = 0; i < this.Count; i++)
            {
                aList.Add(this[i].Name);
            }
            return aList;
        }
        #endregion Methods

    }

    /// <summary>
    /// A project in an in-memory tree: AddChild keeps Parent, Children and Level consistent, while
    /// Reference, ParentRef and the descriptive fields come from constructors or from the database
    /// rows read in CreateChildNodes.
    /// </summary>
    public class ProjectNode
    {
        private ProjectNode parent  = null;
        private AlfaInstance instance = null;
        private AlfaReference reference = AlfaReference.Empty;
        private int level = 0;
        /// <summary>
        /// Filled by AddChild, which also sets Level and Parent; adding directly through Children
        /// skips both.
        /// </summary>
        private ProjectNodeArray children = new ProjectNodeArray();

        private string name       = "";
        private string stereotype = "";
        /// <summary>
        /// DateTime.MinValue marks an unset date; the date checks below treat it as no bound.
        /// </summary>
        private DateTime start     = DateTime.MinValue;
        private DateTime end       = DateTime.MinValue;
        private string status  = "";
        private string type    = "";
        private AlfaReference parentRef = AlfaReference.Empty;

        public ProjectNode()
        {
        }

        public ProjectNode(AlfaReference aRef)
        {
            reference = aRef;
        }

        public ProjectNode(AlfaReference aRef, string aName, string aStereotype)
        {
            reference = aRef;
            name = aName;
            stereotype = aStereotype;
        }

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        /// <summary>
        /// Built anew on each read from the current reference and name.
        /// </summary>
        public AlfaRefImage RefImage
        {
            get { return new AlfaRefImage(reference, name); }
        }


        public AlfaInstance Instance
        {
            get { return instance; }
            set { instance = value; }
        }

        public ProjectNode Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public int Level
        {
            get { return level; }
            set { level = value; }
        }

        public ProjectNodeArray Children
        {
            get { return children; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Stereotype
        {
            get { return stereotype; }
            set { stereotype = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        public DateTime Start
        {
            get { return start; }
            set { start = value; }
        }

        public DateTime End
        {
            get { return end; }
            set { end = value; }
        }

        public AlfaReference ParentRef
        {
            get { return parentRef; }
            set { parentRef = value; }
        }

        /// <summary>
        /// Level is set relative to this node, so a child added under a root at level 0 gets 1; the
        /// child's own descendants keep whatever levels they already had.
        /// </summary>
        public void AddChild(ProjectNode aChild)
        {
            aChild.level = this.level + 1;
            children.Add(aChild);
            aChild.Parent = this;
        }

        /// <summary>
        /// Replaces this node's children with the Project rows whose Parent contains this node's
        /// reference, then calls itself on each child, so the whole subtree below is loaded with
        /// one query per node. Recursion ends at nodes whose query returns no rows.
        /// </summary>
        public void CreateChildNodes(IAlfaContext aCntx)
        {
            AlfaSql sql = new AlfaSql("Project", "Name,Stereotype,Status,StartDate,EndDate,Type,Parent", "Name");
            // The reference is inserted as text, through its string form, between single quotes.
            sql.Where = "Parent CONTAINS '" + reference + "'";
            AlfaDataSet set = aCntx.GetDataSet(sql);
            // Existing children are dropped, so a second call reloads rather than appending.
            children.Clear();
            for (int i = 0; i < set.Count; i++)
            {
                ProjectNode childNode = new ProjectNode(set[i].Reference, set.GetString(i, "Name"), set.GetString(i, "Stereotype", false));
                childNode.start = set.GetDate(i, "StartDate");
                childNode.end = set.GetDate(i, "EndDate");
                childNode.status = set.GetString(i, "Status", false);
                childNode.type = set.GetString(i, "Type");
                childNode.parentRef = set.GetReference(i, "Parent");
                // AddChild runs before the recursive load, so each child's Level is set before its
                // own children are added.
                AddChild(childNode);
                childNode.CreateChildNodes(aCntx);
            }
        }

        /// <summary>
        /// Writes aMask into MANDATEMASK for this node and each descendant, stopping at any node
        /// whose stereotype has its own mandates; that node and all below it are not updated.
        /// Example: for A without mandates over B with mandates over C, calling on A updates only
        /// A. Also stops when the manager has no project class or the stereotype is not found.
        /// </summary>
        public void ParentMandateChanged(ProjectManager mngr, int aMask)
        {
            if( mngr.ProjectClass == null )
                return;

            ProjectStereotype stereotype = mngr.GetStereotype(this.stereotype);
            if( stereotype == null )
                return ;
                
            if (stereotype.HasMandates)
                return;

            AlfaObjectUpdateSql objectSql = new AlfaObjectUpdateSql(mngr.ProjectClassName, this.reference);
            objectSql.StrongCheck = false;
            objectSql.Update = "MANDATEMASK = " + aMask.ToString();
            // One direct update is executed per visited node, before its children are visited.
            mngr.Cntx.ModelSource.ExecuteCommandSqlDirect(objectSql, true);

            for (int i = 0; i < children.Count; i++)
            {
                children[i].ParentMandateChanged(mngr, aMask);
            }
        }

        #region GetList

        /// <summary>
        /// Pre-order list starting with this node.
        /// </summary>
        public ProjectNodeArray GetAllChildren()
        {
            ProjectNodeArray lst = new ProjectNodeArray();
            this.GetAllChildren(lst);
            return lst;
        }

        /// <summary>
        /// Adds this node, then each child subtree in order; the array is not cleared, so repeated
        /// calls append.
        /// </summary>
        public void GetAllChildren(ProjectNodeArray tmp)
        {
            tmp.Add(this);
            for (int i = 0; i < children.Count; i++)
            {
                children[i].GetAllChildren(tmp);
            }
        }
        #endregion GetList

        /// <summary>
        /// Counts levels including this node: a leaf gives 1 and a node with one leaf child gives
        /// 2. Each child starts from 1 and the overload below adds one per level it descends.
        /// </summary>
        public int GetMaxDepth()
        {
            int res = 1;
            for (int i = 0; i < children.Count; i++)
            {
                int tmp = 1;
                children[i].GetMaxDepth(ref tmp);
                res = Math.Max(res, tmp);
            }
            return res;
        }

        /// <summary>
        /// Increments aLevel for this node, then gives each child its own copy of that value so
        /// siblings do not add to each other; aLevel ends as the deepest level reached. Example: a
        /// leaf called with 1 returns 2, a node with one leaf child called with 1 returns 3.
        /// </summary>
        public int GetMaxDepth(ref int aLevel)
        {
            aLevel++;
            int baseLevel = aLevel;
            for (int i = 0; i < children.Count; i++)
            {
                int tmp = baseLevel;
                children[i].GetMaxDepth(ref tmp);
                aLevel = Math.Max(aLevel, tmp);
            }
            return aLevel;
        }

        /// <summary>
        /// False when no start date is set. Otherwise checks only against the direct parent: the
        /// start may not be before the parent's start nor after its end, and an unset parent bound
        /// is skipped. Example: a parent running from day 10 to day 20 and a start on day 5 give
        /// false.
        /// </summary>
        public bool CheckStartDate()
        {
            if (start == DateTime.MinValue)
                return false;
            if (parent == null)
                return true;
            if (parent.start != DateTime.MinValue && start < parent.start)
                return false;
            if (parent.end != DateTime.MinValue && start > parent.end)
                return false;
            return true;
        }

        /// <summary>
        /// Same rules as CheckStartDate applied to the end date; the end is not compared with this
        /// node's own start.
        /// </summary>
        public bool CheckEndDate()
        {
            if (end == DateTime.MinValue)
                return false;
            if (parent == null)
                return true;
            if (parent.start != DateTime.MinValue && end < parent.start)
                return false;
            if (parent.end != DateTime.MinValue && end > parent.end)
                return false;
            return true;
        }

        /// <summary>
        /// Walks up through every ancestor, so the date must lie within each level's set bounds,
        /// bounds included; unset bounds are ignored and an unset aDate is never inside.
        /// </summary>
        public bool IsDateInside(DateTime aDate)
        {
            if (aDate == DateTime.MinValue)
                return false;
            if (start != DateTime.MinValue && aDate < start)
                return false;
            if (end != DateTime.MinValue && aDate > end)
                return false;
            if (parent != null)
                return parent.IsDateInside(aDate);
            return true;
        }

        /// <summary>
        /// Depth-first, pre-order search returning the first node, this one included, whose
        /// Reference equals aRef, or null.
        /// </summary>
        public ProjectNode Find(AlfaReference aRef)
        {
            if (this.reference.Equals(aRef))
                return this;
            foreach (ProjectNode child in children)
            {
                ProjectNode node = child.Find(aRef);
                if (node != null)
                    return node;
            }
            return null;
        }

    }

    /// <summary>
    /// Typed list of nodes; every Find is linear and returns the first match or null.
    /// </summary>
    public class ProjectNodeArray : AlfaObjectArray
    {
        #region Constructors

        public ProjectNodeArray()
            : base(4)
        {
        }

        #endregion Constructors

        #region Properties

        public new ProjectNode this[int index]
        {
            get { return (ProjectNode)base[index]; }
            set { base[index] = value; }
        }

        public ProjectNode Find(String aName)
        {
            for (int i = 0; i < this.Count; i++)
                if (this[i].Name == aName)
                    return this[i];
            return null;
        }

        public ProjectNode Find(AlfaInstance anInst)
        {
            for (int i = 0; i < this.Count; i++)
                if (this[i].Instance == anInst)
                    return this[i];
            return null;
        }

        /// <summary>
        /// Compares Instance.Reference rather than the node's own Reference, so every node examined
        /// before a match needs Instance set; nodes built by CreateChildNodes get no Instance
        /// there.
        /// </summary>
        public ProjectNode Find(AlfaReference aRef)
        {
            for (int i = 0; i < this.Count; i++)
                if (this[i].Instance.Reference.Equals( aRef))
                    return this[i];
            return null;
        }

        /// <summary>
        /// Node references in list order, including AlfaReference.Empty for nodes whose reference
        /// was never set.
        /// </summary>
        public AlfaRefArray GetReferences()
        {
            AlfaRefArray aRefs = new AlfaRefArray();
            for (int i = 0; i < this.Count; i++)
                aRefs.Add(this[i].Reference);
            return aRefs;
        }
        #endregion Properties

    }

    /// <summary>
    /// Holds a numeric count for a date range and an object reference; dates default to
    /// DateTime.MinValue and the reference to AlfaReference.Empty.
    /// </summary>
    public class RequestSplit
    {
        double count = 0;
        AlfaReference objRef = AlfaReference.Empty;
        DateTime start = DateTime.MinValue;
        DateTime end = DateTime.MinValue;

        public RequestSplit()
        {
        }

        /// <summary>
        /// ObjRef is not set here and stays empty until assigned.
        /// </summary>
        public RequestSplit(DateTime aStart, DateTime anEnd, double aCount)
        {
            start = aStart;
            end = anEnd;
            count = aCount;
        }

        public AlfaReference ObjRef
        {
            get { return objRef; }
            set { objRef = value; }
        }

        public double Count
        {
            get { return count; }
            set { count = value; }
        }

        public DateTime Start
        {
            get { return start; }
            set { start = value; }
        }

        public DateTime End
        {
            get { return end; }
            set { end = value; }
        }
    }
}
