using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// Def object for Actions.
    /// 
    /// </summary>
    public class AlfaActionDef : AlfaExecObjectDef, INameable
    {
        /// <remarks> till 2011-03-16 </remarks>
        public const string XMLTAG = "AlfaActionDef";

        [Newtonsoft.Json.JsonIgnore]
        public override string XmlElementTag => XMLTAG;

        /// <remarks> Till 2011-04-07. See also the SaveToXml and LoadFromXml Methods </remarks>
        public enum Types
        {
            /// <summary>
            /// Types are written to XML by member name, so renaming a member changes how saved
            /// definitions read.
            /// </summary>
            Unknown = 0,
            
            /// <remarks> till 2013-07-20 this was SQLQuery </remarks>
            [Description("Execute SQL Query")] SQL = 1,
            
            /// <remarks> till 2013-07-20 this was Procedure </remarks>
            [Description("Trigger Event")] Event = 2
        }

        /*-----------------------
        Public Properties
        ------------------------*/
        
        public AlfaActionDef.Types Type { get; set; }

        /// <summary> The SQL Query when Type SQL and action specification when Type Event </summary>
        public string Parameters { get; set; } = "";

        /// <summary> Query for exexuting a native SQL query - Refer to class TorlafenNativeSqlsDef, NativeSql_Design </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string NativeSql_Design 
        {
            // NativeSql_Design, EventTemplate_Design and WorkflowTemplate_Design all alias
            // Parameters, so writing one replaces the others. JsonIgnore keeps the value in JSON
            // only once, as Parameters.
            get => Parameters;
            set => Parameters = value;
        }

        /// <summary> Script to manage entries in the Events editor Refer to class TorlafenLocEventsDef, EventTemplate_Design </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string EventTemplate_Design
        {
            get => Parameters;
            set => Parameters = value;
        }

        /// <summary> Script to create and kickstart workflows Refer to class TorlafenWorkflowDef, WorkflowTemplate_Design </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string WorkflowTemplate_Design
        {
            get => Parameters;
            set => Parameters = value;
        }

        /*-----------------------
        Protected Methods
        ------------------------*/
        protected override void WriteXmlAttrs(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlAttrs(xmlWriter);

            xmlWriter.WriteAttributeString("Type", Type.ToString());
            XmlSerializableUtils.WriteString(xmlWriter, "Parameters", Parameters, false);
        }

        protected override void ReadXmlAttrs(System.Xml.XmlReader xmlReader)
        {
            base.ReadXmlAttrs(xmlReader);

            // Type is replaced only when GetEnumValue reports success; otherwise the current value
            // stays.
            if (XmlSerializableUtils.GetEnumValue(xmlReader, "Type", out Types value))
                Type = value;

            // Parameters is assigned unconditionally with whatever GetString returns.
            Parameters = XmlSerializableUtils.GetString(xmlReader, "Parameters");
        }

        /// <summary>
        /// Returns Name so lists and editors show the action by its name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public AlfaActionDef() { }

        public AlfaActionDef(AlfaActionDef anObj)
        {
            XmlSerializableUtils.Copy(anObj, XMLTAG, this);
        }

    }

    public class AlfaActionDefArray : List<AlfaActionDef>
    {

        public AlfaActionDef FindByName(string aName)
        {
            return Find(delegate (AlfaActionDef anAction) {
                                                   // string.Equals is ordinal and case-sensitive; an
                                                   // action with a null Name throws here. Returns the
                                                   // first match or null.
                                                   return anAction.Name.Equals(aName);
                                               });
        }

        public AlfaActionDef FindByReference(AlfaReference aRef)
        {
            return Find(delegate (AlfaActionDef anAction) {
                                                   return anAction.Reference.Equals(aRef);
                                               });
        }

        /// <summary>
        /// Returns all distinct groups found in the def xml.
        /// </summary>
        /// <param name="bIncludeHidden">Hidden actions</param>
        /// <returns></returns>
        public AlfaStrArray GetAllGroups(bool bIncludeHidden)
        {
            AlfaStrArray ret = new AlfaStrArray();
            for (int i = 0; i < Count; i++)
            {
                AlfaActionDef obj = this[i];

                // Null or whitespace groups are skipped, and hidden actions count only when
                // bIncludeHidden is true.
                if (!string.IsNullOrWhiteSpace(obj.Group))
                {
                    if (obj.Visibility != Visibility.Hidden || bIncludeHidden)
                    {
                        ret.Add(this[i].Group);
                    }
                }
            }

            // Duplicates and empty lines are removed before sorting, so each group appears once in
            // sorted order.
            ret.RemoveDuplications();
            ret.RemoveAllEmptyLines();
            ret.Sort();
            return ret;
        }

    }
}
