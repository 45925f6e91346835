using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// Def object used for
    /// - Validations
    /// - State Controlling
    /// </summary>
    public class AlfaConditionDef : AlfaExecObjectDef
    {
        /// <remarks> till 2011-03-16 </remarks>
        public const string XMLTAG = "Condition";

        [JsonIgnore]
        public override string XmlElementTag => XMLTAG;


        /// <summary>
        /// Types and ResultTypes are written to XML by member name; renaming a member changes how
        /// saved conditions read.
        /// </summary>
        public enum Types
        {
            Unknown = 0,

            /// <remarks> Report that will be show if condition expression results in a negative result</remarks>
            Report = 1,

            /// <remarks> Condition expression that will be evaluated against a condition declaration</remarks>
            Expression = 2,

            /// <remarks> Method to be executed</remarks>
            Method = 3,
        }
        public enum ResultTypes
        {
            /// <summary>
            /// Positive is value 0, so it is the ResultType of a new condition and of one whose XML
            /// lacks a valid ResultType.
            /// </summary>
            Positive,
            Negative,
        }
        /// <summary>Name of the code class for e.g. wizard validation. It is defined by Torlafen</summary>
        public const string CODECLASSTYPE = "ConditionTemplate";

        /// <remarks>Created during DEVO-960</remarks>
        public const string ONEXECUTE = "OnExecute";

        public AlfaConditionDef.Types Type { get; set; }

        public AlfaConditionDef.ResultTypes ResultType { get; set; }

        /*-----------------------
        Protected Methods
        ------------------------*/
        protected override void WriteXmlAttrs(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlAttrs(xmlWriter);

            // Every attribute is written even when empty; the string properties default to "" so
            // none is null unless set so.
            xmlWriter.WriteAttributeString("Type", Type.ToString());

            xmlWriter.WriteAttributeString("Content", Content);
            xmlWriter.WriteAttributeString("Report", Report);
            xmlWriter.WriteAttributeString("Message", Message);
            xmlWriter.WriteAttributeString("ResultType", ResultType.ToString());
            xmlWriter.WriteAttributeString("AssemblyName", AssemblyName);
            xmlWriter.WriteAttributeString("AssemblyClass", AssemblyClass);
        }

        protected override void ReadXmlAttrs(System.Xml.XmlReader xmlReader)
        {
            base.ReadXmlAttrs(xmlReader);

            Types condType;
            if (XmlSerializableUtils.GetEnumValue(xmlReader, "Type", out condType))
                Type = condType;

            // These strings are assigned unconditionally, replacing whatever the def held before
            // reading.
            Content = XmlSerializableUtils.GetStringValue(xmlReader, "Content");
            Report = XmlSerializableUtils.GetStringValue(xmlReader, "Report");
            Message = XmlSerializableUtils.GetStringValue(xmlReader, "Message");

            ResultTypes resultType;
            if (XmlSerializableUtils.GetEnumValue(xmlReader, "ResultType", out resultType))
                ResultType = resultType;

            AssemblyName = XmlSerializableUtils.GetStringValue(xmlReader, "AssemblyName");
            AssemblyClass = XmlSerializableUtils.GetStringValue(xmlReader, "AssemblyClass");
        }

        protected override void ReadXmlElements(System.Xml.XmlReader xmlReader)
        {
            base.ReadXmlElements(xmlReader);

            // Each TorlafenMethod child is appended; Methods is never cleared here, so reading
            // into a populated def adds to its list.
            if (xmlReader.Name == "AlfaMethod")
            {
                AlfaMethod alfaMethod = new AlfaMethod();
                alfaMethod.ReadXml(xmlReader);
                Methods.Add(alfaMethod);
            }
        }

        protected override void WriteXmlElements(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlElements(xmlWriter);

            // Methods are written after the base elements and in list order, so they read back in
            // that order.
            for (int i = 0; i < Methods.Count; i++)
            {
                Methods[i].WriteXml(xmlWriter);
            }
        }

        public string Message { get; set; } = "";
        public string Report { get; set; } = "";
        public string Content { get; set; } = "";
        public string AssemblyName { get; set; } = "";
        public string AssemblyClass { get; set; } = "";    

        /// <summary>
        /// Get-only: the list instance is fixed for the def's lifetime, but its contents can
        /// change.
        /// </summary>
        public AlfaMethodArray Methods { get; } = new AlfaMethodArray();

        public AlfaConditionDef() { }

        /// <summary>
        /// This method is hiding the Name from the front-end, so the customers will never get to see the design names of the conditions.
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeName()
        {
            // Newtonsoft.Json omits a property from output when its ShouldSerialize method returns
            // false. These always return false, so Name, TechComment, Accessibility, Visibility,
            // State and Group never appear in JSON from this type. XML output is unaffected.
            return false;
        }

        /// <summary>
        /// This method is hiding the TechComment from the front-end, so the customers will never get to see the TechComment of the conditions.
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeTechComment()
        {
            return false;
        }

        /// <summary>
        /// This method is hiding the Accessibility from the front-end, so the customers will never get to see the Accessibility of the conditions.
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeAccessibility()
        {
            return false;
        }

        /// <summary>
        /// This method is hiding the Visibility from the front-end, so the customers will never get to see the Visibility of the conditions.
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeVisibility()
        {
            return false;
        }

        /// <summary>
        /// This method is hiding the State from the front-end, so the customers will never get to see the State of the conditions.
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeState()
        {
            return false;
        }

        /// <summary>
        /// This method is hiding the Group from the front-end, so the customers will never get to see the Group of the conditions.
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeGroup()
        {
            return false;
        }

        /// <summary>
        /// This method is hiding the Name from the new condition, therefore if user populates the Name we won't create the condition.
        /// </summary>
        /// <returns></returns>
        public bool ShouldDeserializeName()
        {
            return false;
        }

        /// <summary>
        /// This method is hiding the TechComment from the new condition, therefore if user populates the TechComment we won't create the condition.
        /// </summary>
        /// <returns></returns>
        public bool ShouldDeserializeTechComment()
        {
            return false;
        }

        /// <summary>
        /// This method is hiding the Accessibility from the new condition, therefore if user populates the Accessibility we won't create the condition.
        /// </summary>
        /// <returns></returns>
        public bool ShouldDeserializeAccessibility()
        {
            return false;
        }

        /// <summary>
        /// This method is hiding the Visibility from the new condition, therefore if user populates the Visibility we won't create the condition.
        /// </summary>
        /// <returns></returns>
        public bool ShouldDeserializeVisibility()
        {
            return false;
        }

        ///<summary>
        /// This method is hiding the State from the new condition, therefore if user populates the State we won't create the condition.
        /// </summary>        
        public bool ShouldDeserializeState()
        {
            return false;
        }

        ///<summary>
        /// This method is hiding the Group from the new condition, therefore if user populates the Group we won't create the condition.
        /// </summary>        
        public bool ShouldDeserializeGroup()
        {
            return false;
        }

    }

    public class AlfaConditionDefArray : List<AlfaConditionDef>
    {
        public AlfaConditionDefArray() { }

        /// <summary>
        /// iCount is the initial capacity; the list still starts empty.
        /// </summary>
        public AlfaConditionDefArray(int iCount) : base(iCount)
        {
        }

        /// <summary>
        /// Copies the element references into a new list, so the conditions themselves are shared
        /// with array.
        /// </summary>
        public AlfaConditionDefArray(List<AlfaConditionDef> array) : base(array)
        {
        }

        public AlfaConditionDef FindByName(string aName)
        {
            return Find(delegate (AlfaConditionDef cond) {
                                                                // string.Equals is ordinal and case-sensitive; a
                                                                // condition with a null Name throws here. Returns
                                                                // the first match or null.
                                                                return cond.Name.Equals( aName) ;
                                                       });
        }

        public AlfaConditionDef FindByReference(AlfaReference aRef)
        {
            return Find(delegate (AlfaConditionDef cond) {
                                                                return cond.Reference.Equals(aRef);
                                                       });
        }

        /// <summary>
        /// Returns all distinct groups found in the def xml.
        /// </summary>
        /// <param name="bIncludeHidden">Hidden conditions</param>
        /// <returns></returns>
        public AlfaStrArray GetAllGroups(bool bIncludeHidden)
        {
            AlfaStrArray ret = new AlfaStrArray();
            for (int i = 0; i < Count; i++)
            {
                AlfaConditionDef obj = this[i];

                // Null or whitespace groups are skipped, and hidden conditions count only when
                // bIncludeHidden is true; the result is deduplicated and sorted.
                if (!string.IsNullOrWhiteSpace(obj.Group))
                {
                    if (obj.Visibility != Visibility.Hidden || bIncludeHidden)
                    {
                        ret.Add(this[i].Group);
                    }
                }
            }

            ret.RemoveDuplications();
            ret.RemoveAllEmptyLines();
            ret.Sort();
            return ret;
        }

        public AlfaStrArray GetAllNames(bool bVisibleOnly = false)
        {
            AlfaStrArray ret = new AlfaStrArray();
            for (int i = 0; i < Count; i++)
            {
                // With bVisibleOnly only Visibility.Visible passes, so every other visibility
                // value is excluded too. Duplicate names are kept.
                if (bVisibleOnly)
                {
                    if (this[i].Visibility == Visibility.Visible)
                        ret.Add(this[i].Name);
                }
                else
                    ret.Add(this[i].Name);
            }
            ret.Sort();
            return ret;
        }

        /// <summary>
        /// Suffixes are always added to the original aName; e.g. "Check" with "Check" and "Check_1"
        /// present gives "Check_2". Matching is case-sensitive, so "check" does not clash with
        /// "Check".
        /// </summary>
        public string GetUniqueName(string aName)
        {
            string newName = aName;
            int ix = 1;
            while (Contains(newName))
            {
                newName = aName + "_" + ix.ToString();
                ix++;
            }
            return newName;
        }

        /// <summary>
        /// A string argument selects this by-name lookup rather than List.Contains, which compares
        /// condition references.
        /// </summary>
        public bool Contains(string aName)
        {
            return FindByName(aName) != null;
        }

    }

}
