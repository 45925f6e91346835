/*
 * Keeps every in-memory metamodel item in one object: a set of string-keyed dictionaries, one per
 * stored model type, created empty together and reached only through the static Instance property.
 * Handlers fetch Instance in their constructors and then read and write the public dictionary
 * fields directly, so all handlers and all provider instances in the process share the same
 * entries. The class has no methods of its own to clear, copy or persist the data; an entry stays
 * until a handler removes or replaces it.
 */
using System;
using System.Collections.Generic;

using QuanoLix;
using QuanoLix.Widgets;

using AlfaCore.Events;
using AlfaCore.ReferenceData;
using AlfaCore.DataWorkbench;


namespace AlfaCore.Providers.InMemoryCache
{
    /// <summary>
    /// Process-wide store behind every in-memory handler: one dictionary per stored model type,
    /// keyed by a caller-chosen string.
    /// </summary>
    public class AlfaInMemoryStorage
    {
        /// <summary>
        /// Lazy with its default thread-safe mode builds the single instance once, even when
        /// several handlers are first constructed on different threads at the same time.
        /// </summary>
        private static readonly Lazy<AlfaInMemoryStorage> InstanceValue = 
            new Lazy<AlfaInMemoryStorage>(() => new AlfaInMemoryStorage());

        /// <summary>
        /// Each read returns the same object; only the first read runs the factory that calls the
        /// private constructor, so the dictionaries are created on first use rather than when the
        /// type loads.
        /// </summary>
        public static AlfaInMemoryStorage Instance => InstanceValue.Value;

        /// <summary>
        /// The fields are readonly, so the dictionary references never change, but their contents
        /// are public and shared by every handler. The plain Dictionary type provides no locking,
        /// so concurrent writes must be serialized by callers.
        /// </summary>
        public readonly IDictionary<string, AlfaEnvOptions> EnvOptions;
        public readonly IDictionary<string, AlfaMultiCultureManager> MultiCultureManager;
        /// <summary>
        /// ClassArray, EnumArray and PropertyGroupArray are separate dictionaries, so storing an
        /// item under a key in one creates nothing in the other two; a caller that needs all three
        /// must write each one.
        /// </summary>
        public readonly IDictionary<string, AlfaClassArray> ClassArray;
        public readonly IDictionary<string, AlfaEnumArray> EnumArray;
        public readonly IDictionary<string, AlfaPropertyGroupArray> PropertyGroupArray;
        public readonly IDictionary<string, AlfaAppDefArray> ApplicationArray;
        public readonly IDictionary<string, AlfaExplorerDefArray> ExplorerArray;
        public readonly IDictionary<string, AlfaWorkSpaceDefArray> WorkSpaceArray;
        public readonly IDictionary<string, AlfaViewDefArray> ViewArray;
        /// <summary>
        /// EditViewArray and CustomEditorArray hold the same element type as ViewArray but are
        /// separate dictionaries, so the same key can map to different items in each.
        /// </summary>
        public readonly IDictionary<string, AlfaViewDefArray> EditViewArray;
        public readonly IDictionary<string, AlfaViewDefArray> CustomEditorArray;
        public readonly IDictionary<string, AlfaClassSettingsArray> ClassSettingsArray;
        public readonly IDictionary<string, AlfaPresentationDefArray> PresentationArray;
        public readonly IDictionary<string, AlfaStateMonitorDefArray> MonitorArray;
        public readonly IDictionary<string, AlfaXmlObjectArray> XmlObjectArray;
        public readonly IDictionary<string, AlfaBFunctionArray> BusinessFunctionArray;
        public readonly IDictionary<string, AlfaObjectViewDefArray> ObjectViewArray;
        public readonly IDictionary<string, AlfaTextTemplateArray> TextTemplateArray;
        public readonly IDictionary<string, AlfaIconGroupDefArray> IconGroupArray;
        public readonly IDictionary<string, AlfaWizardDefArray> WizardArray;
        public readonly IDictionary<string, AlfaViewSchemeArray> ViewSchemeArray;
        public readonly IDictionary<string, AlfaSolutionManagerDefArray> SolutionManagerArray;
        public readonly IDictionary<string, AlfaSelectorDefArray> SelectorArray;
        public readonly IDictionary<string, DecisionTreeDefArray> DecisionTreeArray;
        public readonly IDictionary<string, VisualizationItemArray> VisualizationItemArray;
        public readonly IDictionary<string, AlfaGuiSchemeArray> GuiSchemeArray;
        public readonly IDictionary<string, AlfaWidgetArray> WidgetArray;
        public readonly IDictionary<string, AlfaConditionDefArray> ConditionArray;
        public readonly IDictionary<string, AlfaActionDefArray> ActionArray;
        public readonly IDictionary<string, AlfaDiagramArray> DiagramArray;
        public readonly IDictionary<string, AlfaDiagramDescriptionArray> DiagramDefinitionArray;
        public readonly IDictionary<string, AlfaIconArray> IconArray;
        public readonly IDictionary<string, AlfaReportArray> ReportArray;
        public readonly IDictionary<string, AlfaReportFolderArray> ReportFolderArray;
        public readonly IDictionary<string, AlfaPublicationDefArray> PublicationArray;
        public readonly IDictionary<string, AlfaWorkflowTemplateArray> WorkflowArray;
        /// <summary>
        /// The AEMF_Templates handler stores into this dictionary and the ADIF schemes handler into
        /// ADIF_SchemeArray below; neither checks the other, so the same key can appear in both.
        /// </summary>
        public readonly IDictionary<string, AEMF_EventTemplateArray> EventTemplateArray;
        public readonly IDictionary<string, AlfaDbViewArray> DbViewArray;
        /// <summary>
        /// This field shares its name with its element type; inside this class the name in a type
        /// argument, as in the constructor, means the type, while in an expression it means this
        /// field.
        /// </summary>
        public readonly IDictionary<string, ADIF_SchemeArray> ADIF_SchemeArray;
        public readonly IDictionary<string, ReferenceDataObjectArray> ReferenceDataObjectArray;
        public readonly IDictionary<string, AlfaVocabularyArray> VocabularyArray;
        /// <summary>
        /// Entries here are not linked to VocabularyArray; removing a key there leaves any entry
        /// under the same key here, so the two must be kept in step by the code that writes them.
        /// </summary>
        public readonly IDictionary<string, AlfaVocUpdateHistoryInfoArray> VocUpdateHistoryInfoArray;
        public readonly IDictionary<string, AlfaDesignTemplateOriginals> DesignTemplateOriginals;
        public readonly IDictionary<string, DataWorkbenchDefArray> DataWorkbenchArray;

        /// <summary>
        /// The private constructor, together with Instance, keeps this class to one object; every
        /// dictionary starts empty.
        /// </summary>
        private AlfaInMemoryStorage()
        {
            // The dictionaries use the default string comparer, which is ordinal and
            // case-sensitive, so "Main" and "main" are two separate entries, and a null key throws
            // ArgumentNullException on any lookup or insert.
            EnvOptions = new Dictionary<string, AlfaEnvOptions>();
            MultiCultureManager = new Dictionary<string, AlfaMultiCultureManager>();
            ClassArray = new Dictionary<string, AlfaClassArray>();
            EnumArray = new Dictionary<string, AlfaEnumArray>();
            PropertyGroupArray = new Dictionary<string, AlfaPropertyGroupArray>();
            ApplicationArray = new Dictionary<string, AlfaAppDefArray>();
            ExplorerArray = new Dictionary<string, AlfaExplorerDefArray>();
            WorkSpaceArray = new Dictionary<string, AlfaWorkSpaceDefArray>();
            ViewArray = new Dictionary<string, AlfaViewDefArray>();
            EditViewArray = new Dictionary<string, AlfaViewDefArray>();
            CustomEditorArray = new Dictionary<string, AlfaViewDefArray>();
            // WidgetArray is created out of declaration order, which is harmless because each
            // dictionary is independent; every readonly field has to be assigned in this
            // constructor, since C# allows no later assignment.
            WidgetArray = new Dictionary<string, AlfaWidgetArray>();
            ClassSettingsArray = new Dictionary<string, AlfaClassSettingsArray>();
            PresentationArray = new Dictionary<string, AlfaPresentationDefArray>();
            MonitorArray = new Dictionary<string, AlfaStateMonitorDefArray>();
            XmlObjectArray = new Dictionary<string, AlfaXmlObjectArray>();
            BusinessFunctionArray = new Dictionary<string, AlfaBFunctionArray>();
            ObjectViewArray = new Dictionary<string, AlfaObjectViewDefArray>();
            TextTemplateArray = new Dictionary<string, AlfaTextTemplateArray>();
            IconGroupArray = new Dictionary<string, AlfaIconGroupDefArray>();
            WizardArray = new Dictionary<string, AlfaWizardDefArray>();
            ViewSchemeArray = new Dictionary<string, AlfaViewSchemeArray>();
            SolutionManagerArray = new Dictionary<string, AlfaSolutionManagerDefArray>();
            SelectorArray = new Dictionary<string, AlfaSelectorDefArray>();
            DecisionTreeArray = new Dictionary<string, DecisionTreeDefArray>();
            VisualizationItemArray = new Dictionary<string, VisualizationItemArray>();
            GuiSchemeArray = new Dictionary<string, AlfaGuiSchemeArray>();
            ConditionArray = new Dictionary<string, AlfaConditionDefArray>();
            DiagramArray = new Dictionary<string, AlfaDiagramArray>();
            DiagramDefinitionArray = new Dictionary<string, AlfaDiagramDescriptionArray>();
            IconArray = new Dictionary<string, AlfaIconArray>();
            ReportArray = new Dictionary<string, AlfaReportArray>();
            ReportFolderArray = new Dictionary<string, AlfaReportFolderArray>();
            PublicationArray = new Dictionary<string, AlfaPublicationDefArray>();
            WorkflowArray = new Dictionary<string, AlfaWorkflowTemplateArray>();
            EventTemplateArray = new Dictionary<string, AEMF_EventTemplateArray>();
            DbViewArray = new Dictionary<string, AlfaDbViewArray>();
            ADIF_SchemeArray = new Dictionary<string, ADIF_SchemeArray>();
            ReferenceDataObjectArray = new Dictionary<string, ReferenceDataObjectArray>();
            VocabularyArray = new Dictionary<string, AlfaVocabularyArray>();
            VocUpdateHistoryInfoArray = new Dictionary<string, AlfaVocUpdateHistoryInfoArray>();
            DesignTemplateOriginals = new Dictionary<string, AlfaDesignTemplateOriginals>();
            // A new stored type needs both a field above and an assignment here; a field left
            // unassigned stays null, and the first access to it through Instance throws
            // NullReferenceException.
            DataWorkbenchArray = new Dictionary<string, DataWorkbenchDefArray>();
        }
    }
}
