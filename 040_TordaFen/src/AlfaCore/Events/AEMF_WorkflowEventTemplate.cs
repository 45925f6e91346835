/*
 * Describes an event that starts a workflow. It adds a workflow template name and two SQL texts,
 * one for base objects and one for source objects, to the general event template. Its XML
 * overrides call the base class first and then handle these three attributes. Each pair of design
 * properties reads and writes one of the two SQL fields.
 */
using QuanoLix;
using System.Xml;

namespace AlfaCore.Events
{
    /// <summary>
    /// Workflow-start template. Its element tag is the one ToEventType maps to
    /// Briritor_StartWorkflow.
    /// </summary>
    public class AEMF_WorkflowEventTemplate : AEMF_EventTemplate
    {
        public const string XMLTAG = "WorkflowEventTemplate";

        public override string XmlElementTag => XMLTAG;
        public override EventTypes EventType => EventTypes.Briritor_StartWorkflow;

        /// <summary>
        /// The workflow template name is stored as a plain attribute and is empty by default.
        /// </summary>
        public string WorkflowTemplate { get; set; } = "";

        //These properties are replaced by BaseObjectsSql and SourceObjectsSql
        public string BaseObjectsAlfaSql_Design
        {
            get => BaseObjectsSql; set => BaseObjectsSql = value;
        }
        public string BaseObjectsNativeSql_Design
        {
            get => BaseObjectsSql; set => BaseObjectsSql = value;
        }
        /// <summary>
        /// This is the single stored text behind both BaseObjects design aliases, so setting either
        /// alias overwrites the other.
        /// </summary>
        public string BaseObjectsSql { get; set; } = "";
        public string SourceObjectAlfaSql_Design
        {
            get => SourceObjectsSql; set => SourceObjectsSql = value;
        }
        public string SourceObjectNativeSql_Design
        {
            get => SourceObjectsSql; set => SourceObjectsSql = value;
        }
        public string SourceObjectsSql { get; set; } = "";

        /// <summary>
        /// Only BaseObjectsSql and SourceObjectsSql are persisted. The design aliases carry no
        /// stored value of their own.
        /// </summary>
        protected override void ReadXmlAttrs(XmlReader xmlReader)
        {
            base.ReadXmlAttrs(xmlReader);
            // This runs after the base read, so the general template settings are already in place
            // when the workflow attributes are read.
            WorkflowTemplate = XmlSerializableUtils.GetStringValue(xmlReader, "WorkflowTemplate");
            BaseObjectsSql = XmlSerializableUtils.GetStringValue(xmlReader, "BaseObjectsSql");
            SourceObjectsSql = XmlSerializableUtils.GetStringValue(xmlReader, "SourceObjectsSql");
        }

        protected override void WriteXmlAttrs(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlAttrs(xmlWriter);
            // These attributes follow the base ones, and all three are written even when they are
            // empty.
            xmlWriter.WriteAttributeString("WorkflowTemplate", WorkflowTemplate);
            xmlWriter.WriteAttributeString("BaseObjectsSql", BaseObjectsSql);
            xmlWriter.WriteAttributeString("SourceObjectsSql", SourceObjectsSql);
        }
    }
}
