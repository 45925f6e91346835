/*
 * Holds the state that reports and report folders share and moves it between three forms: the
 * object's fields, a database instance or data set row, and the attributes of an XML element.
 * PutIntoInstance and GetFromDataSet map the fields to columns. ReadXmlAttributes and
 * WriteXmlAttributes map them to attributes, and subclasses call these from their own ReadXml and
 * WriteXml. Setters and loaders turn null into "", AlfaReference.Empty or a new IxviDexInfo. Enum
 * values are stored by name and read back through ParseEnum, which falls back to a default.
 */
using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Common part of the report definitions (reports and report folders): identity, texts,
    /// position in the report tree, accessibility and technical info.
    /// </summary>
    public abstract class AlfaReportBase : IAlfaXmlSerializable, IDefAttributes, IIxviDexInfo, IAlfaDesignLightInfo
    {
        /// <summary>Meta-model class that holds the reports.</summary>
        public const string REPORT_CLASS = "ALFA_REPORT";
        /// <summary>Xml element of a report.</summary>
        public const string XMLTAG_REPORT = "AlfaReport";
        /// <summary>Xml element of a report folder.</summary>
        public const string XMLTAG_FOLDER = "AlfaReportFolder";

        /// <summary>
        /// Protected so subclasses use the fields directly; AlfaReportFolder reads accessibility
        /// and visibility when it passes them down the tree. The constructors, setters and loaders
        /// here never store null in these fields.
        /// </summary>
        protected string name = "";
        protected string caption = "";
        protected string description = "";
        /// <summary>
        /// The parent is kept twice: parent is the reference that goes to the database, parentName
        /// is the name that goes to XML. Nothing here derives one from the other.
        /// </summary>
        protected string parentName = "";
        protected AlfaReference reference = AlfaReference.Empty;
        protected AlfaReference parent = AlfaReference.Empty;
        protected AlfaAccessibility accessibility = AlfaAccessibility.Public;
        protected Visibility visibility = Visibility.Visible;
        protected AlfaUIReportBehaviourTypes alfaUIBehaviour = AlfaUIReportBehaviourTypes.Visible;
        protected IxviDexInfo techInfo = new IxviDexInfo();
        /// <summary>
        /// GetFromDataSet clears this flag. Callers set it to have the object stored.
        /// </summary>
        protected bool bChanged = false;
        protected bool bCachedDef = true;

        #region construction
        protected AlfaReportBase()
        {
        }

        protected AlfaReportBase(string aName)
        {
            name = aName ?? "";
        }

        protected AlfaReportBase(AlfaReference aRef)
        {
            reference = aRef ?? AlfaReference.Empty;
        }
        #endregion

        #region properties
        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        /// <summary>
        /// An empty caption falls back to the name. CaptionRealValue gives the stored value.
        /// </summary>
        public string Caption
        {
            // With caption "" and name "Sales", Caption returns "Sales" while CaptionRealValue
            // returns "". Both setters write the same field.
            get { return caption != "" ? caption : name; }
            set { caption = value ?? ""; }
        }

        public string CaptionRealValue
        {
            get { return caption; }
            set { caption = value ?? ""; }
        }

        public string Description
        {
            get { return description; }
            set { description = value ?? ""; }
        }

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value ?? AlfaReference.Empty; }
        }

        /// <summary>Reference of the parent folder; empty for root objects.</summary>
        public AlfaReference Parent
        {
            get { return parent; }
            set { parent = value ?? AlfaReference.Empty; }
        }

        /// <summary>Name of the parent folder, used where references are not portable (xml).</summary>
        public string ParentName
        {
            get { return parentName; }
            set { parentName = value ?? ""; }
        }

        public AlfaAccessibility Accessibility
        {
            get { return accessibility; }
            set { accessibility = value; }
        }

        public Visibility Visibility
        {
            get { return visibility; }
            set { visibility = value; }
        }

        /// <summary>
        /// How the report or folder shows in the user interface (column ALFAUIBEHAVIOUR; the
        /// usage statistics count only Visible reports).
        /// </summary>
        public AlfaUIReportBehaviourTypes AlfaUIBehaviour
        {
            get { return alfaUIBehaviour; }
            set { alfaUIBehaviour = value; }
        }

        public bool IsPrivate
        {
            get { return accessibility == AlfaAccessibility.Private; }
        }

        public bool IsPublic
        {
            get { return accessibility == AlfaAccessibility.Public; }
        }

        /// <summary>The designers' technical comment on the report or folder (kept in its XML).</summary>
        public string TechComment { get; set; } = "";

        public IxviDexInfo TechInfo
        {
            get { return techInfo; }
            set { techInfo = value ?? new IxviDexInfo(); }
        }

        public bool Changed
        {
            get { return bChanged; }
            set { bChanged = value; }
        }

        /// <summary>
        /// The flag beside Changed that every definition carries (IDefAttributes); set, as on
        /// the other definitions, until someone clears it.
        /// </summary>
        public bool CachedDef
        {
            get { return bCachedDef; }
            set { bCachedDef = value; }
        }
        #endregion

        /// <summary>
        /// True when the reference points to an instance of the report class.
        /// </summary>
        public static bool IsReportReference(AlfaModelSource ms, AlfaReference aRef)
        {
            // A null model source or an empty reference gives false without a class lookup. An
            // unknown class id also gives false.
            if (ms == null || AlfaReference.IsNullOrEmpty(aRef))
                return false;
            AlfaClass cls = ms.FindClassById(aRef.ClassId);
            // Exact, case-sensitive comparison with the class name.
            return cls != null && cls.Name == REPORT_CLASS;
        }

        public override string ToString()
        {
            return name;
        }

        #region database
        public virtual void PutIntoInstance(AlfaInstance anInst)
        {
            // The instance's reference replaces the object's own, so after a save the object
            // points to the instance it was written into.
            reference = anInst.Reference;
            anInst.PutValue("NAME", name);
            anInst.PutValue("CAPTION", caption);
            anInst.PutValue("DESCRIPTION", description);
            anInst.PutValue("PARENT", parent);
            // Enums are stored by name, which ParseEnum reads back in GetFromDataSet.
            anInst.PutValue("ACCESSIBILITY", accessibility.ToString());
            anInst.PutValue("VISIBILITY", visibility.ToString());
            // Models whose report class lacks this property are still written to. GetFromDataSet
            // mirrors this with a column check.
            if (anInst.Class.HasProperty("ALFAUIBEHAVIOUR"))
                anInst.PutValue("ALFAUIBEHAVIOUR", alfaUIBehaviour.ToString());
        }

        public virtual void GetFromDataSet(AlfaDataSet ds, int index)
        {
            // Missing values become "" or AlfaReference.Empty, never null.
            reference = ds.GetReference(index, "REFSTR") ?? AlfaReference.Empty;
            name = ds.GetString(index, "NAME", false) ?? "";
            caption = ds.GetString(index, "CAPTION", false) ?? "";
            description = ds.GetString(index, "DESCRIPTION", false) ?? "";
            parent = ds.GetReference(index, "PARENT") ?? AlfaReference.Empty;
            // Empty or unknown text falls back to Public or Visible. Case is ignored, so "private"
            // gives Private.
            accessibility = ParseEnum(ds.GetString(index, "ACCESSIBILITY", false), AlfaAccessibility.Public);
            visibility = ParseEnum(ds.GetString(index, "VISIBILITY", false), Visibility.Visible);
            // Without the column, alfaUIBehaviour keeps its current value rather than being reset.
            if (ds.Columns.Contains("ALFAUIBEHAVIOUR"))
                alfaUIBehaviour = ParseEnum(ds.GetString(index, "ALFAUIBEHAVIOUR", false), AlfaUIReportBehaviourTypes.Visible);
            // A freshly loaded object starts as unchanged.
            bChanged = false;
        }
        #endregion

        #region xml
        /// <summary>Reports write XMLTAG_REPORT; other kinds of report objects override this.</summary>
        public virtual string XmlElementTag
        {
            get { return XMLTAG_REPORT; }
        }

        public abstract void ReadXml(XmlReader reader);

        public abstract void WriteXml(AlfaXmlWriter writer);

        /// <summary>Reads the common attributes of the current element.</summary>
        protected virtual void ReadXmlAttributes(XmlReader reader)
        {
            // A missing attribute leaves the field as it is, so reading into an existing object
            // changes only what the element carries. A present but empty attribute does store "".
            string str = reader.GetAttribute("Name");
            if (str != null)
                name = str;
            str = reader.GetAttribute("Caption");
            if (str != null)
                caption = str;
            str = reader.GetAttribute("Description");
            if (str != null)
                description = str;
            str = reader.GetAttribute("Parent");
            if (str != null)
                parentName = str;
            // A Ref that does not parse is ignored, and the current reference stays.
            str = reader.GetAttribute("Ref");
            AlfaReference aRef;
            if (str != null && AlfaReference.TryParse(str, out aRef))
                reference = aRef;
            // The current value is the fallback, so a missing or unparsable attribute keeps it.
            accessibility = ParseEnum(reader.GetAttribute("Accessibility"), accessibility);
            visibility = ParseEnum(reader.GetAttribute("Visibility"), visibility);
            alfaUIBehaviour = ParseEnum(reader.GetAttribute("AlfaUIBehaviour"), alfaUIBehaviour);
            // A missing TechComment keeps the current one.
            TechComment = reader.GetAttribute("TechComment") ?? TechComment;
        }

        /// <summary>Writes the common attributes into the current element.</summary>
        protected virtual void WriteXmlAttributes(AlfaXmlWriter writer)
        {
            // Every common attribute is written, empty strings included, except TechComment, which
            // appears only when it has text.
            writer.WriteAttributeString("Name", name);
            writer.WriteAttributeString("Caption", caption);
            writer.WriteAttributeString("Description", description);
            // The parent goes out as its name, not as its reference.
            writer.WriteAttributeString("Parent", parentName);
            // Written with ToString and read back with AlfaReference.TryParse.
            writer.WriteAttributeString("Ref", reference.ToString());
            writer.WriteAttributeString("Accessibility", accessibility.ToString());
            writer.WriteAttributeString("Visibility", visibility.ToString());
            writer.WriteAttributeString("AlfaUIBehaviour", alfaUIBehaviour.ToString());
            if (!string.IsNullOrEmpty(TechComment))
                writer.WriteAttributeString("TechComment", TechComment);
        }
        #endregion

        /// <summary>
        /// Used by both the database and the XML readers.
        /// </summary>
        private static T ParseEnum<T>(string aStr, T aDefault) where T : struct
        {
            T res;
            // Enum.TryParse ignores case here. It also accepts numeric text, so "7" yields the
            // value 7 even if no member has it.
            if (!string.IsNullOrEmpty(aStr) && Enum.TryParse(aStr, true, out res))
                return res;
            return aDefault;
        }
    }
}
