/*
 * Holds two groups of types: mapping settings that load themselves from XML and write themselves
 * back, and model classes for a diagram, its objects, attributes, assignments and relations, which
 * are only written out as XML. ArisClassMapping reads its own attributes, then passes each
 * AttributeMapping, ModelLink and ImportMapping child element to a new child object. That child's
 * ReadXml reads up to its end tag, so the parent loop goes on with the next sibling and stops at
 * the first end tag after that. ArisApiDiagram owns a Hashtable of ArisApiObj and a list of
 * relations. Its CheckLoops clears parent links that close a cycle or name no object in that
 * table, and GetXml renders the whole diagram as one string. ArisApiGap and ArisApiDBInfo only
 * carry values.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace ITPlanSolution {
	/// <summary>
	/// Settings for one class: a class name, two lc_phase values and three child lists. Each
	/// instance creates its own lists, and the properties return those same lists, so callers add
	/// and remove entries in place.
	/// </summary>
	public class ArisClassMapping {
        public const string XMLTAG = "ClassMapping";
        private string className = "";
        private string lcPhase1 = "";
        private string lcPhase2 = "";
        private List<ArisModelLink> modelLinks = new List<ArisModelLink>();
        private List<ArisAttributeMapping> attributes = new List<ArisAttributeMapping>();
        private List<ArisImportMapping> imports = new List<ArisImportMapping>();
        public ArisClassMapping() { }
        /// <summary>
        /// Deep copy: the strings are shared, which is harmless because they are immutable. Each
        /// child is rebuilt through its own copy constructor, so editing the copy's lists or
        /// children leaves the source unchanged.
        /// </summary>
        public ArisClassMapping(ArisClassMapping aMapping) {
            className = aMapping.className;
            lcPhase1 = aMapping.lcPhase1;
            lcPhase2 = aMapping.lcPhase2;
            foreach (ArisModelLink link in aMapping.ModelLinks) modelLinks.Add(new ArisModelLink(link));
            foreach (ArisAttributeMapping attr in aMapping.attributes) attributes.Add(new ArisAttributeMapping(attr));
            foreach (ArisImportMapping import in aMapping.imports) imports.Add(new ArisImportMapping(import));
        }
        public string ClassName { get { return className; } set { className = value; } }
        public string LCPhase1 { get { return lcPhase1; } set { lcPhase1 = value; } }
        public string LCPhase2 { get { return lcPhase2; } set { lcPhase2 = value; } }
        public List<ArisAttributeMapping> Attributes { get { return attributes; } }
        public List<ArisModelLink> ModelLinks { get { return modelLinks; } }
        public List<ArisImportMapping> Imports { get { return imports; } }
        /// <summary>
        /// Expects the reader on the ClassMapping start element. Attribute values are trimmed,
        /// unknown attribute names are ignored, and fields whose attribute is absent keep their
        /// current values.
        /// </summary>
        internal void ReadXml(XmlReader reader) {
            for (int i = 0; i < reader.AttributeCount; ++i) {
                reader.MoveToAttribute(i);
                switch (reader.Name) {
                    case "class": className = reader.Value.Trim(); break;
                    case "lc_phase1": lcPhase1 = reader.Value.Trim(); break;
                    case "lc_phase2": lcPhase2 = reader.Value.Trim(); break;
                }
            }
            // Moving back to the element makes IsEmptyElement describe the element itself. A
            // self-closing ClassMapping has no end tag to wait for, so reading on would consume
            // its siblings.
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;
            // A child's ReadXml leaves the reader on that child's end tag, or on the child itself
            // when it is empty, and the next Read moves past it. The name checks that follow a
            // child therefore see that child's own name, which matches none of the other tags.
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element: {
                        if (reader.Name == ArisAttributeMapping.XMLTAG) {
                            ArisAttributeMapping attr = new ArisAttributeMapping();
                            attr.ReadXml(reader);
                            // An attribute mapping with either name empty after trimming is
                            // dropped without notice, while model links and import mappings are
                            // kept even when their values are empty.
                            if (!string.IsNullOrEmpty(attr.AlfaAttr) && !string.IsNullOrEmpty(attr.ArisAttr)) attributes.Add(attr);
                        }
                        if (reader.Name == ArisModelLink.XMLTAG) {
                            ArisModelLink link = new ArisModelLink();
                            link.ReadXml(reader);
                            modelLinks.Add(link);
                        }
                        if (reader.Name == ArisImportMapping.XMLTAG) {
                            ArisImportMapping attr = new ArisImportMapping();
                            attr.ReadXml(reader);
                            imports.Add(attr);
                        }
                        break;
                    }
                    // The first end tag reached here ends the method, leaving the reader on it for
                    // the caller.
                    case XmlNodeType.EndElement: return;
                }
            }
        }
        /// <summary>
        /// The class attribute is always written, but empty lc_phase values are omitted; ReadXml
        /// then leaves them empty, so they round-trip unchanged. Children are written grouped by
        /// kind, so any interleaving in the source XML is not kept.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer) {
            writer.WriteStartElement(ArisClassMapping.XMLTAG);
            writer.WriteAttributeString("class", className);
            if (!string.IsNullOrEmpty(lcPhase1)) writer.WriteAttributeString("lc_phase1", lcPhase1);
            if (!string.IsNullOrEmpty(lcPhase2)) writer.WriteAttributeString("lc_phase2", lcPhase2);
            for (int i=0; i<attributes.Count; ++i)  attributes[i].WriteXml(writer);
            for (int i = 0; i < modelLinks.Count; ++i) modelLinks[i].WriteXml(writer);
            for (int i = 0; i < imports.Count; ++i) imports[i].WriteXml(writer);
            writer.WriteEndElement();
        }
        /// <summary>
        /// Linear search that returns the first entry whose name matches, ignoring case under
        /// invariant rules, or null when none does. When names repeat, later duplicates are never
        /// returned. Stored names were trimmed on read, but aName is compared exactly as given.
        /// </summary>
        public ArisAttributeMapping FindAttributeMappingByArisName(string aName) {
            for (int i = 0; i < attributes.Count; ++i) if (attributes[i].ArisAttr.Equals(aName, StringComparison.InvariantCultureIgnoreCase)) return attributes[i];
            return null;
        }
        /// <summary>
        /// Same first-match lookup, keyed on AlfaAttr.
        /// </summary>
        public ArisAttributeMapping FindAttributeMappingByBriritorName(string aName) {
            for (int i = 0; i < attributes.Count; ++i) if (attributes[i].AlfaAttr.Equals(aName, StringComparison.InvariantCultureIgnoreCase)) return attributes[i];
            return null;
        }
        /// <summary>
        /// Several links may share a diagram type; only the first matching one, ignoring case, is
        /// returned.
        /// </summary>
        public ArisModelLink FindModelLinkByType(string aDiagramType) {
            for (int i = 0; i < modelLinks.Count; ++i) if (modelLinks[i].DiagramType.Equals(aDiagramType, StringComparison.InvariantCultureIgnoreCase)) return modelLinks[i];
            return null;
        }
        /// <summary>
        /// Same first-match rule, applied to import mappings.
        /// </summary>
        public ArisImportMapping FindImportMappingByType(string aDiagramType) {
            for (int i = 0; i < imports.Count; ++i) if (imports[i].DiagramType.Equals(aDiagramType, StringComparison.InvariantCultureIgnoreCase)) return imports[i];
            return null;
        }
    }
    /// <summary>
    /// One type and status pair under a class mapping. Unlike ArisClassMapping, it stores its
    /// attribute values without trimming.
    /// </summary>
    public class ArisModelLink {
        public const string XMLTAG = "ModelLink";
        private string type = "";
        private string status = "";
        public ArisModelLink() { }
        public ArisModelLink(ArisModelLink aLink) {
            type = aLink.type;
            status = aLink.status;
        }
        public string DiagramType { get { return type; } set { type = value; } }
        public string Status { get { return status; } set { status = value; } }
        /// <summary>
        /// Reads type and status, then skips to the first end tag. For an empty element it returns
        /// at the element itself, and the calling loop moves past it.
        /// </summary>
        public void ReadXml(XmlReader reader) {
            for (int i = 0; i < reader.AttributeCount; ++i) {
                reader.MoveToAttribute(i);
                switch (reader.Name) {
                    case "type": type = reader.Value; break;
                    case "status": status = reader.Value; break;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;
            while (reader.Read()) {
                if (reader.NodeType == XmlNodeType.EndElement) return;
            }
        }
        public void WriteXml(AlfaXmlWriter writer) {
            writer.WriteStartElement(ArisModelLink.XMLTAG);
            writer.WriteAttributeString("type", type);
            // The type attribute is always written; an empty status is left out.
            if (!string.IsNullOrEmpty(status)) writer.WriteAttributeString("status", status);
            writer.WriteEndElement();
        }
    }
    /// <summary>
    /// Import settings for one model_type, with a parent relation and a list of proc_type values.
    /// </summary>
    public class ArisImportMapping {
        public const string XMLTAG = "ImportMapping";
        private string type = "";
        private string parentRelation = "";
        private AlfaStrArray procTypes = new AlfaStrArray();
        public ArisImportMapping() { }
        public ArisImportMapping(ArisImportMapping aMapping) {
            type = aMapping.type;
            parentRelation = aMapping.parentRelation;
            // The copy fills its own AlfaStrArray instance through Set rather than sharing the
            // source's field.
            procTypes.Set(aMapping.procTypes);
        }
        public string DiagramType { get { return type; } set { type = value; } }
        public string ParentRelation { get { return parentRelation; } set { parentRelation = value; } }
        public AlfaStrArray ProcTypes { get { return procTypes; } }
        public void ReadXml(XmlReader reader) {
            for (int i = 0; i < reader.AttributeCount; ++i) {
                reader.MoveToAttribute(i);
                switch (reader.Name) {
                    case "model_type": type = reader.Value; break;
                    case "parent_rel": parentRelation = reader.Value; break;
                    // The array is cleared first so only this attribute's values remain. Any
                    // exception from splitting the comma-separated text is swallowed, so the rest
                    // of the mapping still loads.
                    case "proc_type":
                        procTypes.Clear();
                        try { procTypes.Set(reader.Value.Trim(), ','); } catch { }
                        break;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;
            while (reader.Read()) {
                if (reader.NodeType == XmlNodeType.EndElement) return;
            }
        }
        /// <summary>
        /// model_type and parent_rel are always written, even when empty; proc_type is written only
        /// when at least one value is present.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer) {
            writer.WriteStartElement(ArisImportMapping.XMLTAG);
            writer.WriteAttributeString("model_type", type);
            writer.WriteAttributeString("parent_rel", parentRelation);
            if (procTypes.Count > 0) writer.WriteAttributeString("proc_type", procTypes.ToCommaString());
            writer.WriteEndElement();
        }
    }
    /// <summary>
    /// Pairs one aris_attr name with one alfa_attr name; ArisClassMapping keeps the pair only when
    /// both are non-empty.
    /// </summary>
    public class ArisAttributeMapping {
        public const string XMLTAG = "AttributeMapping";
        private string arisAttr = "";
        private string alfaAttr = "";
        public ArisAttributeMapping() { }
        public ArisAttributeMapping(ArisAttributeMapping aMapping) {
            arisAttr = aMapping.arisAttr;
            alfaAttr = aMapping.alfaAttr;
        }
        public string ArisAttr { get { return arisAttr; } set { arisAttr = value; } }
        public string AlfaAttr { get { return alfaAttr; } set { alfaAttr = value; } }
        /// <summary>
        /// Both names are trimmed on read, and the rest of the element up to its first end tag is
        /// skipped.
        /// </summary>
        internal void ReadXml(XmlReader reader) {
            for (int i = 0; i < reader.AttributeCount; ++i) {
                reader.MoveToAttribute(i);
                switch (reader.Name) {
                    case "aris_attr": arisAttr = reader.Value.Trim(); break;
                    case "alfa_attr": alfaAttr = reader.Value.Trim(); break;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;
            while (reader.Read()) {
                if (reader.NodeType == XmlNodeType.EndElement) return;
            }
        }
        public void WriteXml(AlfaXmlWriter writer) {
            writer.WriteStartElement(ArisAttributeMapping.XMLTAG);
            writer.WriteAttributeString("aris_attr", arisAttr);
            writer.WriteAttributeString("alfa_attr", alfaAttr);
            writer.WriteEndElement();
        }
    }
    /// <summary>
    /// Fields shared by diagrams and objects: a guid, a type and the list of attribute values.
    /// </summary>
    public class ArisApiBase {
        protected string arisGuid = "";
        protected string arisType = "";
        protected List<ArisApiAttr> attrs = new List<ArisApiAttr>();
        public ArisApiBase() { }
        public string ArisGuid { get { return arisGuid; } set { arisGuid = value; } }
        public string ArisType { get { return arisType; } set { arisType = value; } }
        public List<ArisApiAttr> Attributes { get { return attrs; } }
        /// <summary>
        /// Merges every attribute whose ArisType equals anAttrName, compared case-sensitively, into
        /// one AlfaStrValue. Text in the default culture goes to Set, and text in other languages
        /// becomes a translation keyed by LCID. When nothing matches, or every match is blank, the
        /// new value is returned without anything put into it.
        /// </summary>
        public AlfaValue GetAttributeValue(IAlfaContext aCntx, string anAttrName, int aDefaultCultureLCID) {
            AlfaStrValue val = new AlfaStrValue();
            for (int i = 0; i < attrs.Count; ++i) {
                if (attrs[i].ArisType == anAttrName) {
                    string s = attrs[i].Value.Trim();
                    if (!string.IsNullOrEmpty(s)) {
                        // Windows line breaks become single spaces, as in ArisApiAttr.WriteXml; a
                        // lone newline is left unchanged.
                        s = s.Replace("\r\n", " ");
                        // Language codes use an underscore, like the en_US default in ArisApiAttr,
                        // so they are turned into culture names such as en-US. A name the runtime
                        // does not know makes this constructor throw, and nothing here catches it.
                        CultureInfo ci = new CultureInfo(attrs[i].Language.Replace("_", "-"));
                        // Example: with aDefaultCultureLCID 1033, an en_US value (LCID 1033) goes
                        // to Set, while a de_DE value (LCID 1031) is stored through PutTranslation
                        // under 1031.
                        if (ci.LCID == aDefaultCultureLCID) val.Set(s);
                        else val.PutTranslation(s, ci.LCID);
                    }
                }
            }
            return val;
        }
    }
    /// <summary>
    /// A diagram with its own attributes, the objects placed on it and the relations between them.
    /// </summary>
    public class ArisApiDiagram : ArisApiBase {
        private AlfaReference bpmRef = AlfaReference.Empty;
        private string arisBaseObj = "";
        /// <summary>
        /// Values are ArisApiObj. CheckParentLoop looks parents up here by their ParentObj string,
        /// so keys must equal those strings, or the parent links are cleared.
        /// </summary>
        private Hashtable objects = new Hashtable();
        private List<ArisApiRelation> relations = new List<ArisApiRelation>();
        public ArisApiDiagram() { }
        public ArisApiDiagram(string aGuid, string aBaseObj) {
            arisGuid = aGuid;
            arisBaseObj = aBaseObj;
        }
        public string ArisBaseObj {  get { return arisBaseObj; } set { arisBaseObj = value; } }
        public AlfaReference BpmRef { get { return bpmRef; } set { bpmRef = value; } }
        public List<ArisApiRelation> Relations { get { return relations; } }
        public Hashtable Objects { get { return objects; } }
        /// <summary>
        /// Renders WriteXml into a UTF-8 memory stream, rewinds it and reads the text back. Any
        /// exception yields an empty string, and the stream is closed in every case.
        /// </summary>
        public string GetXml() {
            MemoryStream stream = null;
            try {
                stream = new MemoryStream();
                AlfaXmlWriter writer = new AlfaXmlWriter(stream, Encoding.UTF8);
                WriteXml(writer);
                writer.Flush();
                // Flushing moves buffered output into the stream, and the rewind starts the reader
                // at the first byte; without the rewind, ReadToEnd would begin at the end and
                // return nothing.
                stream.Position = 0;
                StreamReader reader = new StreamReader(stream);
                return reader.ReadToEnd();
            } catch { return ""; } finally { if (stream != null) stream.Close(); }
        }
        /// <summary>
        /// Writes a complete document: an Objects root holding a single Object for the diagram.
        /// Inside it come the diagram's attributes, then every object, then every relation.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter) {
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("Objects");
            xmlWriter.WriteStartElement("Object");
            // The diagram's bpm_ref, aris_type and aris_guid are written only when set, whereas
            // nested objects always write their type and guid.
            if (!bpmRef.IsEmpty) xmlWriter.WriteAttributeString("bpm_ref", bpmRef.ToString());
            if (!string.IsNullOrEmpty(arisType)) xmlWriter.WriteAttributeString("aris_type", arisType);
            if (!string.IsNullOrEmpty(arisGuid)) xmlWriter.WriteAttributeString("aris_guid", arisGuid);
            for(int i=0; i<attrs.Count; ++i) attrs[i].WriteXml(xmlWriter);
            // Objects appear in the Hashtable's internal order, not the order they were added.
            IDictionaryEnumerator enumerator = objects.GetEnumerator();
            while(enumerator.MoveNext()) {
                ArisApiObj obj = enumerator.Value as ArisApiObj;
                obj.WriteXml(xmlWriter);
            }
            for (int i = 0; i < relations.Count; ++i) relations[i].WriteXml(xmlWriter);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
        }
        /// <summary>
        /// Starts a parent-chain walk from every object, each with a fresh visited set. Which link
        /// of a cycle gets cleared depends on the enumeration order, because a walk clears the
        /// parent of the object at which it first comes back to a visited guid.
        /// </summary>
        public void CheckLoops() {
            IDictionaryEnumerator enumerator = objects.GetEnumerator();
            while (enumerator.MoveNext()) {
                ArisApiObj obj = enumerator.Value as ArisApiObj;
                Hashtable visited = new Hashtable();
                obj.CheckParentLoop(objects, visited);
            }
        }
    }
    /// <summary>
    /// An object on a diagram with its attributes, its assignments, an optional parent guid, a
    /// reference and a completion flag set by callers.
    /// </summary>
    public class ArisApiObj : ArisApiBase {
        private bool bCompleted = false;
        private string parentObj = "";
        private AlfaReference alfaRef = AlfaReference.Empty;
        private List<ArisApiAssignment> assignments = new List<ArisApiAssignment>();
        public ArisApiObj() { }
        public string ParentObj { get { return parentObj; } set { parentObj = value; } }
        public AlfaReference AlfaRef { get { return alfaRef; } set { alfaRef = value; } }
        public List<ArisApiAssignment> Assignments { get { return assignments; } }
        public bool Completed { get { return bCompleted; } set { bCompleted = value; } }
        public void WriteXml(AlfaXmlWriter xmlWriter) {
            xmlWriter.WriteStartElement("Object");
            xmlWriter.WriteAttributeString("aris_type", arisType);
            xmlWriter.WriteAttributeString("aris_guid", arisGuid);
            if (!string.IsNullOrEmpty(parentObj)) xmlWriter.WriteAttributeString("parent_obj", parentObj);
            for (int i = 0; i < attrs.Count; ++i) attrs[i].WriteXml(xmlWriter);
            for (int i = 0; i < assignments.Count; ++i) assignments[i].WriteXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }
        /// <summary>
        /// Walks up the parent chain one step per recursive call. A parent that was already
        /// visited, or that is missing from allObjs, makes this object's parentObj empty, which
        /// ends the chain. Example: A's parent is B and B's parent is A. Starting at A records A
        /// and moves to B, which finds A visited and clears B's parent, leaving A→B.
        /// </summary>
        public void CheckParentLoop(Hashtable allObjs, Hashtable visited) {
            if (!string.IsNullOrEmpty(parentObj)) {
                // A self-reference is caught on the second step: the object records its own guid,
                // recurses into itself and then finds that guid visited.
                if (visited[parentObj] != null) parentObj = "";
                else {
                    ArisApiObj parentObject = allObjs[parentObj] as ArisApiObj;
                    if (parentObject == null) parentObj = "";
                    else {
                        // The guid is recorded only just before stepping up, because each check
                        // only needs the guids already passed on this chain.
                        visited[arisGuid] = this;
                        parentObject.CheckParentLoop(allObjs, visited);
                    }
                }
            }
        }
    }
    /// <summary>
    /// One attribute value with its type and a language code.
    /// </summary>
    public class ArisApiAttr {
        private string arisType = "";
        private string value = "";
        /// <summary>
        /// The default uses underscore form; GetAttributeValue changes the underscore to a hyphen
        /// before building a CultureInfo.
        /// </summary>
        private string language = "en_US";
        public ArisApiAttr() { }
        public ArisApiAttr(string aValue, string aLang) {
            value = aValue;
            language = aLang;
        }
        public string ArisType { get { return arisType; } set { arisType = value; } }
        public string Value { get { return value; } set { this.value = value; } }
        public string Language { get { return language; } set { language = value; } }
        /// <summary>
        /// language and aris_type are always written. Text is written only when non-empty, with
        /// Windows line breaks turned into spaces, so an empty value gives an Attribute element
        /// with no text.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter) {
            xmlWriter.WriteStartElement("Attribute");
            xmlWriter.WriteAttributeString("language", language);
            xmlWriter.WriteAttributeString("aris_type", arisType);
            if (!string.IsNullOrEmpty(value)) {
                string val = value.Replace("\r\n", " ");
                xmlWriter.WriteValue(val);
            }
            xmlWriter.WriteEndElement();
        }
    }
    /// <summary>
    /// A type and guid pair, written as an Assignment element inside its object.
    /// </summary>
    public class ArisApiAssignment {
        protected string arisGuid = "";
        protected string arisType = "";
        public ArisApiAssignment() { }
        public string ArisGuid { get { return arisGuid; } set { arisGuid = value; } }
        public string ArisType { get { return arisType; } set { arisType = value; } }
        public void WriteXml(AlfaXmlWriter xmlWriter) {
            xmlWriter.WriteStartElement("Assignment");
            xmlWriter.WriteAttributeString("aris_type", arisType);
            xmlWriter.WriteAttributeString("aris_guid", arisGuid);
            xmlWriter.WriteEndElement();
        }
    }
    /// <summary>
    /// A typed link between two guids. Implementing IComparable lets a list of relations be sorted
    /// with the default comparer.
    /// </summary>
    public class ArisApiRelation :IComparable {
        string arisType = "";
        string from = "";
        string to = "";
        public ArisApiRelation() { }
        public string ArisType { get { return arisType; } set { arisType = value; } }
        public string From { get { return from; } set { from = value; } }
        public string To { get { return to; } set { to = value; } }
        public void WriteXml(AlfaXmlWriter xmlWriter) {
            xmlWriter.WriteStartElement("Relation");
            xmlWriter.WriteAttributeString("aris_type", arisType);
            xmlWriter.WriteAttributeString("from_guid", from);
            xmlWriter.WriteAttributeString("to_guid", to);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Orders by type, then by from guid, then by to guid, using culture-sensitive string
        /// comparison. Example: (T, a, b) sorts before (T, a, c) because only the to guids differ.
        /// A null argument sorts before this relation, and any object that is not an
        /// ArisApiRelation compares as equal.
        /// </summary>
        public int CompareTo(object obj) {
            if (obj == this) return 0;
            if (obj == null) return 1;
            int res = 0;
            if (obj is ArisApiRelation) {
                ArisApiRelation another = obj as ArisApiRelation;
                res = arisType.CompareTo(another.arisType);
                if (res == 0) {
                    res = from.CompareTo(another.from);
                    if (res == 0)
                        res = to.CompareTo(another.to);
                }
            }
            return res;
        }
    }
    /// <summary>
    /// One gap record: type and criticality (Content and Low by default), text, a process
    /// reference, the property involved, a new value and an untyped context object.
    /// </summary>
    public class ArisApiGap {
        private ArisApiObj arisObj;
        private AlfaValue newValue;
        private object contextObject;
        private ArisApiGapType type = ArisApiGapType.Content;
        private ArisApiGapCriticality criticality = ArisApiGapCriticality.Low;
        private string text = "";
        private AlfaReference process = AlfaReference.Empty;
        private string property = "";
        public ArisApiGap() { }

        public ArisApiGap(ArisApiGapType aType, ArisApiObj anObj) {
            type = aType;
            arisObj = anObj;
        }
        public ArisApiGapType Type { get { return type; } set { type = value; } }
        public ArisApiGapCriticality Criticality { get { return criticality; } set { criticality = value; } }
        public string Text { get { return text; } set { text = value; } }
        public AlfaReference Process { get { return process; } set { process = value; } }
        public ArisApiObj ArisObject { get { return arisObj; } set { arisObj = value; } }
        public string Property {  get { return property; } set {  property = value;  } }
        public AlfaValue NewValue {  get { return newValue; } set { newValue = value; } }
        public object ContextObject {  get { return contextObject; } set { contextObject = value; } }
    }
    /// <summary>
    /// Public fields only: VersioningState starts as Workspace and ChangeListNumber as
    /// int.MinValue, while the other strings start empty.
    /// </summary>
    public class ArisApiDBInfo {
        public string Database = "";
        public string Tenant = "";
        public string MethodFilter = "";
        public string VersioningState = "Workspace";
        public int ChangeListNumber = int.MinValue;

    }
}
