/*
 * Holds a report's settings: button flags and captions, the configuration name, the base-object
 * relation and the query. These are round-tripped through one XML element whose attributes carry
 * the scalar values and whose nested Query element carries the query. RefApiObjectReport parses it
 * from the presentation control's XmlDef at run time and when scanning for strings and queries.
 * RefApiObjectReportTemplate lists the same property names for a design-time property grid.
 * RefApiObjectReportDescriptor offers a sorted, list-only choice of configuration names for
 * ConfigName.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.IO;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Xml.Serialization;


namespace ITPlanSolution
{
    /// <summary>
    /// A missing attribute, or a boolean attribute that fails to parse, leaves the default shown in
    /// the field initializers.
    /// </summary>
    public class RefApiObjectReportDef : IAlfaXmlSerializable
    {
        /// <summary>
        /// Used both to find the element when reading and to name it when writing, so both
        /// directions must agree.
        /// </summary>
        public const string XMLTAG       = "RefApiObjectReportDef";
        public const string Query_XMLTAG = "Query";

        /// <summary>
        /// All button flags and OpenEditor default to false, while AllowMultiSelect, declared
        /// below, defaults to true.
        /// </summary>
        private bool bHasExternNavigationButton = false;
        private bool bHasDeleteButton = false;
        private bool bHasEditButton = false;
        private bool bHasNavigateButton = false;
        private bool bOpenEditor = false;

		//=================================================================================================================
        public string XmlElementTag
        {
            get { return XMLTAG; }
        }

        string name = "";
        string configName      = "";
        bool   bAllowMultiSelect  = true;
        string addButtonCaption   = "";
        string navButtonCaption   = "";
        string baseObjectRelation = "";
        /// <summary>
        /// An empty query is the default; ReadXml replaces it only when a Query child element is
        /// present.
        /// </summary>
        ReportQueryDef query = new ReportQueryDef();

        //=================================================================================================================
        // RefApiObjectReportDef
        //=================================================================================================================
        public RefApiObjectReportDef()
        {
        }

        //=================================================================================================================
        // HasExternNavigationButton
        //=================================================================================================================
        public bool HasExternNavigationButton
        {
            get { return bHasExternNavigationButton; }
            set { bHasExternNavigationButton = value; }
        }

        //=================================================================================================================
        public bool HasDeleteButton
        {
            get { return bHasDeleteButton; }
            set { bHasDeleteButton = value; }
        }

        //=================================================================================================================
        public bool HasEditButton
        {
            get { return bHasEditButton; }
            set { bHasEditButton = value; }
        }

        //=================================================================================================================
        public bool HasNavigateButton
        {
            get { return bHasNavigateButton; }
            set { bHasNavigateButton = value; }
        }

        //=================================================================================================================
        public bool OpenEditor 
        {
            get { return bOpenEditor; }
            set { bOpenEditor = value; }
        }

        //=================================================================================================================
        public bool AllowMultiSelect
        {
            get { return bAllowMultiSelect; }
            set { bAllowMultiSelect = value; }
        }

        //=================================================================================================================
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        //=================================================================================================================
        public string AddButtonCaption
        {
            get { return addButtonCaption; }
            set { addButtonCaption = value; }
        }

        //=================================================================================================================
        public string NavButtonCaption
        {
            get { return navButtonCaption; }
            set { navButtonCaption = value; }
        }

        //=================================================================================================================
        public string ConfigName
        {
            get { return configName; }
            set 
            { 
                configName = value; 
            }
        }

        //=================================================================================================================
        public string BaseObjectRelation
        {
            get { return baseObjectRelation; }
            set
            {
                baseObjectRelation = value;
            }
        }

        //=================================================================================================================
        public ReportQueryDef Query
        {
            get { return query; }
            set { query = value; }
        }

        #region XML-Serialisierung

        //=================================================================================================================
        // ReadXml
        //=================================================================================================================
        public void ReadXml(string aDef)
        {
            // An empty string leaves every default in place.
            if (aDef == "")
                return;

            XmlTextReader tr = null;
            StringReader sr = null;
            try
            {
                sr = new StringReader(aDef);
                tr = new XmlTextReader(sr);
                // A null resolver stops the reader from fetching external resources referenced by
                // the XML.
                tr.XmlResolver = null;
                // Elements other than the definition tag are skipped, and the first end element
                // stops the scan; e.g. in <Wrap><RefApiObjectReportDef .../></Wrap>, Wrap is
                // skipped, the definition is read, and </Wrap> returns.
                while (tr.Read())
                {
                    switch (tr.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (tr.Name == XMLTAG)
                            {
                                ReadXml(tr);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                // Both readers are closed even when parsing throws.
                if (sr!=null)
                    sr.Close();
                if (tr!=null)
                    tr.Close();
            }
        }

        //=================================================================================================================
        // ReadXml
        //=================================================================================================================
        public void ReadXml(XmlReader reader)
        {
            // Attributes are matched by name and unknown ones are ignored. Booleans go through
            // XmlConvert, which accepts "true", "false", "1" and "0"; a value such as "yes"
            // throws, the exception is swallowed, and the previous value stays.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "HasExternNavigationButton") 
                {
                    try
                    {
                        this.bHasExternNavigationButton = XmlConvert.ToBoolean(reader.Value);    
                    }
                    catch
                    {
                    }
                }
                else
                if (reader.Name == "HasDeleteButton") 
                {
                    try
                    {
                        this.bHasDeleteButton = XmlConvert.ToBoolean(reader.Value);    
                    }
                    catch
                    {
                    }
                }
                else
                if (reader.Name == "HasEditButton") 
                {
                    try
                    {
                        this.bHasEditButton = XmlConvert.ToBoolean(reader.Value);    
                    }
                    catch
                    {
                    }
                }
                else
                if (reader.Name == "HasNavigateButton") 
                {
                    try
                    {
                        this.bHasNavigateButton = XmlConvert.ToBoolean(reader.Value);    
                    }
                    catch
                    {
                    }
                }
                else
                if (reader.Name == "OpenEditor")
                {
                    try
                    {
                        this.bOpenEditor = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else
                if (reader.Name == "AllowMultiSelect") 
                {
                    try
                    {
                        this.bAllowMultiSelect = XmlConvert.ToBoolean(reader.Value);    
                    }
                    catch
                    {
                    }
                }
                else
                if (reader.Name == "ConfigName") 
                {
                    // String attributes are copied verbatim with no validation.
                    this.configName = reader.Value;    
                }
                else
                if (reader.Name == "AddButtonCaption") 
                {
                    this.addButtonCaption = reader.Value;    
                }
                else
                if (reader.Name == "NavButtonCaption") 
                {
                    this.navButtonCaption = reader.Value;    
                }
                else
                if (reader.Name == "BaseObjectRelation") 
                {
                    this.baseObjectRelation = reader.Value;
                }

            }

            //read nested elements           
            reader.MoveToElement();

            // MoveToElement returns the reader from the attributes to the element, so this check
            // is valid; a self-closing element has no children to read.
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {

                    case XmlNodeType.Element:

                        // Each Query child replaces the current query, so with several Query
                        // children the last one wins.
                        if (reader.Name == Query_XMLTAG)
                        {
                            ReportQueryDef qry = new ReportQueryDef();
                            qry.ReadXml((XmlReader)reader);
                            this.query = qry;
                        }

                        break;


                    // The first end element reached here returns, leaving the reader positioned
                    // for the caller.
                    case XmlNodeType.EndElement:
                        return;

                }
            }

        }

        //=================================================================================================================
        // WriteXml
        //=================================================================================================================
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);

            // Flags are always written; the strings below are written only when non-empty, and
            // ReadXml treats a missing attribute as "", so both cases read back the same.
            writer.WriteAttributeString("HasExternNavigationButton", XmlConvert.ToString(this.bHasExternNavigationButton));
            writer.WriteAttributeString("HasDeleteButton", XmlConvert.ToString(this.bHasDeleteButton));
            writer.WriteAttributeString("HasEditButton", XmlConvert.ToString(this.bHasEditButton));
            writer.WriteAttributeString("HasNavigateButton", XmlConvert.ToString(this.bHasNavigateButton));
            writer.WriteAttributeString("OpenEditor", XmlConvert.ToString(this.bOpenEditor));
            writer.WriteAttributeString("AllowMultiSelect", XmlConvert.ToString(this.bAllowMultiSelect));

            if (this.configName != "")
                writer.WriteAttributeString("ConfigName", this.configName);
            if (this.addButtonCaption != "")
                writer.WriteAttributeString("AddButtonCaption", this.addButtonCaption);
            if (this.navButtonCaption != "")
                writer.WriteAttributeString("NavButtonCaption", this.navButtonCaption);
            if (this.baseObjectRelation != "")
                writer.WriteAttributeString("BaseObjectRelation", this.baseObjectRelation);

            // The query is always written as a nested element, so ReadXml finds it as a child
            // element.
            query.WriteXml(writer);

            writer.WriteEndElement();
        }

        #endregion

    }


    //=================================================================================================================
    // RefApiObjectReportTemplate
    //=================================================================================================================
    [AlfaClass("AlfaDesignTemplate")]
    public class RefApiObjectReportTemplate
    {
        /// <summary>
        /// The int values are not read here; each attribute pairs a grid caption with the
        /// RefApiObjectReportDef property name, in the Common group.
        /// </summary>
        [AlfaDMember("Has Extern Navigation Button", "HasExternNavigationButton", Group = "Common")]
        public int HasExternNavigationButton = 0;
        
        [AlfaDMember("Has Delete Button", "HasDeleteButton", Group = "Common")]
        public int HasDeleteButton = 0;
        
        [AlfaDMember("Has Edit Button", "HasEditButton", Group = "Common")]
        public int HasEditButton = 0;
        
        [AlfaDMember("Has Navigate Button", "HasNavigateButton", Group = "Common")]
        public int HasNavigateButton = 0;

        [AlfaDMember("Open Editor", "OpenEditor", Group = "Common")]
        public int OpenEditor = 0;

        [AlfaDMember("Allow Multi-Select", "AllowMultiSelect", Group = "Common")]
        public int AllowMultiSelect = 0;
        
        /// <summary>
        /// HasConverter marks this member as one whose values RefApiObjectReportDescriptor supplies
        /// through GetMemberCollection.
        /// </summary>
        [AlfaDMember("Configuration Name", "ConfigName", HasConverter = true, Group = "Common")]
        public int ConfigName = 0;

        [AlfaDMember("Add Button Caption", "AddButtonCaption", Group = "Common")]
        public int AddButtonCaption = 0;

        [AlfaDMember("Extern Navigation Button Caption", "NavButtonCaption", Group = "Common")]
        public int NavButtonCaption = 0;
        
        [AlfaDMember("Base Object Relation", "BaseObjectRelation", Group = "Common")]
        public int BaseObjectRelation = 0;
        
    }

    //=================================================================================================================
    // RefApiObjectReportDescriptor
    //=================================================================================================================
    public class RefApiObjectReportDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// The template type string names RefApiObjectReportTemplate in the ITPlan assembly, the
        /// member list that the grid shows for this definition.
        /// </summary>
        public RefApiObjectReportDescriptor(IAlfaPropertyGrid aGrid, RefApiObjectReportDef anObject)
          : base(aGrid, anObject, "Report Description", "ITPlanSolution.RefApiObjectReportTemplate,ITPlan")
        {
        }

        //=================================================================================================================
        // HasMemberCollection
        //=================================================================================================================
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            // Only ConfigName gets a value list; all other members defer to the base class.
            if (md.Name == "ConfigName")
                return true;

            return base.HasMemberCollection(md);
        }

        //=================================================================================================================
        // IsMemberCollectionExclusive
        //=================================================================================================================
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            // Exclusive means the grid accepts only values from the list for ConfigName, not free
            // text.
            if (md.Name == "ConfigName")
                return true;

            return base.IsMemberCollectionExclusive(md);
        }

        //=================================================================================================================
        // GetMemberCollection
        //=================================================================================================================
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;
            if (md.Name == "ConfigName")
            {
                RefApiObjectConfig cfg = new RefApiObjectConfig();
                // Configuration names come from the grid's model source context and are sorted, so
                // the list order does not depend on storage order.
                cfg.ReadXml(grid.ModelSource.Context);

                AlfaStrArray strs = cfg.GetConfigNames();
                strs.Sort();

                // When no configurations exist, the method falls through to the base collection
                // instead of offering an empty list.
                if (strs.Count > 0)
                    return new System.ComponentModel.TypeConverter.StandardValuesCollection(strs);
            }

            return base.GetMemberCollection(md);
        }

    }


}
