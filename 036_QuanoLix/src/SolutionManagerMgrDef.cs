/*
 * Describes a solution manager by its name, assembly name, assembly class, inherited accessibility
 * and visibility, and an IxviDexInfo block. ReadXml and WriteXml convert it to and from an
 * AlfaSolutionManager element, whose attributes come before the IxviDexInfo child.
 * AlfaSolutionManagerDefArray is a list of these definitions that can be searched by name or by
 * reference.
 */
using System;
using System.Xml;
using QuanoLix;
using System.Collections.Generic;

namespace QuanoLix
{
    public class AlfaSolutionManagerDef : AlfaObjectDef, IComparable, IIxviDexInfo, IAlfaXmlSerializable
    {
        public const string XMLTAG = "AlfaSolutionManager";
        public const string CodeHandlerAttribute = "SolutionManagerHandler";

        [Newtonsoft.Json.JsonIgnore]
        public override string XmlElementTag { get { return XMLTAG; } }

        private string assemblyName = "";
        private string assemblyClass = "";
        /// <summary>
        /// Each definition starts with its own IxviDexInfo instance; ReadXml fills this instance in
        /// place.
        /// </summary>
        private IxviDexInfo techInfo = new(false, true);

        public AlfaSolutionManagerDef() { }
        public AlfaSolutionManagerDef(AlfaSolutionManagerDef aDef) { Set(aDef); }

        public string AssemblyName { get { return assemblyName; } set { assemblyName = value; } }
        public string AssemblyClass { get { return assemblyClass; } set { assemblyClass = value; } }


        public override string ToString()
        {
            // name, accessibility and visibility are inherited fields; they are not declared in
            // this class.
            return name.ToString();
        }

        public int CompareTo(object anObj)
        {
            // The explicit cast means that comparing with any other type throws
            // InvalidCastException. Ordering uses the culture-aware string CompareTo on name.
            AlfaSolutionManagerDef anAuthObj = (AlfaSolutionManagerDef)anObj;

            return name.CompareTo(anAuthObj.name);
        }

        public IxviDexInfo TechInfo { get { return techInfo; } set { techInfo = value; } }

        /// <summary>
        /// Copies the name, the assembly fields, accessibility and visibility. techInfo is not
        /// copied, so the copy constructor keeps the new IxviDexInfo created by the field
        /// initializer.
        /// </summary>
        public void Set(AlfaSolutionManagerDef aDef)
        {
            name = aDef.name;
            assemblyName = aDef.assemblyName;
            assemblyClass = aDef.assemblyClass;
            this.accessibility = aDef.accessibility;
            this.visibility = aDef.visibility;
        }
        // from XmlElement
        public override void ReadXml(XmlReader reader)
        {
            // Attributes are matched by exact, case-sensitive name. Unknown attributes are
            // ignored, and a missing attribute leaves the current value in place.
            for (int i = 0; (i < reader.AttributeCount); i++)
            {

                reader.MoveToAttribute(i);

                if (reader.Name == "Name")
                    name = reader.Value;
                else if (reader.Name == "AssemblyName")
                    assemblyName = reader.Value;
                else if (reader.Name == "AssemblyClass")
                    assemblyClass = reader.Value;
                else if (reader.Name == "Accessibility")
                    accessibility = AccessibilityUtils.Parse(reader.Value);
                else if (reader.Name == "Visibility")
                    visibility = VisibilityUtils.Parse(reader.Value);
            }

            // Moves the reader back from the last attribute to the element, so that IsEmptyElement
            // and Read see the element itself.
            reader.MoveToElement();

            // A self-closing element has no children and no end tag, so reading past it would
            // consume the next sibling.
            if (reader.IsEmptyElement)
                return;


            while (reader.Read())
            {
                switch (reader.NodeType)
                {

                    case XmlNodeType.Element:
                        if (reader.Name == "IxviDexInfo")
                        {
                            // Only a IxviDexInfo child is read; other child elements are
                            // skipped by the loop.
                            techInfo.ReadXml(reader);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        // The first end tag reached here ends the element; the method returns with
                        // the reader positioned on it.
                        return;
                }
            }
        }

        // to XmlElement
        public override void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);

            // All attributes must be written before techInfo writes its child element, because an
            // XmlWriter rejects attributes after content. Accessibility and Visibility are written
            // with ToString so that the Parse calls in ReadXml can read them back.
            xmlWriter.WriteAttributeString("Name", name);
            xmlWriter.WriteAttributeString("AssemblyName", assemblyName);
            xmlWriter.WriteAttributeString("AssemblyClass", assemblyClass);
            xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
            xmlWriter.WriteAttributeString("Visibility", visibility.ToString());

            // write tech info
            techInfo.WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
        }

        // ShouldXXX methods should return true for all these methods
        // or we have missing tags/attributes in Xml-file
        public override bool ShouldSerializeName() { return true; }
        public override bool ShouldSerializeAccessibility() { return true; }
        public override bool ShouldSerializeVisibility() { return true; }

        public override bool ShouldDeserializeName() { return true; }
        public override bool ShouldDeserializeAccessibility() { return true; }
        public override bool ShouldDeserializeVisibility() { return true; }
    }

    public class AlfaSolutionManagerDefArray : List<AlfaSolutionManagerDef>
    {

        public AlfaSolutionManagerDef Find(string aName)
        {
            // List<T>.Find returns the first element whose Name equals aName by ordinal,
            // case-sensitive comparison, or null when nothing matches.
            return base.Find(solM => solM.Name.Equals(aName));
        }

        public AlfaSolutionManagerDef FindByReference(AlfaReference aRef)
        {
            // Uses the inherited Reference and its Equals to match, and returns the first hit or
            // null.
            return base.Find(solM => solM.Reference.Equals(aRef));
        }

        /// <summary>
        /// Adds a by-name overload next to List&lt;T&gt;.Contains(T) and delegates to Find(string).
        /// </summary>
        public bool Contains(string aName)
        {
            return this.Find(aName) != null ? true : false;
        }
    }
}
