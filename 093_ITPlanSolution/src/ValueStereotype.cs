/*
 * Describes value stereotypes read from and written to XML. Each ValueStereotype holds its name,
 * the classes it maps to, the classes that may be created under it and the names of child
 * stereotypes; captions and description come from the model class's stereotype instead of the XML.
 * Child names are resolved against a full list only on demand. ValueStereotypeArray is a typed
 * array of these objects.
 */
using System.Collections.Generic;
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
    /// Names a stereotype allowed beneath another; only the name is kept and serialised.
    /// </summary>
    public class ChildStereotype
    {
        string name;

        public ChildStereotype()
        {
            name = "";
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("ChildStereotype");
            writer.WriteAttributeString("Name", name);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Keeps the empty name when the attribute is absent; moving back to the element lets the
        /// caller's read loop continue from this node.
        /// </summary>
        public void ReadXml(XmlTextReader reader)
        {
            string attr;
            attr = reader.GetAttribute("Name");
            if (attr != null) name = attr;

            reader.MoveToElement();
        }

    }


    public class ValueStereotype
    {
        bool bHasObjectives = false;
        string name = "", caption = "", captionPlural = "", description = "";
        List<ChildStereotype> childStereotypes = new List<ChildStereotype>();
        AlfaStrArray classes = new AlfaStrArray();
        AlfaStrArray createClasses = new AlfaStrArray();
        AlfaClassEntryArray allowedCreateClasses = new AlfaClassEntryArray();

        public ValueStereotype()
        {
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

        /// <summary>
        /// Resolves child names against the given list in the order the children were declared;
        /// names with no match are dropped.
        /// </summary>
        public List<ValueStereotype> GetNextLevelStereotypes(List<ValueStereotype> all)
        {
            List<ValueStereotype> childs = new List<ValueStereotype>();

            foreach (ChildStereotype child in childStereotypes)
            {
                ValueStereotype vs = all.Find(s => s.Name == child.Name);
                if (vs != null)
                    childs.Add(vs);
            }

            return childs;
        }

        public List<ChildStereotype> ChildStereotypes
        {
            get { return childStereotypes; }
            set { childStereotypes = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public AlfaStrArray MappingClasses
        {
            get { return classes; }
            set { classes = value; }
        }

        public AlfaStrArray CreateClasses
        {
            get { return createClasses; }
            set { createClasses = value; }
        }


        public bool HasObjectives
        {
            get { return bHasObjectives; }
            set { bHasObjectives = value; }
        }


        /// <summary>
        /// name and MappingClasses must be read before CreateClasses, since the filter below checks
        /// MappingClasses and the caption lookup uses name.
        /// </summary>
        public void ReadXml(XmlTextReader reader, AlfaClass valueNodeClass, AlfaStrArray allowedCreateClasses, int curLevel)
        {
            string attr;
            attr = reader.GetAttribute("Stereotype");
            if (attr != null) name = attr;
            attr = reader.GetAttribute("MappingClasses");
            if (attr != null)
                MappingClasses.Set(attr, ',');

            attr = reader.GetAttribute("CreateClasses");
            AlfaStrArray clsarr = new AlfaStrArray(attr, ',');
            for (int i = 0; i < clsarr.Count; i++)
            {
                string[] arr = clsarr[i].Split(':');
                // An entry may have the form Class:suffix; it passes if the part before the colon
                // or the whole entry is allowed, and is kept only if the whole entry is also a
                // mapping class. E.g. Server:Hw passes when Server is allowed and is kept if
                // MappingClasses contains Server:Hw.
                if (!string.IsNullOrEmpty(arr[0]) && allowedCreateClasses.Contains(arr[0]) || allowedCreateClasses.Contains(clsarr[i]))   //проверим права на создание!
                {
                    if (MappingClasses.Contains(clsarr[i]))
                        createClasses.Add(clsarr[i]);
                }
            }

            attr = reader.GetAttribute("HasObjectives");
            if (attr != null)
                bHasObjectives = System.Xml.XmlConvert.ToBoolean(attr);

            // Caption, plural caption and description are taken from the model, so WriteXml does
            // not write them.
            AlfaStereotype valueStereotype = valueNodeClass.Stereotypes.Find(name);
            if (valueStereotype != null)
            {
                caption = valueStereotype.Caption;
                captionPlural = valueStereotype.CaptionPlural;
                description = valueStereotype.Description;
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // Reads child elements until the first end tag, which closes this definition.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "ChildStereotype":
                                ChildStereotype child = new ChildStereotype();
                                child.ReadXml(reader);
                                // Children without a name or with a name already listed are
                                // ignored.
                                if (child != null &&
                                    !string.IsNullOrEmpty(child.Name) &&
                                    childStereotypes.Find(c => c.Name == child.Name) == null)
                                    childStereotypes.Add(child);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
        
        /// <summary>
        /// Writes only name, mapping and creatable classes, the objectives flag and child names;
        /// captions are rebuilt from the model when read back.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("StereotypeDefinition");
            writer.WriteAttributeString("Stereotype", name);
            writer.WriteAttributeString("MappingClasses", MappingClasses.ToCommaString());
            writer.WriteAttributeString("HasObjectives", System.Xml.XmlConvert.ToString(bHasObjectives));
            writer.WriteAttributeString("CreateClasses", CreateClasses.ToCommaString());

            if (childStereotypes != null)
                for (int i = 0; i < childStereotypes.Count; i++)
                    if (childStereotypes[i] != null)
                        childStereotypes[i].WriteXml(writer);
            writer.WriteEndElement();
        }

    }

    /*
     * ValueStereotypes массив...
     */
    public class ValueStereotypeArray: AlfaObjectArray
    {
        public ValueStereotypeArray()
            : base(4)
        {
        }

        /// <summary>
        /// Casts each stored element to ValueStereotype on read.
        /// </summary>
        public new ValueStereotype this[int index]
        {
            get
            {
                return (ValueStereotype)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
    }

}
