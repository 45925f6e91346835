/*
 * Event template that starts a publication of the solution model. It stores the publication name,
 * the output file name, the IDoc folder, whether a date is appended, and which base objects to
 * publish, either as a SQL query or as a list of references. These values are read and written as
 * XML attributes after the base template's own. The nested Info class is a plain data holder with
 * the same fields plus parameters and a local-execution flag.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Xml;

namespace AlfaCore.Events
{
    /// <summary>
    /// BriritorEventTemplate for EventType.Publication
	/// A predefined event type that starts a publication of the current solution model
    /// </summary>
    public class AEMF_PublicationEventTemplate : AEMF_EventTemplate
    {

        public const string XMLTAG = "PublicationEventTemplate";

        public const string FOLDER_NAME = "PUBLICATION_EVT";

        /// <summary>
        /// Evaluates to the IDOC: prefix followed by PUBLICATION_EVT and a trailing backslash.
        /// </summary>
        public const string FOLDER_PATH = "IDOC:\\" + FOLDER_NAME + "\\";

        public override string XmlElementTag => XMLTAG;

        public override EventTypes EventType => EventTypes.Publication;

        public bool ConcatenateDate { get; set; } = true;

        public string IDocFolderName { get; set; } = "";

        public string Publication { get; set; } = "";

        public string OutputFileName { get; set; } = "Publication_File.zip";

        /// <summary>
        /// TorlafenSql to select a set of BaseObjects for Publication.
        /// Can be like "select distinct getref(bo) from bo in TorlafenView where bo.Name like '...'"
        /// or "select getRefArray(bo :: ViewName = 'TorlafenView' and bo.Name like '...')"
        /// or "select getRefArray(bo :: OwnerTorlafenRoot = Solution and bo.Name like '...')"
        /// or "select getRefArray(bo :: OwnerTorlafenRoot = procedureOf('{SomeRuntimeProcedure}') and bo.Name matches '%changed%')"
        /// </summary>
        public string BaseObjectsSql { get; set; } = "";

        public AEMF_PublicationEventTemplate() : base()
        {
            ConnectionType= ConnectionTypes.None;
        }

        /// <summary>
        /// Null unless it is assigned or found in the XML.
        /// </summary>
        public AlfaRefArray BaseObjectsRefs { get; set; }

        /// <summary>
        /// Both obsolete properties read and write BaseObjectsSql.
        /// </summary>
        [Obsolete]
        public string BaseObjectsAlfaSql_Design
        {
            get => BaseObjectsSql;
            set => BaseObjectsSql = value;
        }
        [Obsolete()]
        public string BaseObjectsNativeSql_Design
        {
            get => BaseObjectsSql;
            set => BaseObjectsSql = value;
        }

        protected override void ReadXmlAttrs(XmlReader xmlReader)
        {
            base.ReadXmlAttrs(xmlReader);

            OutputFileName = XmlSerializableUtils.GetString(xmlReader, "OutputFileName");
            IDocFolderName = XmlSerializableUtils.GetString(xmlReader, "IDocFolderName");
            Publication = XmlSerializableUtils.GetString(xmlReader, nameof(Publication));
            BaseObjectsSql = XmlSerializableUtils.GetString(xmlReader, nameof(BaseObjectsSql));
            var str = XmlSerializableUtils.GetString(xmlReader, nameof(BaseObjectsRefs));
            // A missing or empty attribute leaves BaseObjectsRefs unchanged, so it stays null by
            // default. Otherwise the text is split on commas into references.
            if (!string.IsNullOrEmpty(str))
            {
                BaseObjectsRefs = new AlfaRefArray(str, ',');
            }

            str = XmlSerializableUtils.GetString(xmlReader, nameof(ConcatenateDate));
            // ConcatenateDate keeps its default of true when the attribute is absent.
            // XmlConvert.ToBoolean throws for values other than true, false, 1 or 0.
            if (!string.IsNullOrEmpty(str))
            {
                ConcatenateDate = System.Xml.XmlConvert.ToBoolean(str); 
            }
        }

        protected override void WriteXmlAttrs(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlAttrs(xmlWriter);

            xmlWriter.WriteAttributeString(nameof(Publication), Publication);
            xmlWriter.WriteAttributeString(nameof(OutputFileName), OutputFileName);

            xmlWriter.WriteAttributeString(nameof(IDocFolderName), IDocFolderName);
            xmlWriter.WriteAttributeString(nameof(ConcatenateDate), XmlConvert.ToString(ConcatenateDate));

            xmlWriter.WriteAttributeString(nameof(BaseObjectsSql), BaseObjectsSql);

            // The attribute is left out entirely when there are no references, and that absence
            // reads back as null.
            if (BaseObjectsRefs != null)
            {
                xmlWriter.WriteAttributeString(nameof(BaseObjectsRefs), BaseObjectsRefs.ToCommaString());
            }
        }
    
        public class Info
        {
            public string Publication = "";

            public string OutputFileName = "";

            public string IDocFolderName = "";

            public bool ConcatenateDate = true;

            public AlfaRefArray BaseObjectsRefs;
            public string BaseObjectsSql { get; set; } = "";

            public Dictionary<string, string> Parameters = [];

            public bool  ExecuteLocal = true;
        }
    }
}
