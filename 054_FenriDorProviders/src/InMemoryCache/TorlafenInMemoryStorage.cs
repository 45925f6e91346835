/*
 * Holds the in-memory meta-model collections as one shared object. A private constructor plus a
 * Lazy-backed static Instance ensure there is a single AlfaInMemoryStorage, and each provider
 * fetches it in its constructor. Each public field is a readonly string-keyed dictionary for one
 * kind of meta-model array, created empty in the constructor. The readonly modifier fixes only the
 * dictionary reference, so callers still add, replace and remove entries freely. Because the
 * providers share these dictionaries directly, anything one provider writes is at once visible to
 * all others, and nothing in this class ever clears them.
 */
using QuanoLix;
using System.Collections.Generic;
using AlfaCore;
using AlfaCore.DataWorkbench;
using AlfaCore.ReferenceData;
using AlfaCore.Events;

namespace FenriDor.Providers.InMemoryCache
{
    public class AlfaInMemoryStorage
    {
        /// <summary>
        /// The constructor is private so that Instance is the only way to obtain storage; a second
        /// instance would give providers disjoint data.
        /// </summary>
        private AlfaInMemoryStorage()
        {
            // The dictionaries use the default string comparer, so keys are ordinal and
            // case-sensitive: "Order" and "order" are separate entries.
            EnvOptions = new Dictionary<string, AlfaEnvOptions>();
            MultiCultureManager = new Dictionary<string, AlfaCore.AlfaMultiCultureManager>();
            ClassArray = new Dictionary<string, AlfaClassArray>();
            EnumArray = new Dictionary<string, AlfaEnumArray>();
            PropertyGroupArray = new Dictionary<string, AlfaPropertyGroupArray>();
            ApplicationArray = new Dictionary<string, AlfaAppDefArray>();
            ExplorerArray = new Dictionary<string, AlfaExplorerDefArray>();
            WorkSpaceArray = new Dictionary<string, AlfaWorkSpaceDefArray>();
            ViewArray = new Dictionary<string, AlfaViewDefArray>();
            EditViewArray = new Dictionary<string, AlfaViewDefArray>();
            CustomEditorArray = new Dictionary<string, AlfaViewDefArray>();
            WidgetArray = new Dictionary<string, QuanoLix.Widgets.AlfaWidgetArray>();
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
            DataWorkbenchArray = new Dictionary<string, DataWorkbenchDefArray>();
        }

        /// <summary>
        /// A Lazy&lt;T&gt; built with this constructor uses thread-safe execution-and-publication
        /// mode, so several concurrent first calls to Instance still run the constructor only once.
        /// </summary>
        private static readonly System.Lazy<AlfaInMemoryStorage> InstanceValue = new System.Lazy<AlfaInMemoryStorage>(() => new AlfaInMemoryStorage());

        /// <summary>
        /// The first read of Instance builds the storage, and every later read returns that same
        /// object.
        /// </summary>
        public static AlfaInMemoryStorage Instance => InstanceValue.Value;

        /// <summary>
        /// Dictionary of EnvOptions objects
        /// </summary>
        public readonly IDictionary<string, AlfaEnvOptions> EnvOptions;

        /// <summary>
        /// Dictionary of MultiCultureManager objects
        /// </summary>
        public readonly IDictionary<string, AlfaCore.AlfaMultiCultureManager> MultiCultureManager;

        /// <summary>
        /// Written by the ClassModel provider for values of type AlfaClassArray and read by it for
        /// defType "Class".
        /// </summary>
        public readonly IDictionary<string, AlfaClassArray> ClassArray;

        /// <summary>
        /// Shares the ClassModel content with ClassArray and PropertyGroupArray, and that
        /// provider's delete checks this dictionary second.
        /// </summary>
        public readonly IDictionary<string, AlfaEnumArray> EnumArray;

        /// <summary>
        /// Checked last by the ClassModel provider's delete, so a key that is also present in
        /// ClassArray or EnumArray is removed there first.
        /// </summary>
        public readonly IDictionary<string, AlfaPropertyGroupArray> PropertyGroupArray;

        public readonly IDictionary<string, AlfaAppDefArray> ApplicationArray;

        public readonly IDictionary<string, AlfaExplorerDefArray> ExplorerArray;

        public readonly IDictionary<string, AlfaWorkSpaceDefArray> WorkSpaceArray;

        /// <summary>
        /// ViewArray, EditViewArray and CustomEditorArray hold the same value type but are separate
        /// dictionaries, so one key can map to a different object in each.
        /// </summary>
        public readonly IDictionary<string, AlfaViewDefArray> ViewArray;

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

        /// <summary>
        /// Dictionary of ViewScheme objects
        /// </summary>
        public readonly IDictionary<string, AlfaViewSchemeArray> ViewSchemeArray;

        public readonly IDictionary<string, AlfaSolutionManagerDefArray> SolutionManagerArray;

        public readonly IDictionary<string, AlfaSelectorDefArray> SelectorArray;

        public readonly IDictionary<string, DecisionTreeDefArray> DecisionTreeArray;

        public readonly IDictionary<string, VisualizationItemArray> VisualizationItemArray;

        public readonly IDictionary<string, AlfaGuiSchemeArray> GuiSchemeArray;

        public readonly IDictionary<string, QuanoLix.Widgets.AlfaWidgetArray> WidgetArray;

        public readonly IDictionary<string, AlfaConditionDefArray> ConditionArray;

        public readonly IDictionary<string, AlfaActionDefArray> ActionArray;

        /// <summary>
        /// Read by AlfaInMemoryDiagramsProvider for defType "Diagram" and checked first by its
        /// delete.
        /// </summary>
        public readonly IDictionary<string, AlfaDiagramArray> DiagramArray;

        /// <summary>
        /// Holds AlfaDiagramDescriptionArray values, which the Diagrams provider reads for defType
        /// "DiagramDefinition".
        /// </summary>
        public readonly IDictionary<string, AlfaDiagramDescriptionArray> DiagramDefinitionArray;

        /// <summary>
        /// The Icons provider can store null values here through UpdateAsync, so a present key does
        /// not guarantee a non-null entry.
        /// </summary>
        public readonly IDictionary<string, AlfaIconArray> IconArray;

        public readonly IDictionary<string, AlfaReportArray> ReportArray;

        public readonly IDictionary<string, AlfaReportFolderArray> ReportFolderArray;

        public readonly IDictionary<string, AlfaPublicationDefArray> PublicationArray;

        public readonly IDictionary<string, AlfaWorkflowTemplateArray> WorkflowArray;

        /// <summary>
        /// Used by the AEMF_Templates provider, which reads it for defType "EventTemplate".
        /// </summary>
        public readonly IDictionary<string, AEMF_EventTemplateArray> EventTemplateArray;

        /// <summary>
        /// Used by the DbExtensions provider, where retrieval requires defType "DbView".
        /// </summary>
        public readonly IDictionary<string, AlfaDbViewArray> DbViewArray;

        /// <summary>
        /// Used by AlfaInMemoryADIFSchemesProvider for defType "ADIFScheme".
        /// </summary>
        public readonly IDictionary<string, ADIF_SchemeArray> ADIF_SchemeArray;

        public readonly IDictionary<string, ReferenceDataObjectArray> ReferenceDataObjectArray;

        public readonly IDictionary<string, AlfaVocabularyArray> VocabularyArray;

        public readonly IDictionary<string, AlfaVocUpdateHistoryInfoArray> VocUpdateHistoryInfoArray;

        public readonly IDictionary<string, AlfaDesignTemplateOriginals> DesignTemplateOriginals;

        /// <summary>
        /// Used by AlfaInMemoryDataWorkbenchesProvider for defType "DataWorkbench".
        /// </summary>
        public readonly IDictionary<string, DataWorkbenchDefArray> DataWorkbenchArray;
    }
}
