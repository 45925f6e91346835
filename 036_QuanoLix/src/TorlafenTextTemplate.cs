/*
 * Models a named text template with a default text and caption, per-locale overrides and named
 * queries, and reads and writes it as XML. AlfaTextTemplate owns an AlfaLocaleTextTemplateArray
 * and an AlfaTextTemplateQueryArray. Its ReadXml reads its own attributes first and then builds
 * each child from nested elements, while WriteXml writes them back as tech info, then locale
 * texts, then queries. The template's HTML flag is pushed into its queries when the flag is set,
 * and is handed to each query created during reading or copying. Locale lookups fall back to the
 * template's own text and caption when no locale entry matches.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;
using Newtonsoft.Json;

namespace QuanoLix
{
    /// <summary>
    /// CompareTo orders templates by name alone. The fields name, accessibility, visibility,
    /// techComment and tag are not declared here and come from AlfaObjectDef.
    /// </summary>
    public class AlfaTextTemplate : AlfaObjectDef, IComparable, IIxviDexInfo, IAlfaQueryScan, IAlfaHelpProvider
    {
        [JsonIgnore]
        public override string XmlElementTag => XMLTAG;
        public const string XMLTAG = "AlfaTextTemplate";

        protected string group = "";
        protected string text = "";
        protected string caption = "";
        /// <summary>
        /// Created fresh for every instance, copies included, because the copy constructor does not
        /// assign it.
        /// </summary>
        IxviDexInfo techInfo = new IxviDexInfo(false, true);
        protected bool bHtml = false;
        protected AlfaLocaleTextTemplateArray localeTexts = new AlfaLocaleTextTemplateArray();
        protected string helpFile = "";
        protected AlfaTextTemplateQueryArray queries = new AlfaTextTemplateQueryArray();

        public AlfaTextTemplate()
        {
        }

        /// <summary>
        /// Builds new locale and query objects, so editing the copy's lists leaves the source
        /// untouched. techComment and tag are not copied, and the locale copies keep only name,
        /// text and caption.
        /// </summary>
        public AlfaTextTemplate(AlfaTextTemplate aTextObj)
        {
            name = aTextObj.name;
            group = aTextObj.group;
            caption = aTextObj.caption;
            text = aTextObj.text;
            // IsHtml is assigned while queries is still empty, so its propagation loop does
            // nothing here. Each copied query gets the flag through its constructor below instead.
            IsHtml = aTextObj.IsHtml;
            accessibility = aTextObj.accessibility;
            visibility = aTextObj.visibility;

            for (int i = 0; i < aTextObj.localeTexts.Count; i++)
            {
                localeTexts.Add(new AlfaLocaleTextTemplate(aTextObj.localeTexts[i]));
            }
            helpFile = aTextObj.helpFile;
            for (int j = 0; j < aTextObj.queries.Count; j++)
            {
                // The two-argument constructor also carries over the source query's ReturnsHTML,
                // and ChangeTextQueryHtml is not run again afterwards.
                queries.Add(new AlfaTextTemplateQuery(aTextObj.queries[j], IsHtml));
            }
        }
        public string Group
        {
            get
            {
                return group;
            }
            set
            {
                this.group = value;
            }
        }

        public AlfaLocaleTextTemplateArray LocaleTexts
        {
            get
            {
                return localeTexts;
            }
        }

        public AlfaTextTemplateQueryArray Queries
        {
            get
            {
                return queries;
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                this.text = value;

            }
        }
        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                this.caption = value;
            }
        }
        public bool IsHtml
        {
            get
            {
                return bHtml;
            }
            set
            {
                // Assigning the field before the loop keeps bHtml and every query's IsHtmlTemplate
                // in step. ReadXml writes bHtml directly and so does not take this path.
                bHtml = value;
                ChangeTextQueryHtml(value);
            }
        }

        public IxviDexInfo TechInfo
        {
            get { return techInfo; }
            set { techInfo = value; }
        }

        public string HelpFile
        {
            get { return helpFile; }
            set { helpFile = value; }
        }

        /// <summary>
        /// Throws InvalidCastException when anObj is not an AlfaTextTemplate. string.CompareTo
        /// compares by the current culture.
        /// </summary>
        public int CompareTo(object anObj)
        {
            AlfaTextTemplate cAnObj = (AlfaTextTemplate)anObj;
            return name.CompareTo(cAnObj.name);
        }

        public override string ToString()
        {
            return name;
        }

      
        public void ChangeTechInfo()
        {
            techInfo.ChangeTechInfo();
        }

        /// <summary>
        /// Turning HTML off also clears ReturnsHTML on each query, but turning it on does not
        /// restore it. Setting true, then false, then true leaves every query with IsHtmlTemplate
        /// true and ReturnsHTML false.
        /// </summary>
        public void ChangeTextQueryHtml(bool isHtml)
        {
            for (int i = 0; i < queries.Count; i++)
            {
                queries[i].IsHtmlTemplate = isHtml;
                if (!isHtml)
                {
                    queries[i].ReturnsHTML = false;
                }
            }
        }

        #region ITorlafenXmlSerializable Members
        public override void ReadXml(XmlReader reader)
        {
            // Reset so that a missing TechComment attribute does not keep a value from an earlier
            // read. Other fields keep their old values when their attribute is absent, and the
            // lists below are appended to, not cleared.
            techComment = "";
            // Attributes are read before any child, so bHtml is already known when Query children
            // are built below. "CustomType" is accepted as another name for Accessibility, but
            // WriteXml only writes "Accessibility".
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                    name = reader.Value;
                else if (reader.Name == "Group")
                    group = reader.Value;
                else if (reader.Name == "Caption")
                    caption = reader.Value;
                else if (reader.Name == "Text")
                    text = reader.Value;
                else if (reader.Name == "HelpFile")
                    helpFile = reader.Value;
                else if (reader.Name == "TechComment")
                    techComment = reader.Value;
                else if (reader.Name == "IsHtml")
                    bHtml = XmlConvert.ToBoolean(reader.Value);
                else if (reader.Name == "Accessibility" || reader.Name == "CustomType")
                    accessibility = AccessibilityUtils.Parse(reader.Value);
                else if (reader.Name == "Visibility")
                    visibility = VisibilityUtils.Parse(reader.Value);
            }

            // MoveToElement moves the reader from the last attribute back to the element node,
            // which IsEmptyElement needs. A self-closing element has no children and no end tag to
            // read.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    // Children may come in any order and may repeat; each IxviDexInfo element is
                    // read into the same techInfo object. Unrecognised elements reach continue,
                    // which, like break, just goes on to the next node, so their content is passed
                    // through this same loop.
                    case XmlNodeType.Element:
                        if (reader.Name == "IxviDexInfo")
                            techInfo.ReadXml(reader);
                        else if (reader.Name == "AlfaLocaleTextTemplate")
                        {
                            AlfaLocaleTextTemplate aAlfaLocaleTextTemplate = new AlfaLocaleTextTemplate();
                            aAlfaLocaleTextTemplate.ReadXml(reader);
                            localeTexts.Add(aAlfaLocaleTextTemplate);
                        }
                        else if (reader.Name == "Query")
                        {
                            // Each query starts with the template's flag, and an IsHtmlTemplate
                            // attribute on the element may then replace it.
                            AlfaTextTemplateQuery newQuery = new AlfaTextTemplateQuery(this.bHtml);
                            newQuery.ReadXml(reader);
                            queries.Add(newQuery);
                        }
                        else
                            continue;
                        break;
                    // The first end tag met here ends the read. The locale and query readers
                    // consume their own end tags before returning, so those tags are not seen
                    // here.
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// IsHtml is written through XmlConvert as "true" or "false". TechComment is left out when
        /// empty, which ReadXml reads back as "" through its reset. Children are written in a fixed
        /// order: tech info, locale texts, then queries.
        /// </summary>
        public override void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);

            xmlWriter.WriteAttributeString("Name", name);
            xmlWriter.WriteAttributeString("Group", group);
            xmlWriter.WriteAttributeString("Text", text);
            xmlWriter.WriteAttributeString("Caption", caption);
            xmlWriter.WriteAttributeString("HelpFile", helpFile);
            xmlWriter.WriteAttributeString("IsHtml", XmlConvert.ToString(IsHtml));
            xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
            xmlWriter.WriteAttributeString("Visibility", visibility.ToString());
            if (techComment != "")
                xmlWriter.WriteAttributeString("TechComment", techComment);

            techInfo.WriteXml(xmlWriter);
            for (int i = 0; i < localeTexts.Count; i++)
                localeTexts[i].WriteXml(xmlWriter);
            for (int i = 0; i < queries.Count; i++)
                queries[i].WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
        }
        #endregion

        #region ITorlafenDefInfo Members

        /// <summary>
        /// The tag joins name and group with no separator, so name "Ab" with group "c" and name "A"
        /// with group "bc" both give "Abc".
        /// </summary>
        public override void SetTag()
        {
            tag = name + group;
        }

        /// <summary>
        /// True while name and group still produce the tag recorded by the last SetTag call.
        /// </summary>
        public override bool CompareTag()
        {
            return (tag == (name + group));
        }

        #endregion

        #region ITorlafenTextProvider Members

        /// <summary>
        /// The locale name must match exactly, with case, because
        /// AlfaLocaleTextTemplateArray.FindByName uses string.Equals. With no match, or an empty
        /// locale list, the template's default text is returned.
        /// </summary>
        public string GetLocaleText(string aLocaleName)
        {
            AlfaLocaleTextTemplate aText;

            aText = LocaleTexts.FindByName(aLocaleName);
            if (aText != null)
                return aText.Text;
            return text;
        }

        /// <summary>
        /// Same lookup as GetLocaleText, but it falls back to the template's own caption.
        /// </summary>
        public string GetLocaleCaption(string aLocaleName)
        {
            AlfaLocaleTextTemplate aText;

            aText = LocaleTexts.FindByName(aLocaleName);
            if (aText != null)
                return aText.Caption;
            return caption;
        }

        #endregion

        #region ITorlafenQueryScan Members

        /// <summary>
        /// Returns a two-level tree: a root named after the template with this template as owner,
        /// and one child for each query whose Query text is not empty. Each child uses the query
        /// name as both name and caption and has the Unknown owner type.
        /// </summary>
        public QueryInfoObject ScanForQueries()
        {
            AlfaTextTemplateQuery aQuery;
            QueryInfoObject aQueryInfoObject;
            QueryInfoObject aQueryOwnerInfoObject;

            aQueryOwnerInfoObject = new QueryInfoObject();
            aQueryOwnerInfoObject.Name = name;
            aQueryOwnerInfoObject.Owner = this;
            for (int i = 0; i < queries.Count; i++)
            {
                aQuery = queries[i];
                if (aQuery.Query != "")
                {
                    aQueryInfoObject = new QueryInfoObject();
                    aQueryInfoObject.Owner = aQuery;
                    aQueryInfoObject.Name = aQuery.Name;
                    aQueryInfoObject.Caption = aQuery.Name;
                    aQueryInfoObject.OwnerType = QueryInfo.OwnerTypes.Unknown;
                    aQueryInfoObject.Query = aQuery.Query;
                    aQueryOwnerInfoObject.AddChildInfo(aQueryInfoObject);
                }
            }
            return aQueryOwnerInfoObject;
        }

        #endregion

        #region ITorlafenDefPropertyControl Members

        /// <summary>
        /// All eight serialize and deserialize flags below return true for this type.
        /// </summary>
        public override bool ShouldSerializeName()
        {
            return true;
        }

        public override bool ShouldSerializeTechComment()
        {
            return true;
        }

        public override bool ShouldSerializeAccessibility()
        {
            return true;
        }

        public override bool ShouldSerializeVisibility()
        {
            return true;
        }

        public override bool ShouldDeserializeName()
        {
            return true;
        }

        public override bool ShouldDeserializeTechComment()
        {
            return true;
        }

        public override bool ShouldDeserializeAccessibility()
        {
            return true;
        }

        public override bool ShouldDeserializeVisibility()
        {
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Starts with capacity 4. Lookups return null when nothing matches.
    /// </summary>
    public class AlfaTextTemplateArray : List<AlfaTextTemplate>
    {

        public AlfaTextTemplateArray()
            : base(4)
        {
        }

        public AlfaTextTemplateArray(int aSize)
            : base(aSize)
        {
        }
        /// <summary>
        /// Matches Name while ignoring case, and the first template in list order wins.
        /// </summary>
        public AlfaTextTemplate FindByName(string aName)
        {
            return this.Find(
            delegate (AlfaTextTemplate txtT) { return txtT.Name.Equals(aName, StringComparison.OrdinalIgnoreCase); }
            );
        }

        public AlfaTextTemplate FindByReference(AlfaReference aRef)
        {
            return Find(
                delegate (AlfaTextTemplate txtT) { return txtT.Reference.Equals(aRef); }
            );
        }
    }

    /// <summary>
    /// Holds one locale's text and caption. Name stores a culture name, which DisplayName maps to
    /// and from CultureInfo.
    /// </summary>
    public class AlfaLocaleTextTemplate : IComparable, IAlfaXmlSerializable, IAlfaDesignLightInfo
    {
        [JsonIgnore]
        public string XmlElementTag => "AlfaLocaleTextTemplate";
        protected string name = "";
        protected string caption = "";
        protected string text = "";
        protected string designHelpFile = "";
        private AlfaAccessibility accessibility = AlfaAccessibility.Public;
        Visibility visibility;

        public AlfaLocaleTextTemplate()
        {
        }

        /// <summary>
        /// Copies only name, text and caption. Accessibility goes back to Public, visibility to its
        /// default and the help file to "".
        /// </summary>
        public AlfaLocaleTextTemplate(AlfaLocaleTextTemplate aTextObj)
        {
            name = aTextObj.name;
            text = aTextObj.text;
            caption = aTextObj.caption;
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                this.name = value;

            }
        }
        /// <summary>
        /// Maps between the stored culture name and that culture's display name, scanning every
        /// culture on each call.
        /// </summary>
        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                //get from 'name'
                System.Globalization.CultureInfo[] aCultureInfo =
                    System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures);
                for (int i = 0; i < aCultureInfo.Length; i++)
                {
                    if (aCultureInfo[i].Name.Equals(name))
                        return aCultureInfo[i].DisplayName;
                }
                // A name that matches no culture, including an empty one, gives "".
                return "";
            }
            // name is cleared first, so a display name that matches no culture leaves Name empty
            // instead of keeping the old value.
            set
            {
                //set to 'name'
                name = "";
                System.Globalization.CultureInfo[] aCultureInfo =
                    System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures);

                for (int i = 0; i < aCultureInfo.Length; i++)
                {
                    // The match is exact and case-sensitive, and the first culture with that
                    // display name wins.
                    if (aCultureInfo[i].DisplayName.Equals(value))
                    {
                        name = aCultureInfo[i].Name;
                        return;
                    }
                }
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                this.text = value;

            }
        }
        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                this.caption = value;
            }
        }
        public AlfaAccessibility Accessibility
        {
            get
            {
                return accessibility;
            }
            set
            {
                accessibility = value;
            }
        }
        public Visibility Visibility
        {
            get
            {
                return visibility;
            }
            set
            {
                visibility = value;
            }
        }

        /// <summary>
        /// Held in memory only: neither ReadXml nor WriteXml includes it.
        /// </summary>
        [JsonIgnore]
        public string HelpFile
        {
            get { return designHelpFile; }
            set { designHelpFile = value; }
        }

        public int CompareTo(object anObj)
        {
            AlfaLocaleTextTemplate cAnObj = (AlfaLocaleTextTemplate)anObj;
            return name.CompareTo(cAnObj.name);
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Child content is ignored. After the attributes, nodes are skipped up to the first end
        /// tag, and the read stops there.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                    name = reader.Value;
                else if (reader.Name == "Text")
                    text = reader.Value;
                else if (reader.Name == "Caption")
                    caption = reader.Value;
                else if (reader.Name == "Accessibility")
                    accessibility = AccessibilityUtils.Parse(reader.Value);
                else if (reader.Name == "Visibility")
                    visibility = VisibilityUtils.Parse(reader.Value);
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                // End tag
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("AlfaLocaleTextTemplate");

            xmlWriter.WriteAttributeString("Name", name);
            xmlWriter.WriteAttributeString("Text", text);
            xmlWriter.WriteAttributeString("Caption", caption);
            xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
            xmlWriter.WriteAttributeString("Visibility", visibility.ToString());

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Compares names ignoring case, including against a plain string, so an entry named
        /// "de-DE" equals "DE-de". Calling string.Equals the other way round does not use this
        /// rule. GetHashCode uses the same ignore-case comparer, so equal entries get equal hashes.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj is string)
            {
                return name.Equals((string)obj, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                return (obj is AlfaLocaleTextTemplate) && ((AlfaLocaleTextTemplate)obj).name.Equals(name, StringComparison.OrdinalIgnoreCase);
            }
        }
        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(name);
        }

        /// <summary>
        /// Lists only specific cultures, sorted. The DisplayName setter searches all cultures, so
        /// it accepts every entry in this list.
        /// </summary>
        public static AlfaStrArray GetAllDisplayNames()
        {
            AlfaStrArray displayLocaleLst = new AlfaStrArray();
            System.Globalization.CultureInfo[] aCultureInfo =
                System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures);

            for (int i = 0; i < aCultureInfo.Length; i++)
            {
                string aDN = aCultureInfo[i].DisplayName;
                displayLocaleLst.Add(aDN);
            }
            displayLocaleLst.Sort();
            return displayLocaleLst;
        }
    }

    public class AlfaLocaleTextTemplateArray : List<AlfaLocaleTextTemplate>
    {
        public AlfaLocaleTextTemplateArray()
            : base(4)
        {
        }

        public AlfaLocaleTextTemplateArray(int aSize)
            : base(aSize)
        {
        }

        /// <summary>
        /// Unlike the template lookup, this match is exact and case-sensitive, even though Equals
        /// on the element ignores case.
        /// </summary>
        public AlfaLocaleTextTemplate FindByName(string aName)
        {
            return Find(
                delegate (AlfaLocaleTextTemplate txtT) { return txtT.Name.Equals(aName); }
                );
        }
    }

    /// <summary>
    /// A named query of a text template. It keeps its own copy of the parent's HTML flag, which
    /// AlfaTextTemplate.ChangeTextQueryHtml keeps in step.
    /// </summary>
    public class AlfaTextTemplateQuery : INameable, IAlfaXmlSerializable
    {
        [JsonIgnore]
        public string XmlElementTag => XMLTAG;
        public const string XMLTAG = "Query";

        private string name = "";
        private string query = "";
        private bool returnsHTML = false;
        private bool parentIsHtmlTemplate = false;

        public AlfaTextTemplateQuery()
        {
        }

        public AlfaTextTemplateQuery(bool parentIsHtmlTemplate)
        {
            this.parentIsHtmlTemplate = parentIsHtmlTemplate;
        }

        /// <summary>
        /// Copies only name and query text; ReturnsHTML and IsHtmlTemplate stay false.
        /// </summary>
        public AlfaTextTemplateQuery(AlfaTextTemplateQuery aQuery)
        {
            Set(aQuery);
        }

        public AlfaTextTemplateQuery(AlfaTextTemplateQuery aQuery, bool parentIsHtmlTemplate)
        {
            Set(aQuery);
            returnsHTML = aQuery.returnsHTML;
            this.parentIsHtmlTemplate = parentIsHtmlTemplate;
        }

        public bool IsHtmlTemplate
        {
            get
            {
                return parentIsHtmlTemplate;
            }
            set
            {
                parentIsHtmlTemplate = value;
            }
        }

        public bool ReturnsHTML
        {
            get
            {
                return returnsHTML;
            }
            set
            {
                returnsHTML = value;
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

        public string Query
        {
            get
            {
                return query;
            }
            set
            {
                query = value;
            }
        }

        public void Set(AlfaTextTemplateQuery aQuery)
        {
            name = aQuery.name;
            query = aQuery.query;
        }

        /// <summary>
        /// A flag missing from the element keeps its current value. So a query built with the
        /// template's flag keeps that flag when IsHtmlTemplate is absent.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                    name = reader.Value;
                else if (reader.Name == "Query")
                    query = reader.Value;
                else if (reader.Name == "ReturnsHTML")
                    returnsHTML = XmlConvert.ToBoolean(reader.Value);
                else if (reader.Name == "IsHtmlTemplate")
                    parentIsHtmlTemplate = XmlConvert.ToBoolean(reader.Value);
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {

                    // Query text stored as CDATA, as WriteXml stores it, replaces any Query
                    // attribute. When there are several CDATA sections, the last one wins.
                    case XmlNodeType.CDATA:
                        Query = reader.Value;
                        break;

                    // End tag
                    case XmlNodeType.EndElement:
                        return;
                }
            }

        }

        /// <summary>
        /// An empty name, false flags and empty query text are left out. ReadXml reads them back as
        /// the same values, except IsHtmlTemplate, which then keeps the constructor's flag.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            if (!string.IsNullOrEmpty(name))
                writer.WriteAttributeString("Name", name);

            if (returnsHTML)
                writer.WriteAttributeString("ReturnsHTML", XmlConvert.ToString(returnsHTML));
            if (parentIsHtmlTemplate)
                writer.WriteAttributeString("IsHtmlTemplate", XmlConvert.ToString(parentIsHtmlTemplate));

            if (!string.IsNullOrEmpty(query))
                writer.WriteCData(query);

            writer.WriteEndElement();
        }

        public override string ToString()
        {
            string dN = name;
            // An unnamed query falls back to object.ToString(), which gives the full type name.
            if (dN == "")
                dN = base.ToString();
            return dN;
        }

        /// <summary>
        /// NativeSqlEditor and AQLEditor are two views of the same Query text. Both trim on
        /// assignment, and assigning null throws NullReferenceException.
        /// </summary>
        [JsonIgnore]
        public string NativeSqlEditor
        {
            get
            {
                return Query;
            }
            set
            {
                Query = value.Trim();
            }
        }

        [JsonIgnore]
        public string AQLEditor
        {
            get
            {
                return Query;
            }
            set
            {
                Query = value.Trim();
            }
        }
    }

    public class AlfaTextTemplateQueryArray : NameableObjectArray
    {
        public AlfaTextTemplateQueryArray()
            : base(4)
        {
        }

        public AlfaTextTemplateQueryArray(int aSize)
            : base(aSize)
        {
        }

        /// <summary>
        /// Hides the base indexer to return typed queries. The list must hold only
        /// TorlafenTextTemplateQuery items, or the cast throws.
        /// </summary>
        new public AlfaTextTemplateQuery this[int index]
        {
            get
            {
                return (AlfaTextTemplateQuery)((System.Collections.ArrayList)this)[index];
            }
            set
            {
                ((System.Collections.ArrayList)this)[index] = value;
            }
        }

        /// <summary>
        /// Matches Name while ignoring case, returns the first match in list order, and returns
        /// null when none matches.
        /// </summary>
        public AlfaTextTemplateQuery FindByName(string aName)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].Name.Equals(aName, StringComparison.OrdinalIgnoreCase))
                    return this[i];
            return null;
        }
    }
}
