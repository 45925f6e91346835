/*
 * Holds the layout settings used to publish an object as a document and saves them to and loads
 * them from XML. These settings are the document title and type, page size and orientation, four
 * fonts, footer flags, paragraph spacing, orientation overrides per view and a document-wide
 * customization object. The constructor derives every font from the current scheme font. WriteXml
 * writes the settings as one element with child elements for the layout, each font group and the
 * footer. ReadXml walks those elements and changes only the settings whose attributes it finds.
 * The fonts are GDI+ resources that this object creates and replaces, and Dispose releases them.
 */
using System;

using QuanoLix;
using MibeNor;
using System.Drawing;
using System.Xml;

namespace PrideRen.ObjectPublication
{
    /// <summary>
    /// Contains all informations about the publishing of an object as a document.
    /// By reading and setting these values we can change the document layouts.
    /// </summary>
    public class ObjectPublishInfo : IAlfaXmlSerializable
    {
        // general document settings
        protected string docType = "DOC";
        // document title
        protected string docTitle = "";
        // pagesize
        protected string pageSize = "A4";
        // page orientation
        protected string pageOrientation = "Portrait";
        // include comments for views
        protected bool bIncludeComments = true;
        // different orientation per view name
        protected AlfaNameValueCollection customOrientation = new AlfaNameValueCollection();

        /// <summary>
        /// These four fonts are built in the constructor, and ReadXml disposes and replaces them.
        /// Dispose releases whatever font each field holds when it runs, including one stored
        /// through a property setter.
        /// </summary>
        protected Font pageViewNameFont;
        protected Font pageViewCommentFont;
        protected Font pageViewStdFont;
        protected Font footerFont;
        /// <summary>
        /// These flags start false. They are written as the UseDefault attribute and read back from
        /// it, and nothing in this class uses them to decide which font is chosen.
        /// </summary>
        protected bool bDefaultpageViewNameFont;
        protected bool bDefaultpageViewCommentFont;
        protected bool bDefaultpageViewStdFont;
        protected bool bDefaultFooterFont;

        /// <summary>
        /// These footer flags start false. ReadXml can only switch them on, never off.
        /// </summary>
        protected bool bFooterPropertyCaptions; 
        protected bool bFooterObjectImgProperty; 
        protected bool bFooterTimeStamp;         
        protected bool bFooterAliasName;         
        protected bool bFooterUserName;          
        /// <summary>
        /// This is the paragraph spacing in the same units as a font size. It starts equal to the
        /// standard font size and is also the fallback when a stored value cannot be parsed.
        /// </summary>
        protected float parSpacing; 

        // cstm of entire document (colors, fonts, etc)
        protected AlfaObjectViewCstm docCstm;


        /// <summary>
        /// Builds each font from the scheme font's family. For a standard size of 10 the view-name
        /// font is 12 bold, the comment font is 10 italic, the footer font is 8 bold and the
        /// paragraph spacing is 10.
        /// </summary>
        public ObjectPublishInfo()
        {
            docCstm = new AlfaObjectViewCstm();

            this.pageViewStdFont = AlfaGuiScheme.CurrentScheme.DSFont.CreateFont();
            this.pageViewNameFont = new Font(pageViewStdFont.FontFamily, pageViewStdFont.Size + 2, FontStyle.Bold);
            this.pageViewCommentFont = new Font(pageViewStdFont.FontFamily, pageViewStdFont.Size, FontStyle.Italic);
            this.footerFont = new Font(pageViewStdFont.FontFamily, pageViewStdFont.Size - 2, FontStyle.Bold);
            this.parSpacing = pageViewStdFont.Size;
        }
        
        //--------------------------------------
        // releases the fonts
        //--------------------------------------
        public void Dispose()
        {
            // Each font is checked for null first, because a property setter may have stored null
            // in any of the four fields.
            if (pageViewNameFont != null)
                pageViewNameFont.Dispose();
            if (pageViewCommentFont != null)
                pageViewCommentFont.Dispose();
            if (pageViewStdFont != null)
                pageViewStdFont.Dispose();
            if (footerFont != null)
                footerFont.Dispose();
        }
        //////////////////////////////////////////
        // Public Class methods
        //////////////////////////////////////////	
        
        public bool UseDefaultPageViewNameFont
        {
            // These UseDefault flags are only stored and serialized. WriteXml still writes the
            // full font description whether a flag is true or false.
            get { return bDefaultpageViewNameFont; }
            set { bDefaultpageViewNameFont = value; }
        }
        public bool UseDefaultPageViewCommentFont
        {
            get { return bDefaultpageViewCommentFont; }
            set { bDefaultpageViewCommentFont = value; }
        }
        public bool UseDefaultPageViewStandardFont
        {
            get { return bDefaultpageViewStdFont; }
            set { bDefaultpageViewStdFont = value; }
        }
        public bool UseDefaultFooterFont
        {
            get { return bDefaultFooterFont; }
            set { bDefaultFooterFont = value; }
        }

        #region Public Properties
        /// <summary>
        /// The font setters store the given instance as it is, without disposing the font it
        /// replaces. The instance then belongs to this object and is disposed by Dispose or by the
        /// next ReadXml that replaces it.
        /// </summary>
        public Font PageViewNameFont
        {
            get { return pageViewNameFont; }
            set { pageViewNameFont = value; }
        }
        public Font PageViewCommentFont
        {
            get { return pageViewCommentFont; }
            set { pageViewCommentFont = value; }
        }
        public Font PageViewStandardFont
        {
            get { return pageViewStdFont; }
            set { pageViewStdFont = value; }
        }
        public Font FooterFont
        {
            get { return footerFont; }
            set { footerFont = value; }
        }
        public string DocumentTitle
        {
            get { return docTitle; }
            set { docTitle = value; }
        }
        public string DocumentType
        {
            get { return docType; }
            set { docType = value; }
        }
        public string PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }
        public string PageOrientation
        {
            get { return pageOrientation; }
            set { pageOrientation = value; }
        }
        /// <summary>
        /// WriteXml writes this value with float.ToString and ReadXml parses it with
        /// float.TryParse. Both use the current culture, so the value round-trips when it is
        /// written and read under the same culture.
        /// </summary>
        public float ParagraphSpacing
        {
            get { return parSpacing; }
            set { parSpacing = value; }
        }
        public bool IncludeComments
        {
            get { return bIncludeComments; }
            set { bIncludeComments = value; }
        }
        public bool IncludeFooterPropertyCaptions
        {
            get { return bFooterPropertyCaptions; }
            set { bFooterPropertyCaptions = value; }
        }
        public bool IncludeFooterTimeStamp
        {
            get { return bFooterTimeStamp; }
            set { bFooterTimeStamp = value; }
        }
        public bool IncludeFooterAliasName
        {
            get { return bFooterAliasName; }
            set { bFooterAliasName = value; }
        }
        public bool IncludeFooterUserName
        {
            get { return bFooterUserName; }
            set { bFooterUserName = value; }
        }
        public bool IncludeFooterObjectImgProperty
        {
            get { return bFooterObjectImgProperty; }
            set { bFooterObjectImgProperty = value; }
        }
        #endregion

        #region Document-wide Customizations
        /// <summary>
        /// This property has no setter, but ReadXml replaces the instance with a freshly read one
        /// when it meets a customization element. Code that keeps an earlier reference would then
        /// hold an object no longer in use.
        /// </summary>
        public AlfaObjectViewCstm DocCstm
        {
            get { return docCstm; }
        }

        #endregion
        
        #region TorlafenXmlSerializable Members

        /// <summary>
        /// An empty orientation is stored as the marker "EMPTY". This keeps an explicit empty value
        /// as a real entry in the collection and lets it survive serialization as "view:EMPTY"
        /// instead of "view:".
        /// </summary>
        public void SetOrientation(string aViewName, string anOrient)
        {
            if (anOrient == "")
                anOrient = "EMPTY";

            customOrientation[aViewName] = anOrient;
        }

        /// <summary>
        /// A lookup that finds nothing returns "", and so does a stored "EMPTY" marker. For
        /// example, after SetOrientation("Main", "") the call GetOrientation("Main") returns "".
        /// </summary>
        public string GetOrientation(string aViewName)
        {
            string sOrientResult = "";
            string sOrient = customOrientation[aViewName];
            if (sOrient != null)
            {
                if (sOrient == "EMPTY")
                    sOrient = "";
                sOrientResult = sOrient;
            }
            return sOrientResult;
        }

        /// <summary>
        /// This returns the same name that WriteXml uses for its outer element.
        /// </summary>
        public string XmlElementTag
        {
            get { return "AlfaObjectPublishInfo"; }
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            // Each override is flattened to "view:orientation", so view "Main" set to "Landscape"
            // becomes "Main:Landscape". The pairs are joined into a single attribute, which
            // ReadXml splits on ',' and then on ':'.
            AlfaStrArray arrStr = new AlfaStrArray();
            foreach (string s in customOrientation.AllKeys)
                arrStr.Add(s + ":" + customOrientation[s]); 

            // The attribute names written below must match the names ReadXml looks for. Renaming
            // one on either side makes that setting fall back to its current value when loaded.
            writer.WriteStartElement("AlfaObjectPublishInfo");

            writer.WriteStartElement("DocumentLayout");
            writer.WriteAttributeString("DocumentTitle", docTitle);
            writer.WriteAttributeString("DocumentType", docType);
            writer.WriteAttributeString("DefaultOrientation", pageOrientation);
            writer.WriteAttributeString("PageSize", pageSize);
            writer.WriteAttributeString("ParagraphSpacing", parSpacing.ToString());
            writer.WriteAttributeString("CustomOrientation", arrStr.ToCommaString());
            writer.WriteEndElement();


            // data pertaining to page view standard text
            writer.WriteStartElement("PageStandardText");
            // Booleans are written with ToString as "True" or "False". These strings equal
            // bool.TrueString and bool.FalseString, which ReadXml compares against for the include
            // flags.
            writer.WriteAttributeString("UseDefault", bDefaultpageViewStdFont.ToString());
            // The font is dereferenced without a null check, so each of the four font fields must
            // hold a font when WriteXml runs.
            writer.WriteAttributeString("FontType", pageViewStdFont.FontFamily.Name);
            writer.WriteAttributeString("FontSize", pageViewStdFont.Size.ToString());
            // A combined style is written as its enum names joined with ", ", for example "Bold,
            // Italic". Enum.TryParse in ReadXml accepts this form.
            writer.WriteAttributeString("FontStyle", pageViewStdFont.Style.ToString());
            writer.WriteEndElement();

            // data pertaining to page view names
            writer.WriteStartElement("PageViewNames");
            writer.WriteAttributeString("UseDefault", bDefaultpageViewNameFont.ToString());
            writer.WriteAttributeString("FontType", pageViewNameFont.FontFamily.Name);
            writer.WriteAttributeString("FontSize", pageViewNameFont.Size.ToString());
            writer.WriteAttributeString("FontStyle", pageViewNameFont.Style.ToString());
            writer.WriteEndElement();

            // data pertaining to page view comments
            writer.WriteStartElement("PageViewComments");
            writer.WriteAttributeString("UseDefault", bDefaultpageViewCommentFont.ToString());
            writer.WriteAttributeString("FontType", pageViewCommentFont.FontFamily.Name);
            writer.WriteAttributeString("FontSize", pageViewCommentFont.Size.ToString());
            writer.WriteAttributeString("FontStyle", pageViewCommentFont.Style.ToString());
            writer.WriteAttributeString("IncludeComments", bIncludeComments.ToString());
            writer.WriteEndElement();

            // data pertaining to page header.footer
            writer.WriteStartElement("Footer");
            writer.WriteAttributeString("UseDefault", bDefaultFooterFont.ToString());
            writer.WriteAttributeString("FontType", footerFont.FontFamily.Name);
            writer.WriteAttributeString("FontSize", footerFont.Size.ToString());
            writer.WriteAttributeString("FontStyle", footerFont.Style.ToString());
            writer.WriteAttributeString("IncludePropertyCaptions", bFooterPropertyCaptions.ToString());
            writer.WriteAttributeString("IncludeTimeStamp", bFooterTimeStamp.ToString());
            writer.WriteAttributeString("IncludeObjectImgProperty", bFooterObjectImgProperty.ToString());
            writer.WriteAttributeString("IncludeAliasName", bFooterAliasName.ToString());
            writer.WriteAttributeString("IncludeUserName", bFooterUserName.ToString());
            writer.WriteEndElement();

            // The customization is written inside the outer element, after the footer. ReadXml
            // recognises it by its element name and not by its position.
            if (docCstm != null)
                docCstm.WriteXml(writer);
            writer.WriteEndElement();
        }


        /// <summary>
        /// The loop runs until the reader has no more nodes. It handles each known element wherever
        /// it appears in the remaining input and skips every other node.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Only the orientation overrides are cleared. Every other setting keeps its current
            // value unless the input supplies a matching attribute.
            this.customOrientation.Clear();

            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element &&
                        reader.Name == "AlfaObjectViewCustomization")
                {
                    // A new instance replaces the current customization before it reads, so
                    // nothing from the previous customization carries over.
                    docCstm = new AlfaObjectViewCstm();
                    docCstm.ReadXml(reader);
                }
                else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "DocumentLayout")
                {
                    // Each string attribute is copied only when present. A missing attribute
                    // leaves the field as it was, while an attribute that is present but empty
                    // overwrites it with "".
                    string sAttr = null;
                    sAttr = reader.GetAttribute("DocumentTitle");
                    if (sAttr != null)
                        docTitle = sAttr;
                    sAttr = reader.GetAttribute("DocumentType");
                    if (sAttr != null)
                        docType = sAttr;
                    sAttr = reader.GetAttribute("DefaultOrientation");
                    if (sAttr != null)
                        pageOrientation = sAttr;

                    sAttr = reader.GetAttribute("PageSize");
                    if (sAttr != null)
                        pageSize = sAttr;


                    // The spacing is reparsed only when a PageSize attribute was found. In that
                    // case a missing or unparsable ParagraphSpacing value, which TryParse leaves
                    // as 0, is replaced by the current standard font size.
                    if (sAttr != null &&
                        !float.TryParse(reader.GetAttribute("ParagraphSpacing"), out parSpacing))
                        parSpacing = pageViewStdFont.Size;


                    sAttr = reader.GetAttribute("CustomOrientation");
                    if (sAttr != null)
                    {
                        // parse
                        AlfaStrArray arrStr = new AlfaStrArray(sAttr, ',');
                        for (int i = 0; i < arrStr.Count; i++)
                        {
                            // Entries that do not split into exactly two parts are dropped. An
                            // entry such as "Main" alone or "a:b:c" adds no override.
                            AlfaStrArray arrKey = new AlfaStrArray(arrStr[i], ':');
                            if (arrKey.Count == 2)
                                this.customOrientation.Add(arrKey[0], arrKey[1]);
                        }
                    }
                }
               else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "PageStandardText")
                {
                    // A missing or unparsable UseDefault value leaves the flag unchanged, because
                    // the field is written only when TryParse succeeds.
                    bool bDefault = false;
                    if (bool.TryParse(reader.GetAttribute("UseDefault"), out bDefault))
                        this.bDefaultpageViewStdFont = bDefault;

                    FontStyle fStyle = FontStyle.Regular;
                    string fontName = reader.GetAttribute("FontType");
                    if (fontName != null)
                    {
                        float fontSize;
                        // The fallback size is read from the current font before that font is
                        // disposed below. Reversing these steps would read a disposed font.
                        if (!float.TryParse(reader.GetAttribute("FontSize"), out fontSize))
                            fontSize = pageViewStdFont.Size;

                        string sStyle = reader.GetAttribute("FontStyle");
                        // A named FontStyle value, single such as "Bold" or combined such as
                        // "Bold, Italic" as WriteXml produces, is parsed directly. A missing or
                        // unparsable value goes to GetProperFontStyle. That call sets the style
                        // to the first one the family supports.
                        if (sStyle == null || !Enum.TryParse(sStyle, out fStyle))
                            GetProperFontStyle(fontName, ref fStyle);

                        // The old font is disposed only after the new font's name, size and style
                        // are all known. The new Font is then built from those values. A font name
                        // that is not installed makes the FontFamily constructor in
                        // GetProperFontStyle throw before this point, when the style attribute is
                        // missing or invalid.
                        if (pageViewStdFont != null)
                            pageViewStdFont.Dispose();

                        pageViewStdFont = new Font(fontName, fontSize, fStyle);
                    }
                }
                else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "PageViewNames")
                {
                    bool bDefault = false;
                    if (bool.TryParse(reader.GetAttribute("UseDefault"), out bDefault))
                        this.bDefaultpageViewNameFont = bDefault;

                    FontStyle fStyle = FontStyle.Regular;
                    string fontName = reader.GetAttribute("FontType");
                    if (fontName != null)
                    {
                        float fontSize;
                        if (!float.TryParse(reader.GetAttribute("FontSize"), out fontSize))
                            fontSize = pageViewNameFont.Size;

                        string sStyle = reader.GetAttribute("FontStyle");
                        // This does the same as for the standard text. If Enum.TryParse fails,
                        // fStyle is the default Regular, and GetProperFontStyle then replaces it
                        // with the first style the family supports.
                        if (sStyle == null || !Enum.TryParse(sStyle, out fStyle))
                            GetProperFontStyle(fontName, ref fStyle);

                        if (pageViewNameFont != null)
                            pageViewNameFont.Dispose();

                        pageViewNameFont = new Font(fontName, fontSize, fStyle);
                    }
                }
                else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "PageViewComments")
                {
                    bool bDefault = false;
                    if (bool.TryParse(reader.GetAttribute("UseDefault"), out bDefault))
                        this.bDefaultpageViewCommentFont = bDefault;

                    FontStyle fStyle = FontStyle.Regular;
                    string fontName = reader.GetAttribute("FontType");
                    if (fontName != null)
                    {
                        float fontSize;
                        if (!float.TryParse(reader.GetAttribute("FontSize"), out fontSize))
                            fontSize = pageViewCommentFont.Size;

                        string sStyle = reader.GetAttribute("FontStyle");
                        if (sStyle == null || !Enum.TryParse(sStyle, out fStyle))
                            GetProperFontStyle(fontName, ref fStyle);

                        if (pageViewCommentFont != null)
                            pageViewCommentFont.Dispose();

                        pageViewCommentFont = new Font(fontName, fontSize, fStyle);
                    }


                    // Only the exact string "False" turns comments off. Any other value, including
                    // "false" in lower case, leaves the flag as it is, so it can be cleared but
                    // never set back to true here.
                    string sAttr = reader.GetAttribute("IncludeComments");
                    if (sAttr != null && sAttr == bool.FalseString)
                        bIncludeComments = false;
                }
                else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "Footer")
                {
                    bool bDefault = false;
                    if (bool.TryParse(reader.GetAttribute("UseDefault"), out bDefault))
                        this.bDefaultFooterFont = bDefault;

                    FontStyle fStyle = FontStyle.Regular;
                    string fontName = reader.GetAttribute("FontType");
                    if (fontName != null)
                    {
                        float fontSize;
                        if (!float.TryParse(reader.GetAttribute("FontSize"), out fontSize))
                            fontSize = footerFont.Size;

                        string sStyle = reader.GetAttribute("FontStyle");
                        if (sStyle == null || !Enum.TryParse(sStyle, out fStyle))
                            GetProperFontStyle(fontName, ref fStyle);

                        if (footerFont != null)
                            footerFont.Dispose();

                        footerFont = new Font(fontName, fontSize, fStyle);
                    }

                    // Each footer flag is switched on only by the exact string "True". A value of
                    // "False" or any other value leaves the current flag unchanged, so flags that
                    // were already on stay on.
                    string sAttr = reader.GetAttribute("IncludePropertyCaptions");
                    if (sAttr != null && sAttr == bool.TrueString)
                        bFooterPropertyCaptions = true;

                    sAttr = reader.GetAttribute("IncludeTimeStamp");
                    if (sAttr != null && sAttr == bool.TrueString)
                        bFooterTimeStamp = true;

                    sAttr = reader.GetAttribute("IncludeObjectImgProperty");
                    if (sAttr != null && sAttr == bool.TrueString)
                        bFooterObjectImgProperty = true;

                    sAttr = reader.GetAttribute("IncludeAliasName");
                    if (sAttr != null && sAttr == bool.TrueString)
                        bFooterAliasName = true;

                    sAttr = reader.GetAttribute("IncludeUserName");
                    if (sAttr != null && sAttr == bool.TrueString)
                        bFooterUserName = true;
                }
            }
        }
        
        /// <summary>
        /// Tries the styles in the order Regular, Bold, Italic, then Bold|Italic, and stops at the
        /// first one the family reports as available. For example, a family that offers only italic
        /// gives Italic and true. ReadXml ignores the return value and uses only the style written
        /// to fontStyle.
        /// </summary>
        public static bool GetProperFontStyle(string fontName, ref FontStyle fontStyle)
        {
            using (FontFamily fam = new FontFamily(fontName))
            {
            // The incoming style is always overwritten, so the caller's value has no effect on the
            // result.
            fontStyle = FontStyle.Regular;
            if (!fam.IsStyleAvailable(fontStyle))
            {
                fontStyle = FontStyle.Bold;
                if (!fam.IsStyleAvailable(fontStyle))
                {
                    fontStyle = FontStyle.Italic;
                    if (!fam.IsStyleAvailable(fontStyle))
                    {
                        // Italic is combined with Bold here, so the last candidate tested is
                        // Bold|Italic.
                        fontStyle |= FontStyle.Bold;
                        if (!fam.IsStyleAvailable(fontStyle))
                        {
                            // When none of the four styles is available, the method falls back to
                            // Regular and returns false. The caller still receives a defined style
                            // in that case.
                            fontStyle = FontStyle.Regular;
                            return false;
                        }
                    }
                }
            }
            }

            return true;
        }

        #endregion

    }
}
