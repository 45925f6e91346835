/*
 * Holds the settings shared by all event templates (connection query, finishing mode, result
 * feedback texts and navigation, parameter definitions, hook methods and table usage) and stores
 * them as XML. Plain settings travel as attributes through ReadXmlAttrs and WriteXmlAttrs.
 * Parameters, hook methods and table usage travel as child elements through ReadXmlElements,
 * ClearXmlElements and WriteXmlElements, and each override calls the base class first. Subclasses
 * supply the event type and element tag, and ToEventType maps stored tags back to event types.
 * This class reads the legacy Sync and EventCallback attributes but never writes them, so saving a
 * loaded template stores only the current attributes.
 */
using System;
using QuanoLix;
using AlfaCore.DatabaseTableUsageModel;
using System.Xml;

namespace AlfaCore.Events
{
    /// <summary>
    /// Base for configurable event templates: connection query, finishing mode, result feedback,
    /// parameters and hook methods, with XML persistence.
    /// </summary>
    public abstract class AEMF_EventTemplate : AEMF_Object
    {
        #region Enums
        /// <summary>
        /// Stored XML holds the member name that ToString produces, so renaming a member changes
        /// the text that is written.
        /// </summary>
        public enum ConnectionTypes
        {
            None = 0,
            SelfReflective = 1, // unused
            Query = 2
        }

        /// <summary>
        /// FinishAfterDispatch is zero, so it is the mode of a new template and also the default
        /// when the FinishingMode attribute is missing.
        /// </summary>
        public enum FinishingModes
        {
            [System.ComponentModel.Description("Finish after Dispatching")]
            FinishAfterDispatch = 0,
            [System.ComponentModel.Description("Finish after Execution")]
            FinishAfterCallback = 1,
            [System.ComponentModel.Description("Finish Externally")]
            FinishExternally = 2,
        }
        /// <summary>
        /// None is the implicit zero value. A reload also gives None when feedback was off at save
        /// time, because the navigation type is then not written.
        /// </summary>
        public enum ResultFeedbackNavigationTypes
        {
            None,
            ObjectView,
            GraphicView,
            Report,
            URL,
            Query,
            DynamicWebLink
        }

        #endregion

        /// <summary>
        /// Each subclass returns a fixed type. For the workflow template it is
        /// Briritor_StartWorkflow, which is also what ToEventType returns for its tag.
        /// </summary>
        public abstract EventTypes EventType { get; }

        public ConnectionTypes ConnectionType { get; set; } = ConnectionTypes.Query;

        /// <summary>
        /// Maps a stored element tag to its event type. Any tag that is not recognised yields
        /// EventTypes.None.
        /// </summary>
        public static EventTypes ToEventType(string xmlTag)
        {
            if (xmlTag == "AdifImportEventTemplate")
                return EventTypes.Briritor_StartAdifImport;
            if (xmlTag == "RESTCallEventTemplate")
                return EventTypes.RestCall;
            if (xmlTag == "AdifTaskEventTemplate")
                return EventTypes.Task;
            if (xmlTag == "AdifExportEventTemplate")
                return EventTypes.Briritor_StartAdifExport;
            // The workflow entry uses the subclass constant rather than a literal, so a change to
            // that tag keeps this mapping in step. The other tags are plain literals.
            if (xmlTag == AEMF_WorkflowEventTemplate.XMLTAG)
                return EventTypes.Briritor_StartWorkflow;
            if (xmlTag == "PublicationEventTemplate")
                return EventTypes.Publication;
            if (xmlTag == "AEMF_OfflineExecutionEventTemplate")
                return EventTypes.Offline_Execution;

            return EventTypes.None;
        }

        /// <summary>
        /// A value that cannot be parsed falls back to Query, which is also the default used when
        /// reading XML.
        /// </summary>
        public static ConnectionTypes ParseEnumConnectionType(string aValue)
        {
            if (!Enum.TryParse<ConnectionTypes>(aValue, out var val))
                return ConnectionTypes.Query;
            else return val;
        }

        #region Propoerties

        /// <summary>
        /// Both design properties are aliases of ConnectionSql, so setting either one overwrites
        /// the other.
        /// </summary>
        public string ConnectionNativeSql_Design
        {
            get => ConnectionSql; set => ConnectionSql = value;
        }
        public string ConnectionAlfaSql_Design
        {
            get => ConnectionSql; set => ConnectionSql = value;
        }
        /// <summary>
        /// This is the one stored SQL text behind both design properties. It starts empty rather
        /// than null.
        /// </summary>
        public string ConnectionSql { get; set; } = "";
        public bool ExecuteImmediately { get; set; }
        /// <summary>
        /// It is written as an integer via XmlConvert, and nothing in this class limits its range.
        /// </summary>
        public int ReregisterMin { get; set; }
        public bool SupportParameters { get; set; }
        public FinishingModes FinishingMode { get; set; }
        /// <summary>
        /// A fresh instance holds the enum's zero value, but reading XML without the attribute sets
        /// All, so the two can differ.
        /// </summary>
        public NotificationType NotificationType { get; set; }
        public bool ExclusiveDbAccess { get; set; }

        private bool _supportResultFeedback;
        /// <summary>
        /// Turning this on forces FinishAfterCallback. Turning it off leaves FinishingMode
        /// unchanged.
        /// </summary>
        public bool SupportResulFeedback
        {
            get => _supportResultFeedback;
            set
            {
                // must allowed to have event callback in order to support this feature
                if (value)
                    FinishingMode = FinishingModes.FinishAfterCallback;

                // The flag is stored after the mode change. For example, setting FinishExternally,
                // then true, then false leaves FinishingMode at FinishAfterCallback.
                _supportResultFeedback = value;
            }
        }

        public string ResultFeedbackSuccessMessage { get; set; } = "";
        public string ResultFeedbackFailureMessage { get; set; } = "";
        public string ResultFeedbackLogCaption { get; set; } = "";
        public string ResultFeedbackDownloadCaption { get; set; } = "";
        public string ResultFeedbackNavigationCaption { get; set; } = "";
        public ResultFeedbackNavigationTypes ResultFeedbackNavigationType { get; set; }
        public string ResultFeedbackNavigationTarget { get; set; } = "";


        /// <summary>
        /// ReadXmlElements only appends to this collection, so entries from an earlier load remain
        /// unless ClearXmlElements runs first.
        /// </summary>
        public AlfaParameterDefArray Parameters { get; set; } = [];
        public TaskPriorityLevel Priority { get; set; } = TaskPriorityLevel.NORMAL;
        public string AssemblyName { get; set; } = ""; // For SelfReflective Only!
        public string AssemblyClass { get; set; } = ""; // For SelfReflective Only!
        public AlfaMethodArray Methods { get; set; } = [];

        /// <summary>
        /// Each getter finds its hook by the type string that the matching Add method stores, so
        /// those strings must stay identical in both places.
        /// </summary>
        public AlfaMethod GetOnBeginMethod => Methods.FindByType("OnBegin");
        public AlfaMethod GetOnEndMethod => Methods.FindByType("OnEnd");
        public AlfaMethod GetOnSolveTerminationMethod => Methods.FindByType("OnSolveTermination");

        /// <summary>
        /// There is only a getter, so the object stays the same for the template's life. Its
        /// contents change through Clear and ReadXml.
        /// </summary>
        public DatabaseTablesUsage TablesUsage { get; } = new DatabaseTablesUsage();

        #endregion

        /// <summary>
        /// Each Add appends without checking for an existing hook of the same type, so calling it
        /// twice stores two entries.
        /// </summary>
        public void AddOnBeginMethod(string aName)
        {
            Methods.Add(new AlfaMethod(aName, "OnBegin"));
        }
        public void AddOnEndMethod(string aName)
        {
            Methods.Add(new AlfaMethod(aName, "OnEnd"));
        }
        public void AddOnSolveTermination(string aName)
        {
            Methods.Add(new AlfaMethod(aName, "OnSolveTermination"));
        }
        /// <summary>
        /// OnSolveError is the name EventManager_Server looks up in an event's args. When the
        /// server finds no such method, it puts the event back into its error state instead of
        /// solving it.
        /// </summary>
        public void AddOnSolveError(string aName)
        {
            Methods.Add(new AlfaMethod(aName, "OnSolveError"));
        }

        /// <summary>
        /// Order matters here. The legacy Sync and EventCallback attributes override the values
        /// just read, and SupportResulFeedback is read after FinishingMode so that a true value can
        /// force FinishAfterCallback.
        /// </summary>
        protected override void ReadXmlAttrs(XmlReader xmlReader)
        {
            base.ReadXmlAttrs(xmlReader);
            ConnectionSql = XmlSerializableUtils.GetString(xmlReader, "ConnectionSql");
            // ConnectionType is read with GetEnum and a Query default, not through
            // ParseEnumConnectionType.
            ConnectionType = XmlSerializableUtils.GetEnum(xmlReader, "ConnectionType", ConnectionTypes.Query);
            ExecuteImmediately = XmlSerializableUtils.GetBoolean(xmlReader, "ExecuteImmediately");
            ReregisterMin = XmlSerializableUtils.GetInt(xmlReader, "ReregisterMin");
            NotificationType = XmlSerializableUtils.GetEnum<NotificationType>(xmlReader, "NotificationType", NotificationType.All);
            // When a legacy Sync attribute is present, it replaces the ExecuteImmediately value
            // just read. For example, ExecuteImmediately false with Sync true gives true.
            if (xmlReader.GetAttribute("Sync") != null)
            { // for compatibility resons
                ExecuteImmediately = XmlSerializableUtils.GetBoolean(xmlReader, "Sync");
            }

            FinishingMode = XmlSerializableUtils.GetEnum(xmlReader, "FinishingMode", FinishingModes.FinishAfterDispatch);
            // A legacy EventCallback attribute replaces FinishingMode outright. True gives
            // FinishAfterCallback and false gives FinishAfterDispatch, even when FinishingMode
            // said FinishExternally.
            if (xmlReader.GetAttribute("EventCallback") != null)
            { // for compatibility reons
                var v = XmlSerializableUtils.GetBoolValue(xmlReader, "EventCallback");
                FinishingMode = v ? FinishingModes.FinishAfterCallback : FinishingModes.FinishAfterDispatch;
            }

            // The value goes through the property, not the field, which is what applies the
            // forcing. For example, FinishAfterDispatch with SupportResulFeedback true ends as
            // FinishAfterCallback.
            SupportResulFeedback = XmlSerializableUtils.GetBoolean(xmlReader, "SupportResulFeedback");
            ResultFeedbackSuccessMessage =XmlSerializableUtils.GetString(xmlReader, "ResultFeedbackSuccessMessage");
            ResultFeedbackFailureMessage = XmlSerializableUtils.GetString(xmlReader, "ResultFeedbackFailureMessage");
            ResultFeedbackDownloadCaption = XmlSerializableUtils.GetString(xmlReader, "ResultFeedbackDownloadCaption");
            ResultFeedbackLogCaption = XmlSerializableUtils.GetString(xmlReader, "ResultFeedbackLogCaption");
            ResultFeedbackNavigationCaption = XmlSerializableUtils.GetString(xmlReader, "ResultFeedbackNavigationCaption");
            ResultFeedbackNavigationType = XmlSerializableUtils.GetEnum(xmlReader, "ResultFeedbackNavigationType", ResultFeedbackNavigationTypes.None);
            ResultFeedbackNavigationTarget =XmlSerializableUtils.GetString(xmlReader, "ResultFeedbackNavigationTarget");

            // Even when the attribute says false, ReadXmlElements later turns this on when it
            // meets a Parameter element.
            SupportParameters = XmlSerializableUtils.GetBoolean(xmlReader, "SupportParameters");
            Priority = XmlSerializableUtils.GetEnum(xmlReader, "Priority", TaskPriorityLevel.NORMAL);
            ExclusiveDbAccess = XmlSerializableUtils.GetBoolean(xmlReader, "ExclusiveDbAccess");
            AssemblyName = XmlSerializableUtils.GetString(xmlReader, "AssemblyName");
            AssemblyClass = XmlSerializableUtils.GetString(xmlReader, "AssemblyClass");
        }

        protected override void WriteXmlAttrs(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlAttrs(xmlWriter);
            // ConnectionType is written as its member name, for example "Query", which is the text
            // ReadXmlAttrs parses back.
            xmlWriter.WriteAttributeString("ConnectionSql", ConnectionSql);
            xmlWriter.WriteAttributeString("ConnectionType", ConnectionType.ToString());
            xmlWriter.WriteAttributeString("ExecuteImmediately", XmlConvert.ToString(ExecuteImmediately));
            xmlWriter.WriteAttributeString("ReregisterMin", XmlConvert.ToString(ReregisterMin));
            // The mode is written as held. If it was set to FinishExternally after feedback was
            // turned on, a reload with SupportResulFeedback true still turns it into
            // FinishAfterCallback.
            XmlSerializableUtils.WriteEnum(xmlWriter, "FinishingMode", FinishingMode);
            XmlSerializableUtils.WriteEnum(xmlWriter, "NotificationType", NotificationType);

            XmlSerializableUtils.WriteBoolean(xmlWriter, "SupportResulFeedback", SupportResulFeedback);
            // Feedback texts are written only when feedback is on. A template saved with it off
            // loses them on reload.
            if (SupportResulFeedback)
            {
                XmlSerializableUtils.WriteString(xmlWriter, "ResultFeedbackSuccessMessage", ResultFeedbackSuccessMessage, false);
                XmlSerializableUtils.WriteString(xmlWriter, "ResultFeedbackFailureMessage", ResultFeedbackFailureMessage, false);
                XmlSerializableUtils.WriteString(xmlWriter, "ResultFeedbackDownloadCaption", ResultFeedbackDownloadCaption, false);
                XmlSerializableUtils.WriteString(xmlWriter, "ResultFeedbackLogCaption", ResultFeedbackLogCaption, false);
                XmlSerializableUtils.WriteString(xmlWriter, "ResultFeedbackNavigationCaption", ResultFeedbackNavigationCaption, false);
                XmlSerializableUtils.WriteEnum(xmlWriter, "ResultFeedbackNavigationType", ResultFeedbackNavigationType);
                XmlSerializableUtils.WriteString(xmlWriter, "ResultFeedbackNavigationTarget", ResultFeedbackNavigationTarget, false);
            }

            XmlSerializableUtils.WriteBoolean(xmlWriter, "SupportParameters", SupportParameters);

            XmlSerializableUtils.WriteEnum(xmlWriter, "Priority", Priority);
            XmlSerializableUtils.WriteBoolean(xmlWriter, "ExclusiveDbAccess", ExclusiveDbAccess);
            // Assembly name and class are written for every connection type, even when they are
            // empty.
            xmlWriter.WriteAttributeString("AssemblyName", AssemblyName);
            xmlWriter.WriteAttributeString("AssemblyClass", AssemblyClass);
        }

        /// <summary>
        /// Called once for each child element. Reading any Parameter turns SupportParameters on,
        /// even if the attribute said false.
        /// </summary>
        protected override void ReadXmlElements(XmlReader xmlReader)
        {
            base.ReadXmlElements(xmlReader);
            TablesUsage.Clear();

            // Element names are matched exactly. Any other child is left to the base class alone.
            if (xmlReader.Name == "Parameter")
            {
                AlfaParameterDef aParam = new();
                aParam.ReadXml(xmlReader);
                Parameters.Add(aParam);
                if (!SupportParameters)
                    SupportParameters = true;
            }
            else if (xmlReader.Name == "AlfaMethod")
            {
                AlfaMethod m = new();
                m.ReadXml(xmlReader);
                Methods.Add(m);
            }
            else if (xmlReader.Name == "DatabaseTablesUsage")
            {
                // The existing usage object reads its element in place, so there is at most one
                // such object per template.
                TablesUsage.ReadXml(xmlReader);
            }
        }

        /// <summary>
        /// Parameters and methods are emptied here. TablesUsage is not; ReadXmlElements clears it
        /// instead.
        /// </summary>
        protected override void ClearXmlElements()
        {
            base.ClearXmlElements();
            Parameters.Clear();
            Methods.Clear();
        }

        protected override void WriteXmlElements(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlElements(xmlWriter);
            // Parameters are written before methods. Reading dispatches on the element name, so
            // this order is not needed to read them back.
            Parameters.ForEach(p => p.WriteXml(xmlWriter));
            for (int i = 0; i < Methods.Count; i++)
            {
                Methods[i].WriteXml(xmlWriter);
            }
            // An empty tables-usage element is not written.
            if (!TablesUsage.IsEmpty)
            {
                TablesUsage.WriteXml(xmlWriter);
            }
        }
    }
}
