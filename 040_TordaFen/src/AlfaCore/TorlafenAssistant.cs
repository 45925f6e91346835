/*
 * Describes an assistant, a named entry that points to an editor or wizard view and belongs to a
 * category, plus a list type that finds assistants by name or category. Each assistant maps to one
 * XML element whose attributes carry its properties: WriteXml emits them, and ReadXml reads them
 * from the reader's current element without moving the reader. The Name string is its identity for
 * Equals, GetHashCode and ToString.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    public class AlfaAssistant : IAlfaXmlSerializable
    {
        public enum ViewTypes
        {
            None,
            Editor,
            Wizard,
        }

        public enum Categories
        {
            None,
            AdifExport,
            AdifImport,
            Report,
            XmlObject,
            BundleResource
        }

        public const string XMLTAG = "Assistant";
        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        public string Name { get; set; } = "";
        public string View { get; set; } = "";
        public string Comment { get; set; } = "";
        public string Caption { get; set; } = string.Empty;
        public Categories Category { get; set; }
        public ViewTypes ViewType { get; set; }
        public bool EnableManualParameter { get; set; }

        public AlfaAssistant()
        {
        }
        /// <summary>
        /// Assistants with the same name are equal, and an assistant also equals a string holding
        /// its name, e.g. one named "Export" equals "Export"; the comparison is ordinal and
        /// case-sensitive, and any other object falls back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AlfaAssistant)
            {
                return (obj as AlfaAssistant).Name.Equals(Name);
            }
            if (obj is string)
            {
                return this.Name.Equals(obj);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Hashes the name to stay consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        public void ReadXml(XmlReader xmlReader)
        {
            // GetAttribute returns null for a missing attribute, so these four properties become
            // null rather than keeping the empty string they start with.
            Name = xmlReader.GetAttribute("Name");
            Comment = xmlReader.GetAttribute("Comment");
            View = xmlReader.GetAttribute("View");
            Caption = xmlReader.GetAttribute("Caption");

            ViewTypes vwtype;
            // TryParse fails on a missing attribute or unknown text and falls back to None; it is
            // case-sensitive, and numeric text such as "2" parses to Wizard.
            if (Enum.TryParse(xmlReader.GetAttribute("ViewType"), out vwtype))
            {
                ViewType = vwtype;
            }
            else
            {
                ViewType = ViewTypes.None;
            }

            Categories cat;
            if (Enum.TryParse(xmlReader.GetAttribute("Category"), out cat))
            {
                Category = cat;
            }
            else
            {
                Category = Categories.None;
            }

            // XmlConvert.ToBoolean accepts "true", "false", "1" or "0"; other text throws and is
            // swallowed, leaving the flag unchanged, which is false on a new assistant.
            string EnableManual = xmlReader.GetAttribute("EnableManualParameter");
            if (EnableManual != null)
            {
                try
                {
                    EnableManualParameter = System.Xml.XmlConvert.ToBoolean(EnableManual);
                }
                catch
                {
                    //no throw anything
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(AlfaAssistant.XMLTAG);
            xmlWriter.WriteAttributeString("Name", Name);
            xmlWriter.WriteAttributeString("Comment", Comment);
            xmlWriter.WriteAttributeString("View", View);
            xmlWriter.WriteAttributeString("ViewType", ViewType.ToString());
            xmlWriter.WriteAttributeString("Category", Category.ToString());
            xmlWriter.WriteAttributeString("Caption", Caption);
            // Written only when true; on reading, the missing attribute leaves the default false,
            // so the value survives the round trip.
            if (EnableManualParameter)
            {
                xmlWriter.WriteAttributeString("EnableManualParameter", XmlConvert.ToString(EnableManualParameter));
            }
            xmlWriter.WriteEndElement();
        }
    }

    public class AlfaAssistantArray : List<AlfaAssistant>
    {
        public AlfaAssistantArray()
        {
        }
        public AlfaAssistantArray(List<AlfaAssistant> list) : base(list)
        {
        }

        public AlfaAssistant FindByName(string aName)
        {
            // Returns the first assistant whose name matches exactly, case-sensitive, or null when
            // none does.
            return this.Find(delegate(AlfaAssistant ast)
            {
                return ast.Name == aName;
            }
                             );
        }

        public AlfaAssistantArray GetByCategory(AlfaAssistant.Categories aCat)
        {
            // Builds a new list, but the assistants in it are the same objects as in this one.
            return new AlfaAssistantArray(FindAll(delegate(AlfaAssistant ast)
            {
                return ast.Category == aCat;
            }
                             ));
        }

        /// <summary>
        /// Names come out in list order, one per matching assistant, with duplicates kept.
        /// </summary>
        public AlfaStrArray GetAllNamesByCategory(AlfaAssistant.Categories aCat)
        {
            AlfaStrArray arr = new AlfaStrArray();
            for (int q = 0; q < Count; q++)
            {
                if (this[q].Category == aCat)
                {
                    arr.Add(this[q].Name);
                }
            }
            return arr;
        }
    }
}
