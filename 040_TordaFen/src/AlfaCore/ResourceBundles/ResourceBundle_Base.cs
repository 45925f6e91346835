/*
 * Defines the shared base for resource bundle sets, a concrete set type that carries only the
 * common data, and a list type with lookups over many sets. Each set carries name, group, comment,
 * bundle type, assistant, accessibility and visibility as XML attributes, plus a TechInfo child
 * element. Derived sets supply the element tag and ReadXml/WriteXml, and within them call
 * ReadXmlAttributes/WriteXmlAttributes and the protected element methods, with the attributes
 * handled while the reader or writer is on the start element. Sets compare by Name, so sorting a
 * list orders it by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using MibeNor;
using MailKit.Security;
using Microsoft.Bot.Schema;
using System.Reflection;
using System.Text;
using static QuanoLix.AccessibilityUtils;
using static QuanoLix.VisibilityUtils;
using static QuanoLix.XmlSerializableUtils;

namespace AlfaCore.ResourceBundles
{
    [Serializable]
    public abstract class ResourceBundleSet : IAssistantOwner, IDefAttributes, IAlfaXmlSerializable, IComparable, IComparable<ResourceBundleSet>, IAlfaDesignLightInfo, IIxviDexInfo
    {
        public string Name { get; set; } = string.Empty;
        public string Group { get; set; } = string.Empty;

        public string Comment { get; set; } = string.Empty;

        /// <summary>
        /// Created for every instance, and WriteXmlElements writes it unconditionally.
        /// </summary>
        public QuanoLix.IxviDexInfo TechInfo { get; set; } = new QuanoLix.IxviDexInfo(true, true);
        public string AssemblyName { get; set; } = "";
        public string AssemblyClass { get; set; } = "";
        /// <summary>
        /// ReadXmlAttributes always overwrites this with either OpenAPISpecification or None.
        /// </summary>
        public ResourceBundleTypes ResBundleType { get; set; } = default;

        public string Assistant { get; set; } = string.Empty;

        public QuanoLix.AlfaReference Reference { get; set; } = QuanoLix.AlfaReference.Empty;

        public abstract string XmlElementTag { get; }
        public DefaultEditorType AssistantEditorType => DefaultEditorType.SimpleEditor;
        public bool AssistantTransactionRequired => true;

        public abstract void ReadXml(System.Xml.XmlReader xmlReader);
        public abstract void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter);
        public AlfaAccessibility Accessibility { get; set; }
        public Visibility Visibility { get; set; }
        
        public bool Changed { get; set; } = false;

        public bool CachedDef { get; set; }

        public void ReadXmlAttributes(System.Xml.XmlReader xmlReader)
        {
            this.Name = GetStringValue(xmlReader, "Name");
            this.Group = GetStringValue(xmlReader, "Group");
            this.Comment = GetStringValue(xmlReader, "Comment");
            // The comparison ignores case, so "openapispecification" gives OpenAPISpecification,
            // while any other text gives None.
            if (string.Equals(GetStringValue(xmlReader, "ResBundleType"), ResourceBundleTypes.OpenAPISpecification.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                this.ResBundleType= ResourceBundleTypes.OpenAPISpecification;
            }
            else
            {
                this.ResBundleType = ResourceBundleTypes.None;
            }
                
            this.Assistant = GetStringValue(xmlReader, "Assistant");
            // GetAttribute returns null when the attribute is absent, and that null is passed to
            // Parse as it is.
            this.Accessibility = AccessibilityUtils.Parse(xmlReader.GetAttribute("Accessibility"));
            this.Visibility = VisibilityUtils.Parse(xmlReader.GetAttribute("Visibility"));
        }
        /// <summary>
        /// Uses the same attribute names that ReadXmlAttributes reads; ResBundleType is written as
        /// its enum name, which the case-insensitive check on read accepts.
        /// </summary>
        public void WriteXmlAttributes(QuanoLix.AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteAttributeString("Name", this.Name);
            xmlWriter.WriteAttributeString("Group", this.Group);
            xmlWriter.WriteAttributeString("Comment", this.Comment);
            xmlWriter.WriteAttributeString("ResBundleType", this.ResBundleType.ToString());
            
            xmlWriter.WriteAttributeString("Assistant", this.Assistant);
            xmlWriter.WriteAttributeString("Accessibility", this.Accessibility.ToString());
            xmlWriter.WriteAttributeString("Visibility", this.Visibility.ToString());
            
            

        }
        /// <summary>
        /// Compares names with string.CompareTo, which is culture-sensitive; a null other throws.
        /// </summary>
        public int CompareTo(ResourceBundleSet other)
        {
            return this.Name.CompareTo(other.Name);
        }

        /// <summary>
        /// A string argument is compared with Name directly, so a set can be compared against a
        /// bare name; any other non-null type that is not a ResourceBundleSet throws
        /// InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is string)
                return this.Name.CompareTo(obj);
            else
                return this.Name.CompareTo(((ResourceBundleSet)obj).Name);
        }

        #region Lisa lisasin
        /// <summary>
        /// Virtual so derived sets can write their own children; overrides that still want TechInfo
        /// call base.WriteXmlElements.
        /// </summary>
        protected virtual void WriteXmlElements(QuanoLix.AlfaXmlWriter xmlWriter)
        {
            this.TechInfo.WriteXml(xmlWriter);
        }
        protected virtual void ReadXmlElements(System.Xml.XmlReader xmlReader)
        {
            // Expects the reader to be on the "IxviDexInfo" element. Anywhere else, nothing is
            // read.
            if (xmlReader.Name == "IxviDexInfo")
            {
                this.TechInfo.ReadXml(xmlReader);
            }
        }
        #endregion Lisa lisasin
    }

    /// <summary>
    /// A set whose element holds only the common attributes and the TechInfo element.
    /// </summary>
    [Serializable]
    public class ResourceBundleSetGrid : ResourceBundleSet
    {
        public const string XMLTAG = "ResourceBundleSetGrid";

        public override string XmlElementTag => XMLTAG;

        public override void ReadXml(System.Xml.XmlReader xmlReader)
        {
            ReadXmlAttributes(xmlReader);
            // For a non-empty element, ReadToDescendant moves the reader down to the first
            // "IxviDexInfo" descendant; when none exists it returns false and ReadXmlElements is
            // skipped.
            if (!xmlReader.IsEmptyElement && xmlReader.ReadToDescendant("IxviDexInfo"))
                ReadXmlElements(xmlReader);
        }

        public override void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlElementTag);
            WriteXmlAttributes(xmlWriter);
            base.WriteXmlElements(xmlWriter);
            xmlWriter.WriteEndElement();
        }
    }

    /// <summary>
    /// Name strings for a code handler class type and its OnExecute, OnBegin and OnEnd entries; the
    /// class adds no members beyond these constants.
    /// </summary>
    public class ResourceBundlesCodeExecutor : QuanoLix.AlfaCodeHandler
    {
        public const string CODECLASSTYPE = "ResourceCodeHandler";
        public const string ONEXECUTE = "OnExecute";
        public const string ONBEGIN = "OnBegin";
        public const string ONEND = "OnEnd";
    }

    [Serializable]
    public class ResourceBundleSetArray : List<ResourceBundleSet>, IAlfaXmlSerializable
    {
        public const string XMLTAG = "ResourceBundleSetArray";

        public ResourceBundleSetArray()
        {

        }
        public ResourceBundleSetArray(List<ResourceBundleSet> array) : base(array)
        {

        }

        public string XmlElementTag => XMLTAG;

        /// <summary>
        /// Takes the Group of every set, then calls RemoveDuplications, RemoveAllEmptyLines and
        /// Sort on the result before returning it.
        /// </summary>
        public AlfaStrArray GetAllGroups()
        {
            AlfaStrArray aList = new AlfaStrArray(this.Select(t => t.Group).ToArray());
            aList.RemoveDuplications();
            aList.RemoveAllEmptyLines();
            aList.Sort();
            return aList;
        }
        /// <summary>
        /// Unlike GetAllGroups, names are only sorted, with no removal of duplicates or empty
        /// entries.
        /// </summary>
        public AlfaStrArray GetAllNames()
        {
            AlfaStrArray aList = new AlfaStrArray(this.Select(t => t.Name).ToArray());
            aList.Sort();
            return aList;
        }
        /// <summary>
        /// Adds a numeric suffix to the original name until no set matches exactly, with
        /// case-sensitive matching; with "Set" and "Set_1" already present, "Set" is taken, "Set_1"
        /// is taken, and "Set_2" is returned.
        /// </summary>
        public string GetUniqueName(string aName)
        {
            string suggested = aName;
            int i = 1;
            while (this.Exists(t => t.Name == suggested))
            {
                suggested = aName + "_" + i.ToString();
                i++;
            }
            return suggested;
        }

        public ResourceBundleSetArray GetByGroup(string aGroup)
        {
            // Returns a new array holding the same set instances whose Group equals aGroup
            // exactly.
            return new ResourceBundleSetArray(this.FindAll(obj => obj.Group == aGroup));
        }

        /// <summary>
        /// Returns the first set with exactly this name, or null when there is none;
        /// GetEventTemplate does the same lookup.
        /// </summary>
        public ResourceBundleSet this[string aName] { get { return this.Find(ev => ev.Name == aName); } }
        public ResourceBundleSet GetEventTemplate(string aName) { return this.Find(ev => ev.Name == aName); }

        public void ReadXml(System.Xml.XmlReader xmlReader)
        {
        }

        /// <summary>
        /// Joins the non-blank XML strings from each set's parameterless WriteXml and writes the
        /// result with WriteString under "anAttribute". Any exception is logged and swallowed, so
        /// nothing reaches the caller, and because WriteString comes last, nothing is written when
        /// an earlier step fails.
        /// </summary>
        public void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter) //This writes bundlesets
        {
            try
            {
                StringBuilder sValue = new StringBuilder();

                this.ForEach(item =>
                {
                    string xml = item.WriteXml();
                    if (!string.IsNullOrWhiteSpace(xml))
                        sValue.Append(xml);
                });
                Object rbs = XmlSerializableUtils.DeserializeFromXml<ResourceBundleSetArray>(sValue.ToString());
                Object rbList = XmlSerializableUtils.DeserializeFromXml<List<ResourceBundleSet>>(sValue.ToString());
                xmlWriter.WriteString("anAttribute", sValue.ToString(), false); 
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.Data, ex.Message, ex);
            }
        }
    }
}
