using QuanoLix;
using QuanoLix.Widgets;
using TordaFen.DataWorkbench;
using TordaFen.Events;
using TordaFen.ReferenceData;
using StackExchange.Redis.Extensions.Core.Abstractions;

namespace TordaFen.Providers.Redis
{
    /// <summary>
    /// Groups one cache service per kind of meta-model definition. Every service gets the same
    /// database handle and the same key prefix, so all of them work in one shared key space. This
    /// object only wires the services up and holds no other state.
    /// </summary>
    public class TorlafenRedisMMStorage
    {
        /// <summary>
        /// Common prefix handed to every service in the constructor. Because this is a public
        /// const, assemblies that read it get the value compiled in, so changing it means
        /// rebuilding them too. Entries already written under the old prefix are no longer
        /// addressed by these services.
        /// </summary>
        public const string META_MODEL_PREFIX = "MetaModel_";

        #region "Properties"

        public readonly TorlafenRedisMMService<TorlafenEnvOptions> EnvOptions;
        public readonly TorlafenRedisMMService<TorlafenMultiCultureManager> MultiCultureManager;

        public readonly TorlafenRedisMMService<TorlafenClassArray> ClassArray;
        public readonly TorlafenRedisMMService<TorlafenEnumArray> EnumArray;
        public readonly TorlafenRedisMMService<TorlafenPropertyGroupArray> PropertyGroupArray;

        public readonly TorlafenRedisMMService<TorlafenAppDefArray> ApplicationArray;
        public readonly TorlafenRedisMMService<TorlafenExplorerDefArray> ExplorerArray;
        public readonly TorlafenRedisMMService<TorlafenWorkSpaceDefArray> WorkSpaceArray;
        /// <summary>
        /// ViewArray, EditViewArray and CustomEditorArray share the type argument
        /// TorlafenViewDefArray, so the compiler accepts any of the three where another is meant.
        /// Callers must pick the field by purpose, because the type does not tell them apart.
        /// </summary>
        public readonly TorlafenRedisMMService<TorlafenViewDefArray> ViewArray;
        public readonly TorlafenRedisMMService<TorlafenViewDefArray> EditViewArray;
        public readonly TorlafenRedisMMService<TorlafenViewDefArray> CustomEditorArray;
        public readonly TorlafenRedisMMService<TorlafenClassSettingsArray> ClassSettingsArray;
        public readonly TorlafenRedisMMService<TorlafenPresentationDefArray> PresentationArray;
        public readonly TorlafenRedisMMService<TorlafenStateMonitorDefArray> MonitorArray;
        public readonly TorlafenRedisMMService<TorlafenXmlObjectArray> XmlObjectArray;
        public readonly TorlafenRedisMMService<TorlafenBFunctionArray> BusinessFunctionArray;
        public readonly TorlafenRedisMMService<TorlafenObjectViewDefArray> ObjectViewArray;
        public readonly TorlafenRedisMMService<TorlafenTextTemplateArray> TextTemplateArray;
        public readonly TorlafenRedisMMService<TorlafenIconGroupDefArray> IconGroupArray;
        public readonly TorlafenRedisMMService<TorlafenWizardDefArray> WizardArray;
        public readonly TorlafenRedisMMService<TorlafenViewSchemeArray> ViewSchemeArray;
        public readonly TorlafenRedisMMService<TorlafenSolutionManagerDefArray> SolutionManagerArray;

        public readonly TorlafenRedisMMService<TorlafenSelectorDefArray> SelectorArray;
        public readonly TorlafenRedisMMService<DecisionTreeDefArray> DecisionTreeArray;
        /// <summary>
        /// VisualizationItemArray, ADIF_SchemeArray and ReferenceDataObjectArray are named the same
        /// as their type arguments. Inside this class a bare use of such a name as a value refers
        /// to the field, while in type positions (the declarations and the new expressions) it
        /// still resolves to the type.
        /// </summary>
        public readonly TorlafenRedisMMService<VisualizationItemArray> VisualizationItemArray;
        public readonly TorlafenRedisMMService<TorlafenGuiSchemeArray> GuiSchemeArray;
        public readonly TorlafenRedisMMService<TorlafenWidgetArray> WidgetArray;
        public readonly TorlafenRedisMMService<TorlafenConditionDefArray> ConditionArray;
        public readonly TorlafenRedisMMService<TorlafenActionDefArray> ActionArray;
        public readonly TorlafenRedisMMService<TorlafenDiagramArray> DiagramArray;
        public readonly TorlafenRedisMMService<TorlafenDiagramDescriptionArray> DiagramDefinitionArray;
        public readonly TorlafenRedisMMService<TorlafenIconArray> IconArray;
        public readonly TorlafenRedisMMService<TorlafenReportArray> ReportArray;
        public readonly TorlafenRedisMMService<TorlafenReportFolderArray> ReportFolderArray;
        public readonly TorlafenRedisMMService<TorlafenPublicationDefArray> PublicationArray;
        public readonly TorlafenRedisMMService<TorlafenWorkflowTemplateArray> WorkflowArray;
        public readonly TorlafenRedisMMService<AEMF_EventTemplateArray> EventTemplateArray;
        public readonly TorlafenRedisMMService<TorlafenDbViewArray> DbViewArray;
        public readonly TorlafenRedisMMService<ADIF_SchemeArray> ADIF_SchemeArray;
        public readonly TorlafenRedisMMService<ReferenceDataObjectArray> ReferenceDataObjectArray;

        public readonly TorlafenRedisMMService<TorlafenVocabularyArray> VocabularyArray;
        public readonly TorlafenRedisMMService<TorlafenVocUpdateHistoryInfoArray> VocUpdateHistoryInfoArray;

        public readonly TorlafenRedisMMService<TorlafenDesignTemplateOriginals> DesignTemplateOriginals;

        public readonly TorlafenRedisMMService<DataWorkbenchDefArray> DataWorkbenchArray;

        /// <summary>
        /// This is the same handle that every service below receives. It is exposed for commands
        /// the typed services do not cover. This class applies no META_MODEL_PREFIX to keys used on
        /// it directly.
        /// </summary>
        public readonly IRedisDatabase RedisDatabase;

        #endregion

        #region "Methods: constructors"

        /// <summary>
        /// Builds every service eagerly from one database handle, with no lazy creation, so the
        /// whole set exists as soon as the storage does. The services take only the handle and the
        /// prefix and do not refer to one another. The order below therefore carries no meaning;
        /// WidgetArray, for one, is built away from where it is declared.
        /// </summary>
        public TorlafenRedisMMStorage(IRedisDatabase redisDatabase)
        {
            RedisDatabase = redisDatabase;

            EnvOptions = new TorlafenRedisMMService<TorlafenEnvOptions>(redisDatabase, META_MODEL_PREFIX);
            MultiCultureManager = new TorlafenRedisMMService<TorlafenMultiCultureManager>(redisDatabase, META_MODEL_PREFIX);

            ClassArray = new TorlafenRedisMMService<TorlafenClassArray>(redisDatabase, META_MODEL_PREFIX);
            EnumArray = new TorlafenRedisMMService<TorlafenEnumArray>(redisDatabase, META_MODEL_PREFIX);
            PropertyGroupArray = new TorlafenRedisMMService<TorlafenPropertyGroupArray>(redisDatabase, META_MODEL_PREFIX);

            ApplicationArray = new TorlafenRedisMMService<TorlafenAppDefArray>(redisDatabase, META_MODEL_PREFIX);
            ExplorerArray = new TorlafenRedisMMService<TorlafenExplorerDefArray>(redisDatabase, META_MODEL_PREFIX);
            WorkSpaceArray = new TorlafenRedisMMService<TorlafenWorkSpaceDefArray>(redisDatabase, META_MODEL_PREFIX);
            ViewArray = new TorlafenRedisMMService<TorlafenViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            EditViewArray = new TorlafenRedisMMService<TorlafenViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            CustomEditorArray = new TorlafenRedisMMService<TorlafenViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            WidgetArray = new TorlafenRedisMMService<TorlafenWidgetArray>(redisDatabase, META_MODEL_PREFIX);
            ClassSettingsArray = new TorlafenRedisMMService<TorlafenClassSettingsArray>(redisDatabase, META_MODEL_PREFIX);
            PresentationArray = new TorlafenRedisMMService<TorlafenPresentationDefArray>(redisDatabase, META_MODEL_PREFIX);
            MonitorArray = new TorlafenRedisMMService<TorlafenStateMonitorDefArray>(redisDatabase, META_MODEL_PREFIX);
            XmlObjectArray = new TorlafenRedisMMService<TorlafenXmlObjectArray>(redisDatabase, META_MODEL_PREFIX);
            BusinessFunctionArray = new TorlafenRedisMMService<TorlafenBFunctionArray>(redisDatabase, META_MODEL_PREFIX);
            ObjectViewArray = new TorlafenRedisMMService<TorlafenObjectViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            TextTemplateArray = new TorlafenRedisMMService<TorlafenTextTemplateArray>(redisDatabase, META_MODEL_PREFIX);
            IconGroupArray = new TorlafenRedisMMService<TorlafenIconGroupDefArray>(redisDatabase, META_MODEL_PREFIX);
            WizardArray = new TorlafenRedisMMService<TorlafenWizardDefArray>(redisDatabase, META_MODEL_PREFIX);
            ViewSchemeArray = new TorlafenRedisMMService<TorlafenViewSchemeArray>(redisDatabase, META_MODEL_PREFIX);
            SolutionManagerArray = new TorlafenRedisMMService<TorlafenSolutionManagerDefArray>(redisDatabase, META_MODEL_PREFIX);

            SelectorArray = new TorlafenRedisMMService<TorlafenSelectorDefArray>(redisDatabase, META_MODEL_PREFIX);
            DecisionTreeArray = new TorlafenRedisMMService<DecisionTreeDefArray>(redisDatabase, META_MODEL_PREFIX);
            VisualizationItemArray = new TorlafenRedisMMService<VisualizationItemArray>(redisDatabase, META_MODEL_PREFIX);
            GuiSchemeArray = new TorlafenRedisMMService<TorlafenGuiSchemeArray>(redisDatabase, META_MODEL_PREFIX);
            ConditionArray = new TorlafenRedisMMService<TorlafenConditionDefArray>(redisDatabase, META_MODEL_PREFIX);
            DiagramArray = new TorlafenRedisMMService<TorlafenDiagramArray>(redisDatabase, META_MODEL_PREFIX);
            DiagramDefinitionArray = new TorlafenRedisMMService<TorlafenDiagramDescriptionArray>(redisDatabase, META_MODEL_PREFIX);
            IconArray = new TorlafenRedisMMService<TorlafenIconArray>(redisDatabase, META_MODEL_PREFIX);
            ReportArray = new TorlafenRedisMMService<TorlafenReportArray>(redisDatabase, META_MODEL_PREFIX);
            ReportFolderArray = new TorlafenRedisMMService<TorlafenReportFolderArray>(redisDatabase, META_MODEL_PREFIX);
            PublicationArray = new TorlafenRedisMMService<TorlafenPublicationDefArray>(redisDatabase, META_MODEL_PREFIX);
            WorkflowArray = new TorlafenRedisMMService<TorlafenWorkflowTemplateArray>(redisDatabase, META_MODEL_PREFIX);
            EventTemplateArray = new TorlafenRedisMMService<AEMF_EventTemplateArray>(redisDatabase, META_MODEL_PREFIX);
            DbViewArray = new TorlafenRedisMMService<TorlafenDbViewArray>(redisDatabase, META_MODEL_PREFIX);
            ADIF_SchemeArray = new TorlafenRedisMMService<ADIF_SchemeArray>(redisDatabase, META_MODEL_PREFIX);
            ReferenceDataObjectArray = new TorlafenRedisMMService<ReferenceDataObjectArray>(redisDatabase, META_MODEL_PREFIX);

            VocabularyArray = new TorlafenRedisMMService<TorlafenVocabularyArray>(redisDatabase, META_MODEL_PREFIX);
            VocUpdateHistoryInfoArray = new TorlafenRedisMMService<TorlafenVocUpdateHistoryInfoArray>(redisDatabase, META_MODEL_PREFIX);

            DesignTemplateOriginals = new TorlafenRedisMMService<TorlafenDesignTemplateOriginals>(redisDatabase, META_MODEL_PREFIX);

            DataWorkbenchArray = new TorlafenRedisMMService<DataWorkbenchDefArray>(redisDatabase, META_MODEL_PREFIX);
        }

        #endregion

    }
}
