/*
 * Loads an XML template and renders HTML text from it for one culture. GetHtmlByCulture picks the
 * html element, runs two overridable hooks, then lets SetVariables walk the tree and rewrite it in
 * place. That walk maps each IDOC: stylesheet, script or image reference to a generated file name
 * and replaces each AlfaHtmlElement placeholder with data from the model source. The placeholder
 * content comes from a query table, property values with optional filters, or a format string
 * filled from the call parameters. DownloadTempFiles then reads the name maps built during
 * rendering, so it has to run after GetHtmlByCulture.
 */
using QuanoLix;
using System;
using System.Reflection;
using System.Collections.Specialized;
using System.Xml;
using AlfaCore;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Net;

namespace PrideRen
{	
    public class AlfaXHtmlDocument : XmlDocument
    {
        /// <summary>
        /// Model source from the constructor; used for instance and value lookup, queries, class
        /// lookup, unit replacement and document download.
        /// </summary>
        protected AlfaModelSource ms;

        protected AlfaInstance baseInst;
        protected AlfaReference baseRef = AlfaReference.Empty;
        /// <summary>
        /// When false, onclick handlers are still written for classes named ALFA_IDOCUMENT or
        /// ALFA_URI.
        /// </summary>
        protected bool bAllowNavigation = true;
        /// <summary>
        /// Prefix put in front of generated stylesheet and script names; image sources use
        /// AlfaRunTimeEnv.TmpRelativePath instead.
        /// </summary>
        protected string tmpPath = "";

        /// <summary>
        /// Each map goes from the original IDOC: attribute value to the generated file name, so a
        /// source used twice gets one name, also across calls; DownloadTempFiles walks these maps.
        /// </summary>
        protected NameValueCollection cssFiles = new NameValueCollection();
        protected NameValueCollection jsFiles = new NameValueCollection();
        protected NameValueCollection imageFiles = new NameValueCollection();

        public AlfaXHtmlDocument(AlfaModelSource aMS)
            : base()
        {
            ms = aMS;
        }

        public void ReadFromString(string aStr)
        {
            // Unlike ReadFromStream, the text passes through CleanInvalidXmlChars before parsing.
            base.LoadXml(aStr.CleanInvalidXmlChars());
        }
        public void ReadFromStream(Stream aStream)
        {
            base.Load(aStream);
        }

        public bool AllowNavigation{
            get {
                return bAllowNavigation;
            }
            set {
                bAllowNavigation = value;
            }
        }

        public string TmpPath
        {
            get {
                return tmpPath;
            }
            set {
                tmpPath = value;
            }
        }

        public XmlNodeList FindElementsByTagName(string aTagName)
        {            
            // XmlDocument tag matching is case-sensitive, so only the all-lowercase and
            // all-uppercase spellings are found; "Culture_1033" is looked up as "culture_1033" and
            // then "CULTURE_1033".
            XmlNodeList nl = GetElementsByTagName(aTagName.ToLower());
            if (nl.Count == 0) {
                nl = GetElementsByTagName(aTagName.ToUpper());
            }
            return nl;
        }


        public NameValueCollection CssFiles {
            get {
                return cssFiles;
            }
        }
        public NameValueCollection ImageFiles {
            get {
                return imageFiles;
            }
        }

        /// <summary>
        /// Overridden so that loads through the base type are cleaned the same way as
        /// ReadFromString.
        /// </summary>
        public override void LoadXml(string xml)
        {
            base.LoadXml(xml.CleanInvalidXmlChars());
        }
 
        public virtual string GetHtmlByCulture(int aCulture)
        {
            NameValueCollection ps = new NameValueCollection();                        
            return GetHtmlByCulture(aCulture, ps);
        }       

        public virtual string GetHtmlByCulture(int aCulture, NameValueCollection aParams)
        {
            // The value may carry spaces and single quotes around it; GetRefFromString strips both
            // before building the reference.
            string s = aParams["@BASE"];
            if (!string.IsNullOrEmpty(s)) {
                baseRef = GetRefFromString(s);
                baseInst = ms.GetInstance(baseRef);
            }

            XmlNode aHtmlNode = null;
            
            XmlNodeList nl = FindElementsByTagName("Culture_" + aCulture.ToString());
            if (nl != null && nl.Count != 0) {
                // Only the first matching culture element is used.
                XmlNode culture = nl[0];
                if (!culture.HasChildNodes) {
                    throw new PrideRenException(AlfaCore.Tr.Translate("Invalid HTML document: The XML node Culture must have a subordinate node <html>."));
                }
                // The first child of any node type must be the html element; a leading comment or
                // text node makes the call throw.
                aHtmlNode = culture.ChildNodes[0];
                if (!aHtmlNode.Name.Equals("html", StringComparison.InvariantCultureIgnoreCase)) {
                    throw new PrideRenException(AlfaCore.Tr.Translate("Invalid HTML document: The first node under the XML node Culture must be the node <html>."));
                }
            }
            else {
                // Fallback with the exact lowercase name, taking the first html element in
                // document order.
                nl = GetElementsByTagName("html");
                if (nl == null || nl.Count == 0) {
                    throw new PrideRenException(AlfaCore.Tr.Translate("Invalid HTML document: The node <html> has not been found in the document."));
                }
                aHtmlNode = nl[0];                
            }
            // The hooks run before substitution, so changes a derived class makes are seen by
            // SetVariables; body is found by a depth-first search that also checks the html node
            // itself.
            PreprocessHtml(aHtmlNode, aParams); 
            XmlNode aBodyNode = GetFirstChildByTag(aHtmlNode, "body");
            if (aBodyNode != null) {
                PreprocessBody(aBodyNode, aParams); 
            }

            // Changes are made to the loaded document itself, so placeholders are gone after the
            // first render and a later call works on the already substituted tree.
            SetVariables(aHtmlNode, aParams);

            MemoryStream stream = new MemoryStream();
            try {
                string t = aHtmlNode.OuterXml;
                // Only the html element is emitted, with a DOCTYPE line in front; anything outside
                // it, such as the culture wrapper, is dropped.
                t = "<!DOCTYPE HTML>\r\n" + t;

                return t;
            }
            finally {
                stream.Close();
            }
        }

        protected virtual void PreprocessHtml(XmlNode aHtmlNode, NameValueCollection aParams)
        {        
        }
        protected virtual void PreprocessBody(XmlNode aHtmlNode, NameValueCollection aParams)
        {
        }

        protected void SetInnerText(XmlNode aNode, string aText)
        {
            // Single-line text goes in as plain text and is escaped by the XML writer; multi-line
            // text has CR removed, each line HTML-encoded and the lines joined with <br/>, and is
            // set as markup, so "a\r\nb" becomes "a<br/>b".
            if (aText.IndexOf("\n") == -1) {
                aNode.InnerText = aText;
                return;
            }
            aText = aText.Replace("\r", "");
            AlfaStrArray arr = new AlfaStrArray(aText, (char)'\n');
            aText = "";
            for (int i = 0; i < arr.Count; i++) {
                if (i > 0) {
                    aText = aText + "<br/>";
                }
                aText = aText + WebUtility.HtmlEncode(arr[i]);
            }
            aNode.InnerXml = aText;
        }
        protected XmlNode GetFirstChildByTag(XmlNode aNode, string aTagName)
        {
            // Pre-order depth-first search that compares names case-insensitively and returns the
            // node itself when it matches; null when nothing matches.
            if (aNode.Name.Equals(aTagName, StringComparison.InvariantCultureIgnoreCase)) {
                return aNode;
            }
            if (!aNode.HasChildNodes) {
                return null;
            }
            for (int i = 0; i < aNode.ChildNodes.Count; i++) {
                XmlNode aTmp = GetFirstChildByTag(aNode.ChildNodes[i], aTagName);
                if (aTmp != null) {
                    return aTmp;
                }
            }
            return null;
        }

        /// <summary>
        /// Recursive walk that rewrites resource links and expands data placeholders; the attribute
        /// checks for type, rel and the IDOC: prefix are case-sensitive.
        /// </summary>
        protected virtual void SetVariables(XmlNode aNode, NameValueCollection aParams)
        {
            // replaces CSS files
            if (aNode.Name.Equals("link", StringComparison.InvariantCultureIgnoreCase)) {
                var attrType = aNode.Attributes["type"];
                // A link needs type exactly "text/css", rel exactly "stylesheet" and an href
                // starting with IDOC: to be rewritten.
                if (attrType != null && attrType.Value.Equals("text/css")) {
                    var attrRel = aNode.Attributes["rel"];
                    var attrHref = aNode.Attributes["href"];
                    if (attrRel != null && attrRel.Value.Equals("stylesheet")
                           && attrHref != null && attrHref.Value.StartsWith("IDOC:")) {
                        string filename = cssFiles[attrHref.Value];
                        if (filename == null) {
                            // The new name is a fresh AlfaGuid plus the source's extension, so the
                            // extension survives the renaming.
                            filename = AlfaGuid.New() + Path.GetExtension(attrHref.Value);
                            cssFiles[attrHref.Value] = filename;
                        }
                        ((XmlElement)aNode).SetAttribute("href", tmpPath + filename);
                    }
                }
            }
            // replaces JS files
            if (aNode.Name.Equals("script", StringComparison.InvariantCultureIgnoreCase)) {
                var attrType = aNode.Attributes["type"];
                // A script without a type attribute, or with any other type, keeps its original
                // src.
                if (attrType != null && attrType.Value.Equals("text/javascript")) {
                    var attrSrc = aNode.Attributes["src"];
                    if (attrSrc != null && attrSrc.Value.StartsWith("IDOC:")) {
                        string filename = jsFiles[attrSrc.Value];
                        if (filename == null) {
                            filename = AlfaGuid.New() + Path.GetExtension(attrSrc.Value);
                            jsFiles[attrSrc.Value] = filename;
                        }
                        ((XmlElement)aNode).SetAttribute("src", tmpPath + filename);
                    }
                }
            }
            // replaces IDOC images
            if (aNode.Name.Equals("img", StringComparison.InvariantCultureIgnoreCase)) {
                var attrSrc = aNode.Attributes["src"];
                // Images need only the IDOC: prefix; no type check is made.
                if (attrSrc != null && attrSrc.Value.StartsWith("IDOC:")) {
                    string filename = imageFiles[attrSrc.Value];
                    if (filename == null) {
                        filename = AlfaGuid.New() + Path.GetExtension(attrSrc.Value);
                        imageFiles[attrSrc.Value] = filename;
                    }
                    ((XmlElement)aNode).SetAttribute("src", Path.Combine(AlfaRunTimeEnv.TmpRelativePath, filename));
                }
            }
            // sets DATA-dependent elements
            if (aNode.Name.Equals("AlfaHtmlElement", StringComparison.InvariantCultureIgnoreCase)) {
                XmlNode nParent = aNode.ParentNode;
                // Clearing the parent's text removes all its children, the placeholder and its
                // siblings included; any generated content is then appended to this parent.
                nParent.InnerText = ""; // element to be substituted
                // Without a base instance the parent is left empty.
                if (baseInst != null) {
                    AlfaReference refApply = baseInst.Reference;
                    string formatStr = "";
                    XmlAttribute attr = aNode.Attributes["FormatString"];
                    if (attr != null && !string.IsNullOrEmpty(attr.Value)) {
                        formatStr = attr.Value;
                    }
                    // -1 means no limit; a MaxCount that does not parse is logged and the limit
                    // stays off.
                    int nMaxCount = -1;
                    attr = aNode.Attributes["MaxCount"];
                    if (attr != null && !string.IsNullOrEmpty(attr.Value)) {
                        try {
                            nMaxCount = int.Parse(attr.Value);
                        }
                        catch (Exception e) {
                            LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
                        }
                    }
                    // ApplyTo names a key in the call parameters, not a reference; a missing or
                    // empty value keeps the base instance's reference.
                    attr = aNode.Attributes["ApplyTo"];
                    if (attr != null) {
                        string refStr = aParams[attr.Value];
                        if (!string.IsNullOrEmpty(refStr)) {
                            refApply = GetRefFromString(refStr);
                        }
                    }
                    attr = aNode.Attributes["PropName"]; // if PropName is given, it overrides ApplyTo
                    if (attr != null) {
                        // the starting Reference is defined by ApplyTo attribute or main class of the context document designation
                        AlfaValue refVal = GetValue(refApply, attr.Value);
                        // A property that is empty or not a reference ends processing with the
                        // parent already empty.
                        if (!AlfaValue.IsNullOrEmpty(refVal) && (refVal.Type == AlfaValueType.Reference)) {
                            refApply = ((AlfaRefValue)refVal).Datum;
                        }
                        else {
                            return;
                        }
                    }
                    AlfaClass aClassApply = null;
                    // When SQL is present, this branch always returns, so ShowProps, FormatString
                    // filling and the parent onclick below are not used.
                    string sql = GetSqlText(aNode);
                    if (!String.IsNullOrEmpty(sql))
                    {
                        // Report generates HTML text defining a table from the query Sql      
                        try {
                            var objExecutor = new CustomReportExecutor(ms);
                            // Failures anywhere in the query or table building are logged at debug
                            // level and swallowed, leaving any rows already appended.
                            AlfaDataSet ds = objExecutor.ExecuteQuery(sql, "", refApply, AlfaReference.Empty, aParams);
                            if (AlfaDataSet.IsNullOrEmpty(ds) || ds.Columns.Count == 0) {
                                return;
                            }
                            AlfaRefImageArray arr = new AlfaRefImageArray();
                            // Rows whose formatted text is empty are skipped and do not count
                            // toward MaxCount.
                            for (int i = 0; i < ds.Count; i++) {
                                string tmpImg = ds.GetFormatImage(i, ds.Columns, formatStr);
                                if (!String.IsNullOrEmpty(tmpImg)) {
                                    arr.Add(new AlfaRefImage(ds[i].Reference, tmpImg));
                                    // With MaxCount 3 and 10 rows that all format, the limit is
                                    // reached at row index 2 and a trailing "... + 7 more ..."
                                    // entry is added. The number is ds.Count minus MaxCount, so
                                    // skipped empty rows are included in it. The last condition
                                    // leaves out the marker when the limit is hit on the final
                                    // row.
                                    if ((nMaxCount != -1) && (arr.Count >= nMaxCount) && (i < ds.Count - 1)) {
                                        arr.Add(new AlfaRefImage(String.Format(AlfaCore.Tr.Translate("... + {0} more ..."), ds.Count - nMaxCount)));
                                        break;
                                    }
                                }
                            }
                            if (arr.Count > 0) {
                                // One-column table with one row for each entry, the trailing
                                // marker included.
                                XmlNode nNew = CreateElement("table");
                                nParent.AppendChild(nNew);
                                for (int i = 0; i < arr.Count; i++) {
                                    XmlElement nTr = CreateElement("tr");
                                    nNew.AppendChild(nTr);
                                    XmlElement nTd = CreateElement("td");
                                    nTr.AppendChild(nTd);
                                    SetInnerText(nTd, ((AlfaRefImage)arr[i]).Image);                            
                                    // The class is looked up per row from that row's own
                                    // reference, so navigation is decided row by row.
                                    aClassApply = ms.FindClassById(((AlfaRefImage)arr[i]).Reference.ClassId);
                                    // Apply the onclick defined in the node only if the class is naviable (Uri or Document) or the allow navigation flag has been set from outside
                                    if (aClassApply != null && (bAllowNavigation || aClassApply.Name.Equals("ALFA_IDOCUMENT") || aClassApply.Name.Equals("ALFA_URI"))) {
                                        attr = aNode.Attributes["onclick"];                            
                                        // This casts the array element to TorlafenReference, while
                                        // the other lines in this loop use it as TorlafenRefImage.
                                        if (attr != null && !string.IsNullOrEmpty(attr.Value) && !((AlfaReference)arr[i]).IsEmpty) {                                
                                            // Every @REF in the handler becomes the row's
                                            // reference text, and the pointer cursor marks the
                                            // cell as clickable.
                                            string script = attr.Value.Replace("@REF", ((AlfaRefImage)arr[i]).Reference.ToString());
                                            nTd.SetAttribute("onclick", script);
                                            nTd.SetAttribute("style", "cursor:pointer;");
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e) {
                            LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
                        }
                        return;
                    }

                    // ShowProps attribute defines the list of properties 
                    attr = aNode.Attributes["ShowProps"];
                    if (attr != null) {
                        // Comma-separated property names, each read from the applied reference
                        // through GetValue.
                        AlfaStrArray propArr = new AlfaStrArray(attr.Value, ',');
                        AlfaNameValueCollection propColl = new AlfaNameValueCollection(propArr.Count);
                        for (int i = 0; i < propArr.Count; i++) {
                            AlfaValue val = GetValue(refApply, propArr[i]);
                            // Filters are tried only when a single property is listed; a non-empty
                            // filter result replaces the text with a styled table and returns, so
                            // no onclick is set on the parent.
                            if (propArr.Count == 1) {
                                AlfaFilterResult aFarbCol = ApplyFilters(aNode, val);
                                if (!aFarbCol.IsEmpty) {
                                    InsertFilterResultIntoHtml(nParent, aFarbCol, val);                                
                                    return;
                                }
                            }

                            string valStr = "";
                            // The translated text wins when one is defined; a missing value
                            // becomes an empty string.
                            if (!AlfaValue.IsNullOrEmpty(val)) {
                                valStr = val.ToString();
                                if (val.TranslationDefined()) {
                                    valStr = val.ToTranslatedString();
                                }
                            }
                            propColl[propArr[i]] = valStr;
                        }
                        SetInnerText(nParent, GetFormattedString(propColl, formatStr));
                    }
                    else { // replace only all variable parts of format string without info on properties
                        // Without ShowProps each {key} in FormatString is replaced by the matching
                        // call parameter, so "Hi {name}" with name=Bob gives "Hi Bob".
                        for (int i = 0; i < aParams.Count; i++) {
                            string varName = aParams.GetKey(i);
                            string varVal = aParams[varName];
                            formatStr = formatStr.Replace("{" + varName + "}", varVal);
                        }
                        SetInnerText(nParent, formatStr);
                    }

                    // The handler goes on the parent element and uses the reference after any
                    // ApplyTo or PropName change.
                    aClassApply = ms.FindClassById(refApply.ClassId);
                    // Apply the onclick defined in the node only if the class is naviable (Uri or Document) or the allow navigation flag has been set from outside
                    if (aClassApply != null && (bAllowNavigation || aClassApply.Name.Equals("ALFA_IDOCUMENT") || aClassApply.Name.Equals("ALFA_URI"))) {
                        attr = aNode.Attributes["onclick"];                    
                        if (attr != null && !string.IsNullOrEmpty(attr.Value)) {                            
                            string script = attr.Value.Replace("@REF", ((AlfaReference)refApply).ToString());
                            // SetNamedItem replaces an onclick already on the parent instead of
                            // adding a second one.
                            XmlAttribute nNew = CreateAttribute("onclick");
                            nParent.Attributes.SetNamedItem(nNew);
                            nNew.Value = script;
                        }
                    }
                }
                // The placeholder was removed along with the parent's content, so its subtree is
                // never walked; a TorlafenHtmlElement nested inside another one is never
                // processed.
                return; // nested TorlafenHtmlElements are forbidden
            }
            if (aNode.HasChildNodes) {
                // Children are walked from last to first because handling a TorlafenHtmlElement
                // clears its parent's text and appends new nodes, which changes the child list;
                // walking backwards keeps the lower indexes that are still to be visited valid.
                for (int i = aNode.ChildNodes.Count - 1; i >= 0; i--) {
                    // XmlNodeList returns null for an index past the end, which can happen after a
                    // child's processing shortens this list; the null check skips such indexes.
                    XmlNode nChd = aNode.ChildNodes[i];
                    if (nChd != null) {
                        SetVariables(nChd, aParams);
                        // Stops once handling a child has emptied this node, as no siblings are
                        // left to visit.
                        if (!aNode.HasChildNodes) {
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Prefers a non-empty Sql attribute, then the first SqlText child whose first child is a
        /// CDATA section; returns null when neither exists.
        /// </summary>
        protected string GetSqlText(XmlNode aNode) {
            // 1. variant - Sql attribute without any text formatting
            var attr = aNode.Attributes["Sql"];
            if (attr != null && !string.IsNullOrEmpty(attr.Value)) {
                return attr.Value;
            }
            // 2. variant - <SqlText> CDATA </SqlText> child node
            if (aNode.HasChildNodes) {
                for (int i = 0; i < aNode.ChildNodes.Count; i++) {
                    XmlNode aChd = aNode.ChildNodes[i];
                    if (aChd.Name.Equals("SqlText", StringComparison.InvariantCultureIgnoreCase) && aChd.HasChildNodes && aChd.ChildNodes[0].NodeType == XmlNodeType.CDATA) {
                        return aChd.ChildNodes[0].Value;                                              
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Custom units in a non-empty format are replaced first. With a format, each {name} takes
        /// its value, or is removed when the value is empty. Without a format, the non-empty values
        /// are joined with single spaces in collection order. For A="x", B="", C="z", an empty
        /// format gives "x z" and "{A}-{B}" gives "x-".
        /// </summary>
        protected string GetFormattedString(AlfaNameValueCollection aValues, string aFormatStr)
        {
            if (aFormatStr != "") {
                aFormatStr = ms.Solution.CustomUnitManager.ReplaceUnits(aFormatStr);
            }
            bool bCanContainVars = aFormatStr != ""; // format string can exist without any variables
            string aStr = aFormatStr;
            for (int i = 0; i < aValues.Count; i++) {
                string varName = aValues.GetKey(i);
                string varVal = aValues[i];
                if (string.IsNullOrEmpty(varVal)) {
                    if (bCanContainVars) {
                        aStr = aStr.Replace("{" + varName + "}", "");
                    }
                }
                else {
                    if (bCanContainVars) {
                        aStr = aStr.Replace("{" + varName + "}", varVal);
                    }
                    else {
                        if (aStr != "") {
                            aStr = aStr + " ";
                        }
                        aStr = aStr + varVal;
                    }
                }
            }
            return aStr;
        }

        protected AlfaReference GetRefFromString(string aStr)
        {
            // Whitespace is trimmed first, then single quotes at either end, so " 'abc' " becomes
            // abc.
            aStr = aStr.Trim().Trim('\'');
            return new AlfaReference(aStr);
        }
        protected AlfaValue GetValue(AlfaReference aRef, string aPropName)
        {
            // Returns null when no instance exists for the reference.
            AlfaInstance pInst = ms.GetInstance(aRef);
            if (pInst == null) {
                return null;
            }
            // Three names are answered from class metadata rather than stored values, each
            // translated; the stereotype cases fall back to the class caption when no stereotype
            // caption is found.
            switch (aPropName)
            {
                case "AlfaClass":
                    return new AlfaStrValue(Tr.TranslateMM(pInst.Class.Caption));                    
                case "AlfaStereotype":
                    if (!pInst.Class.HasStereotypes) {                        
                        return new AlfaStrValue(Tr.TranslateMM(pInst.Class.Caption));
                    }
                    string name = pInst.ClassAndStereotypeName;
                    string stereotypeName = "";
                    // Only the stereotype name written back through ref is used here.
                    AlfaClass.ParseClassName(name, ref stereotypeName);
                    if (!string.IsNullOrEmpty(stereotypeName)) {
                        AlfaStereotype st = pInst.Class.Stereotypes.Find(stereotypeName);
                        if (st != null) {
                            return new AlfaStrValue(Tr.TranslateMM(st.Caption));                               
                        }
                    }
                    return new AlfaStrValue(Tr.TranslateMM(pInst.Class.Caption));

                case "AlfaClassAndStereotype":
                    if (!pInst.Class.HasStereotypes) {                        
                        return new AlfaStrValue(Tr.TranslateMM(pInst.Class.Caption));
                    }
                    string name1 = pInst.ClassAndStereotypeName;
                    string stereotypeName1 = "";
                    AlfaClass.ParseClassName(name1, ref stereotypeName1);
                    if (!string.IsNullOrEmpty(stereotypeName1)) {
                        AlfaStereotype st1 = pInst.Class.Stereotypes.Find(stereotypeName1);
                        if (st1 != null) {
                            // Gives "Class (Stereotype)" from both translated captions.
                            return new AlfaStrValue(Tr.TranslateMM(pInst.Class.Caption) + " (" + Tr.TranslateMM(st1.Caption) + ")");
                        }
                    }
                    return new AlfaStrValue(Tr.TranslateMM(pInst.Class.Caption));
            }
            AlfaValue val = ms.GetValue(pInst, aPropName);
            if (AlfaValue.IsNullOrEmpty(val)) {
                return val;
            }
            // For key values of a translatable property, the translated text is attached so
            // TranslationDefined callers can prefer it.
            if (val.Type == AlfaValueType.KeyValue)
            {
                AlfaProperty aProp = pInst.Class.GetProperty(aPropName);
                if (aProp != null && aProp.IsTranslatableMM) {
                    val.TranslatedDatum = Tr.TranslateMM(val.ToString());
                }
            }
            return val;
        }

        /// <summary>
        /// Scans Filter children whose first child is CDATA; a matching color filter sets both
        /// colors and a matching picture filter sets the picture. A later match overwrites an
        /// earlier one, and a filter that throws is ignored.
        /// </summary>
        protected AlfaFilterResult ApplyFilters(XmlNode aNode, AlfaValue aVal)
        {
            AlfaFilterResult aRes = new AlfaFilterResult();

            if (aNode.HasChildNodes) {
                for (int i = 0; i < aNode.ChildNodes.Count; i++) {
                    XmlNode aChd = aNode.ChildNodes[i];
                    if (aChd.Name.Equals("Filter", StringComparison.InvariantCultureIgnoreCase)
                        && aChd.HasChildNodes && aChd.ChildNodes[0].NodeType == XmlNodeType.CDATA)
                    {
                        AlfaDataSetInstruction inst = new AlfaDataSetInstruction(aChd.ChildNodes[0].Value);
                        if (inst.Function.Equals("COLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase)) {
                            try
                            {
                                AlfaDsFilter flt = AlfaDsFilter.CreateColorFilter(inst);
                                if (flt.Evaluate(aVal)) {
                                    aRes.BgColor = flt.BgColor;
                                    aRes.FgColor = flt.FgColor;
                                }
                            }
                            catch {}                        
                        }
                        if (inst.Function.Equals("PICTUREASSIGNMENT", StringComparison.InvariantCultureIgnoreCase)) {
                            try
                            {
                                AlfaDsFilter flt = AlfaDsFilter.CreatePictureFilter(inst);
                                if (flt.Evaluate(aVal)) {
                                    aRes.Picture = flt.Data;
                                }
                            }
                            catch { }                        
                        }
                    }
                }
            }

            return aRes;
        }
        /// <summary>
        /// Builds a full-width one-row table: the first cell holds the value text, styled with any
        /// filter colors in HTML color notation; a second cell with an icon is added only when a
        /// picture was assigned.
        /// </summary>
        private void InsertFilterResultIntoHtml(XmlNode aNode, AlfaFilterResult aRes, AlfaValue aVal)
        {
            string valStr = "";
            if (!AlfaValue.IsNullOrEmpty(aVal)) {
                valStr = aVal.ToString();
                if (aVal.TranslationDefined()) {
                    valStr = aVal.ToTranslatedString();
                }
            }

            XmlElement nNew = CreateElement("table");
            string style = "width:100%;text-align:left;vertical-align:middle;";
            nNew.SetAttribute("style", style);
            aNode.AppendChild(nNew);
                
            XmlElement nTr = CreateElement("tr");
            nNew.AppendChild(nTr);
            XmlElement nTd = CreateElement("td");
            nTr.AppendChild(nTd);                
            SetInnerText(nTd, valStr);
            style = "";
            if (!aRes.BgColor.IsEmpty) {                    
                style = style + "background-color:" + ColorTranslator.ToHtml(aRes.BgColor) + ";";
            }
            if (!aRes.FgColor.IsEmpty) {                    
                style = style + "color:" + ColorTranslator.ToHtml(aRes.FgColor) + ";";
            }
            nTd.SetAttribute("style", style);

            if (!String.IsNullOrEmpty(aRes.Picture)) {
                // Demands the special image for this data                    
                nTd = CreateElement("td");
                nTr.AppendChild(nTd);                            
                XmlElement nImg = CreateElement("img");
                nTd.AppendChild(nImg);
                // Makes the element serialize with an explicit closing tag rather than as a
                // self-closing tag.
                nImg.IsEmpty = false;
                string aPicDescr = aRes.Picture;
                AlfaIconType iconType = AlfaIconType.Small;
                // The prefix picks the icon size and is removed before the gallery lookup; a
                // description with no known prefix is used as is, with the small size.
                if (aPicDescr.StartsWith("Icon:", StringComparison.InvariantCultureIgnoreCase)) {
                    iconType = AlfaIconType.Small;
                    aPicDescr = aPicDescr.Replace("Icon:", "");
                } else
                if (aPicDescr.StartsWith("SmallIcon:", StringComparison.InvariantCultureIgnoreCase)) {
                    iconType = AlfaIconType.Small;
                    aPicDescr = aPicDescr.Replace("SmallIcon:", "");
                } else
                if (aPicDescr.StartsWith("LargeIcon:", StringComparison.InvariantCultureIgnoreCase)) {
                    iconType = AlfaIconType.Large;
                    aPicDescr = aPicDescr.Replace("LargeIcon:", "");
                } else
                if (aPicDescr.StartsWith("FreeIcon:", StringComparison.InvariantCultureIgnoreCase)) {
                    iconType = AlfaIconType.Free;
                    aPicDescr = aPicDescr.Replace("FreeIcon:", "");
                }
                nImg.SetAttribute("src", AlfaRunTimeEnv.GetGalleryIconFullPath(aPicDescr, iconType));
            }            
        }

        /// <summary>
        /// Relies on the name maps filled by GetHtmlByCulture, so it does nothing for references
        /// that were never rendered.
        /// </summary>
        public void DownloadTempFiles(string aPath, AlfaPresentationObject anObject)
        {
            // css style files
            for (int i = 0; i < cssFiles.Count; i++){
                // The key is the full original attribute value, IDOC: prefix included, and it is
                // matched exactly against the stored PATH.
                string idocPath =  cssFiles.GetKey(i);
                AlfaSql sql = new AlfaSql("ALFA_IDOCUMENT", "");
                // Single quotes are doubled to stay inside the SQL literal, so "IDOC:a'b.css" is
                // queried as PATH = 'IDOC:a''b.css'.
                sql.Where = "PATH = '" + idocPath.Replace("'", "''") + "'";                
                AlfaDataSet ds = ms.GetDataSet(sql);
                if (!AlfaDataSet.IsNullOrEmpty(ds)) {
                    // The first matching document is downloaded under the generated name in aPath,
                    // and the full path is recorded in the object's TmpFiles; a path with no match
                    // is skipped silently.
                    DocNodeInfo ndi = new DocNodeInfo(DocNodeType.Document, ds[0].Reference);
                    string docFullPath = Path.Combine(aPath, cssFiles[idocPath]);
                    ms.DocManager.DownloadDocument(ndi, docFullPath);
                    anObject.TmpFiles.Add(docFullPath);
                }                
            }
            // javascript files
            for (int i = 0; i < jsFiles.Count; i++) {
                string idocPath = jsFiles.GetKey(i);
                AlfaSql sql = new AlfaSql("ALFA_IDOCUMENT", "");
                sql.Where = "PATH = '" + idocPath.Replace("'", "''") + "'";
                AlfaDataSet ds = ms.GetDataSet(sql);
                if (!AlfaDataSet.IsNullOrEmpty(ds)) {
                    DocNodeInfo ndi = new DocNodeInfo(DocNodeType.Document, ds[0].Reference);
                    string docFullPath = Path.Combine(aPath, jsFiles[idocPath]);
                    ms.DocManager.DownloadDocument(ndi, docFullPath);
                    anObject.TmpFiles.Add(docFullPath);
                }
            }

            // Image files
            for (int i = 0; i < imageFiles.Count; i++){
                string idocPath =  imageFiles.GetKey(i);
                AlfaSql sql = new AlfaSql("ALFA_IDOCUMENT", "");
                sql.Where = "PATH = '" + idocPath.Replace("'", "''") + "'";                
                AlfaDataSet ds = ms.GetDataSet(sql);
                if (!AlfaDataSet.IsNullOrEmpty(ds)) {
                    DocNodeInfo ndi = new DocNodeInfo(DocNodeType.Document, ds[0].Reference);
                    // Images go into aPath with the others, although their src in the HTML was
                    // built from AlfaRunTimeEnv.TmpRelativePath rather than TmpPath.
                    string docFullPath = Path.Combine(aPath, imageFiles[idocPath]);
                    ms.DocManager.DownloadDocument(ndi, docFullPath);
                    anObject.TmpFiles.Add(docFullPath);
                }                
            }
        }
    }
}
