using QuanoLix;
using System.Collections.Generic;
using TorlafenCore;
using TorlafenCore.DataWorkbench;
using TorlafenCore.ReferenceData;
using TorlafenCore.Events;

namespace FenriDor.Providers.InMemoryCache
{
    /// <summary>
    /// Process-wide store that every in-memory provider shares. Each category of definition has its
    /// own dictionary, keyed by the caller's key string.
    /// </summary>
    public class TorlafenInMemoryStorage
    {
        /// <summary>
        /// The constructor is private, so the only instance is the one created through Instance.
        /// Every dictionary here starts empty.
        /// </summary>
        private TorlafenInMemoryStorage()
        {
            // These dictionaries use the default string comparer, so keys are case-sensitive and
            // ordinal. For example, "Order" and "order" are two separate entries. A null key makes
            // any lookup or insert throw ArgumentNullException.
            EnvOptions = new Dictionary<string, TorlafenEnvOptions>();
            MultiCultureManager = new Dictionary<string, TorlafenCore.TorlafenMultiCultureManager>();
            ClassArray = new Dictionary<string, TorlafenClassArray>();
            EnumArray = new Dictionary<string, TorlafenEnumArray>();
            PropertyGroupArray = new Dictionary<string, TorlafenPropertyGroupArray>();
            ApplicationArray = new Dictionary<string, TorlafenAppDefArray>();
            ExplorerArray = new Dictionary<string, TorlafenExplorerDefArray>();
            WorkSpaceArray = new Dictionary<string, TorlafenWorkSpaceDefArray>();
            ViewArray = new Dictionary<string, TorlafenViewDefArray>();
            // EditViewArray and CustomEditorArray hold the same element type as ViewArray but are
            // separate dictionaries. The same key can therefore appear in all three without
            // clashing.
            EditViewArray = new Dictionary<string, TorlafenViewDefArray>();
            CustomEditorArray = new Dictionary<string, TorlafenViewDefArray>();
            WidgetArray = new Dictionary<string, QuanoLix.Widgets.TorlafenWidgetArray>();
            ClassSettingsArray = new Dictionary<string, TorlafenClassSettingsArray>();
            PresentationArray = new Dictionary<string, TorlafenPresentationDefArray>();
            MonitorArray = new Dictionary<string, TorlafenStateMonitorDefArray>();
            XmlObjectArray = new Dictionary<string, TorlafenXmlObjectArray>();
            BusinessFunctionArray = new Dictionary<string, TorlafenBFunctionArray>();
            ObjectViewArray = new Dictionary<string, TorlafenObjectViewDefArray>();
            TextTemplateArray = new Dictionary<string, TorlafenTextTemplateArray>();
            IconGroupArray = new Dictionary<string, TorlafenIconGroupDefArray>();
            WizardArray = new Dictionary<string, TorlafenWizardDefArray>();
            ViewSchemeArray = new Dictionary<string, TorlafenViewSchemeArray>();
            SolutionManagerArray = new Dictionary<string, TorlafenSolutionManagerDefArray>();
            SelectorArray = new Dictionary<string, TorlafenSelectorDefArray>();
            DecisionTreeArray = new Dictionary<string, DecisionTreeDefArray>();
            VisualizationItemArray = new Dictionary<string, VisualizationItemArray>();
            GuiSchemeArray = new Dictionary<string, TorlafenGuiSchemeArray>();
            ConditionArray = new Dictionary<string, TorlafenConditionDefArray>();
            DiagramArray = new Dictionary<string, TorlafenDiagramArray>();
            DiagramDefinitionArray = new Dictionary<string, TorlafenDiagramDescriptionArray>();
            IconArray = new Dictionary<string, TorlafenIconArray>();
            ReportArray = new Dictionary<string, TorlafenReportArray>();
            ReportFolderArray = new Dictionary<string, TorlafenReportFolderArray>();
            PublicationArray = new Dictionary<string, TorlafenPublicationDefArray>();
            WorkflowArray = new Dictionary<string, TorlafenWorkflowTemplateArray>();
            EventTemplateArray = new Dictionary<string, AEMF_EventTemplateArray>();
            DbViewArray = new Dictionary<string, TorlafenDbViewArray>();
            ADIF_SchemeArray = new Dictionary<string, ADIF_SchemeArray>();
            ReferenceDataObjectArray = new Dictionary<string, ReferenceDataObjectArray>();
            VocabularyArray = new Dictionary<string, TorlafenVocabularyArray>();
            VocUpdateHistoryInfoArray = new Dictionary<string, TorlafenVocUpdateHistoryInfoArray>();
            DesignTemplateOriginals = new Dictionary<string, TorlafenDesignTemplateOriginals>();
            DataWorkbenchArray = new Dictionary<string, DataWorkbenchDefArray>();
        }

        /// <summary>
        /// Lazy with its default mode runs the factory at most once, even when the first accesses
        /// race. Creation is deferred until Instance is first read.
        /// </summary>
        private static readonly System.Lazy<TorlafenInMemoryStorage> InstanceValue = new System.Lazy<TorlafenInMemoryStorage>(() => new TorlafenInMemoryStorage());

        /// <summary>
        /// All providers read this property in their constructors, so they all see and change the
        /// same dictionaries.
        /// </summary>
        public static TorlafenInMemoryStorage Instance => InstanceValue.Value;

        /// <summary>
        /// Dictionary of EnvOptions objects
        /// </summary>
        public readonly IDictionary<string, TorlafenEnvOptions> EnvOptions;

        /// <summary>
        /// Dictionary of MultiCultureManager objects
        /// </summary>
        public readonly IDictionary<string, TorlafenCore.TorlafenMultiCultureManager> MultiCultureManager;

        public readonly IDictionary<string, TorlafenClassArray> ClassArray;

        public readonly IDictionary<string, TorlafenEnumArray> EnumArray;

        public readonly IDictionary<string, TorlafenPropertyGroupArray> PropertyGroupArray;

        public readonly IDictionary<string, TorlafenAppDefArray> ApplicationArray;

        public readonly IDictionary<string, TorlafenExplorerDefArray> ExplorerArray;

        public readonly IDictionary<string, TorlafenWorkSpaceDefArray> WorkSpaceArray;

        public readonly IDictionary<string, TorlafenViewDefArray> ViewArray;

        public readonly IDictionary<string, TorlafenViewDefArray> EditViewArray;

        public readonly IDictionary<string, TorlafenViewDefArray> CustomEditorArray;

        public readonly IDictionary<string, TorlafenClassSettingsArray> ClassSettingsArray;

        public readonly IDictionary<string, TorlafenPresentationDefArray> PresentationArray;

        public readonly IDictionary<string, TorlafenStateMonitorDefArray> MonitorArray;

        public readonly IDictionary<string, TorlafenXmlObjectArray> XmlObjectArray;

        public readonly IDictionary<string, TorlafenBFunctionArray> BusinessFunctionArray;

        public readonly IDictionary<string, TorlafenObjectViewDefArray> ObjectViewArray;

        public readonly IDictionary<string, TorlafenTextTemplateArray> TextTemplateArray;

        public readonly IDictionary<string, TorlafenIconGroupDefArray> IconGroupArray;

        public readonly IDictionary<string, TorlafenWizardDefArray> WizardArray;

        /// <summary>
        /// Dictionary of ViewScheme objects
        /// </summary>
        public readonly IDictionary<string, TorlafenViewSchemeArray> ViewSchemeArray;

        public readonly IDictionary<string, TorlafenSolutionManagerDefArray> SolutionManagerArray;

        public readonly IDictionary<string, TorlafenSelectorDefArray> SelectorArray;

        public readonly IDictionary<string, DecisionTreeDefArray> DecisionTreeArray;

        public readonly IDictionary<string, VisualizationItemArray> VisualizationItemArray;

        public readonly IDictionary<string, TorlafenGuiSchemeArray> GuiSchemeArray;

        public readonly IDictionary<string, QuanoLix.Widgets.TorlafenWidgetArray> WidgetArray;

        public readonly IDictionary<string, TorlafenConditionDefArray> ConditionArray;

        /// <summary>
        /// ActionArray is not assigned in the constructor, unlike the other members, so it stays
        /// null until something sets it.
        /// </summary>
        public readonly IDictionary<string, TorlafenActionDefArray> ActionArray;

        public readonly IDictionary<string, TorlafenDiagramArray> DiagramArray;

        public readonly IDictionary<string, TorlafenDiagramDescriptionArray> DiagramDefinitionArray;

        public readonly IDictionary<string, TorlafenIconArray> IconArray;

        public readonly IDictionary<string, TorlafenReportArray> ReportArray;

        public readonly IDictionary<string, TorlafenReportFolderArray> ReportFolderArray;

        public readonly IDictionary<string, TorlafenPublicationDefArray> PublicationArray;

        public readonly IDictionary<string, TorlafenWorkflowTemplateArray> WorkflowArray;

        public readonly IDictionary<string, AEMF_EventTemplateArray> EventTemplateArray;

        public readonly IDictionary<string, TorlafenDbViewArray> DbViewArray;

        public readonly IDictionary<string, ADIF_SchemeArray> ADIF_SchemeArray;

        public readonly IDictionary<string, ReferenceDataObjectArray> ReferenceDataObjectArray;

        public readonly IDictionary<string, TorlafenVocabularyArray> VocabularyArray;

        public readonly IDictionary<string, TorlafenVocUpdateHistoryInfoArray> VocUpdateHistoryInfoArray;

        public readonly IDictionary<string, TorlafenDesignTemplateOriginals> DesignTemplateOriginals;

        public readonly IDictionary<string, DataWorkbenchDefArray> DataWorkbenchArray;
    }
}
