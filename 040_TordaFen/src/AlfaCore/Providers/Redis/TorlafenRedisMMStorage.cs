/*
 * Builds one Redis-backed meta-model service per collection and exposes them as public read-only
 * fields, so other code reads and writes a collection by picking the matching field. The one
 * public constructor takes a single IRedisDatabase and passes that same instance, together with
 * META_MODEL_PREFIX, to every service it creates. All of these services therefore talk to one
 * database, and the prefix is shared across them. Nothing in the type changes after construction,
 * because every field is readonly.
 */
using FenriDor.Providers.Redis;
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore.DataWorkbench;
using AlfaCore.Events;
using AlfaCore.ReferenceData;
using StackExchange.Redis.Extensions.Core.Abstractions;

namespace AlfaCore.Providers.Redis
{
    /// <summary>
    /// Holds no logic of its own beyond construction. It is a container whose fields give typed
    /// access to each meta-model collection, and it is the object handed to the Redis meta-model
    /// providers.
    /// </summary>
    public class AlfaRedisMMStorage
    {
        /// <summary>
        /// The constructor passes this one prefix to every service it builds, so changing the value
        /// changes what all of them receive at once. Because it is a const, other assemblies that
        /// reference it copy the value in at their own compile time.
        /// </summary>
        public const string META_MODEL_PREFIX = "MetaModel_";

        #region "Properties"

        /// <summary>
        /// Fields are readonly, so they can be assigned only in the constructor. Code holding a
        /// reference to one of these services keeps the same instance for the lifetime of the
        /// storage object.
        /// </summary>
        public readonly AlfaRedisMMService<AlfaEnvOptions> EnvOptions;
        public readonly AlfaRedisMMService<AlfaMultiCultureManager> MultiCultureManager;

        /// <summary>
        /// Each field is its own AlfaRedisMMService instance, typed by the collection it serves.
        /// The generic argument fixes the value type that the service works with.
        /// </summary>
        public readonly AlfaRedisMMService<AlfaClassArray> ClassArray;
        public readonly AlfaRedisMMService<AlfaEnumArray> EnumArray;
        public readonly AlfaRedisMMService<AlfaPropertyGroupArray> PropertyGroupArray;

        /// <summary>
        /// Declaration order here has no effect on behaviour, because the constructor assigns each
        /// field independently and none of them reads another.
        /// </summary>
        public readonly AlfaRedisMMService<AlfaAppDefArray> ApplicationArray;
        public readonly AlfaRedisMMService<AlfaExplorerDefArray> ExplorerArray;
        public readonly AlfaRedisMMService<AlfaWorkSpaceDefArray> WorkSpaceArray;
        /// <summary>
        /// ViewArray, EditViewArray and CustomEditorArray share the type argument
        /// TorlafenViewDefArray, so the compiler accepts any of the three where another is meant.
        /// Callers must pick the field by purpose, because the type does not tell them apart.
        /// </summary>
        public readonly AlfaRedisMMService<AlfaViewDefArray> ViewArray;
        public readonly AlfaRedisMMService<AlfaViewDefArray> EditViewArray;
        public readonly AlfaRedisMMService<AlfaViewDefArray> CustomEditorArray;
        public readonly AlfaRedisMMService<AlfaClassSettingsArray> ClassSettingsArray;
        public readonly AlfaRedisMMService<AlfaPresentationDefArray> PresentationArray;
        public readonly AlfaRedisMMService<AlfaStateMonitorDefArray> MonitorArray;
        public readonly AlfaRedisMMService<AlfaXmlObjectArray> XmlObjectArray;
        public readonly AlfaRedisMMService<AlfaBFunctionArray> BusinessFunctionArray;
        public readonly AlfaRedisMMService<AlfaObjectViewDefArray> ObjectViewArray;
        public readonly AlfaRedisMMService<AlfaTextTemplateArray> TextTemplateArray;
        public readonly AlfaRedisMMService<AlfaIconGroupDefArray> IconGroupArray;
        public readonly AlfaRedisMMService<AlfaWizardDefArray> WizardArray;
        public readonly AlfaRedisMMService<AlfaViewSchemeArray> ViewSchemeArray;
        public readonly AlfaRedisMMService<AlfaSolutionManagerDefArray> SolutionManagerArray;

        public readonly AlfaRedisMMService<AlfaSelectorDefArray> SelectorArray;
        public readonly AlfaRedisMMService<DecisionTreeDefArray> DecisionTreeArray;
        public readonly AlfaRedisMMService<VisualizationItemArray> VisualizationItemArray;
        public readonly AlfaRedisMMService<AlfaGuiSchemeArray> GuiSchemeArray;
        /// <summary>
        /// WidgetArray is declared in this group but constructed in the constructor next to the
        /// view services. The two orders differ without consequence, since no assignment depends on
        /// another.
        /// </summary>
        public readonly AlfaRedisMMService<AlfaWidgetArray> WidgetArray;
        public readonly AlfaRedisMMService<AlfaConditionDefArray> ConditionArray;
        public readonly AlfaRedisMMService<AlfaActionDefArray> ActionArray;
        public readonly AlfaRedisMMService<AlfaDiagramArray> DiagramArray;
        public readonly AlfaRedisMMService<AlfaDiagramDescriptionArray> DiagramDefinitionArray;
        public readonly AlfaRedisMMService<AlfaIconArray> IconArray;
        public readonly AlfaRedisMMService<AlfaReportArray> ReportArray;
        public readonly AlfaRedisMMService<AlfaReportFolderArray> ReportFolderArray;
        public readonly AlfaRedisMMService<AlfaPublicationDefArray> PublicationArray;
        public readonly AlfaRedisMMService<AlfaWorkflowTemplateArray> WorkflowArray;
        public readonly AlfaRedisMMService<AEMF_EventTemplateArray> EventTemplateArray;
        public readonly AlfaRedisMMService<AlfaDbViewArray> DbViewArray;
        public readonly AlfaRedisMMService<ADIF_SchemeArray> ADIF_SchemeArray;
        public readonly AlfaRedisMMService<ReferenceDataObjectArray> ReferenceDataObjectArray;

        public readonly AlfaRedisMMService<AlfaVocabularyArray> VocabularyArray;
        public readonly AlfaRedisMMService<AlfaVocUpdateHistoryInfoArray> VocUpdateHistoryInfoArray;

        public readonly AlfaRedisMMService<AlfaDesignTemplateOriginals> DesignTemplateOriginals;

        public readonly AlfaRedisMMService<DataWorkbenchDefArray> DataWorkbenchArray;

        /// <summary>
        /// This is the same database instance that was handed to every service above. Callers that
        /// need Redis commands which the typed services do not offer can use this field and still
        /// reach the same database.
        /// </summary>
        public readonly IRedisDatabase RedisDatabase;

        #endregion

        #region "Methods: constructors"

        /// <summary>
        /// There is no null check on redisDatabase. Whatever is passed is stored as is and
        /// forwarded unchanged to every service created below.
        /// </summary>
        public AlfaRedisMMStorage(IRedisDatabase redisDatabase)
        {
            // Stored first only by position; the services receive the constructor parameter
            // directly, not this field, so moving this line would not change what they get.
            RedisDatabase = redisDatabase;

            // Every construction call below has the same shape: the shared database plus
            // META_MODEL_PREFIX. The services differ only in their type argument.
            EnvOptions = new AlfaRedisMMService<AlfaEnvOptions>(redisDatabase, META_MODEL_PREFIX);
            MultiCultureManager = new AlfaRedisMMService<AlfaMultiCultureManager>(redisDatabase, META_MODEL_PREFIX);

            ClassArray = new AlfaRedisMMService<AlfaClassArray>(redisDatabase, META_MODEL_PREFIX);
            EnumArray = new AlfaRedisMMService<AlfaEnumArray>(redisDatabase, META_MODEL_PREFIX);
            PropertyGroupArray = new AlfaRedisMMService<AlfaPropertyGroupArray>(redisDatabase, META_MODEL_PREFIX);

            ApplicationArray = new AlfaRedisMMService<AlfaAppDefArray>(redisDatabase, META_MODEL_PREFIX);
            ExplorerArray = new AlfaRedisMMService<AlfaExplorerDefArray>(redisDatabase, META_MODEL_PREFIX);
            WorkSpaceArray = new AlfaRedisMMService<AlfaWorkSpaceDefArray>(redisDatabase, META_MODEL_PREFIX);
            // These three services receive identical constructor arguments and the same type
            // argument. They are separate instances, but nothing passed here tells them apart.
            ViewArray = new AlfaRedisMMService<AlfaViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            EditViewArray = new AlfaRedisMMService<AlfaViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            CustomEditorArray = new AlfaRedisMMService<AlfaViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            // Placed among the view services, though its field is declared further down; the
            // position in this list is not significant.
            WidgetArray = new AlfaRedisMMService<AlfaWidgetArray>(redisDatabase, META_MODEL_PREFIX);
            ClassSettingsArray = new AlfaRedisMMService<AlfaClassSettingsArray>(redisDatabase, META_MODEL_PREFIX);
            PresentationArray = new AlfaRedisMMService<AlfaPresentationDefArray>(redisDatabase, META_MODEL_PREFIX);
            MonitorArray = new AlfaRedisMMService<AlfaStateMonitorDefArray>(redisDatabase, META_MODEL_PREFIX);
            XmlObjectArray = new AlfaRedisMMService<AlfaXmlObjectArray>(redisDatabase, META_MODEL_PREFIX);
            BusinessFunctionArray = new AlfaRedisMMService<AlfaBFunctionArray>(redisDatabase, META_MODEL_PREFIX);
            ObjectViewArray = new AlfaRedisMMService<AlfaObjectViewDefArray>(redisDatabase, META_MODEL_PREFIX);
            TextTemplateArray = new AlfaRedisMMService<AlfaTextTemplateArray>(redisDatabase, META_MODEL_PREFIX);
            IconGroupArray = new AlfaRedisMMService<AlfaIconGroupDefArray>(redisDatabase, META_MODEL_PREFIX);
            WizardArray = new AlfaRedisMMService<AlfaWizardDefArray>(redisDatabase, META_MODEL_PREFIX);
            ViewSchemeArray = new AlfaRedisMMService<AlfaViewSchemeArray>(redisDatabase, META_MODEL_PREFIX);
            SolutionManagerArray = new AlfaRedisMMService<AlfaSolutionManagerDefArray>(redisDatabase, META_MODEL_PREFIX);

            // The selector, decision-tree and visualization services follow the same pattern as
            // those above, sharing one database and one prefix.
            SelectorArray = new AlfaRedisMMService<AlfaSelectorDefArray>(redisDatabase, META_MODEL_PREFIX);
            DecisionTreeArray = new AlfaRedisMMService<DecisionTreeDefArray>(redisDatabase, META_MODEL_PREFIX);
            VisualizationItemArray = new AlfaRedisMMService<VisualizationItemArray>(redisDatabase, META_MODEL_PREFIX);
            GuiSchemeArray = new AlfaRedisMMService<AlfaGuiSchemeArray>(redisDatabase, META_MODEL_PREFIX);
            ConditionArray = new AlfaRedisMMService<AlfaConditionDefArray>(redisDatabase, META_MODEL_PREFIX);
            DiagramArray = new AlfaRedisMMService<AlfaDiagramArray>(redisDatabase, META_MODEL_PREFIX);
            DiagramDefinitionArray = new AlfaRedisMMService<AlfaDiagramDescriptionArray>(redisDatabase, META_MODEL_PREFIX);
            IconArray = new AlfaRedisMMService<AlfaIconArray>(redisDatabase, META_MODEL_PREFIX);
            ReportArray = new AlfaRedisMMService<AlfaReportArray>(redisDatabase, META_MODEL_PREFIX);
            ReportFolderArray = new AlfaRedisMMService<AlfaReportFolderArray>(redisDatabase, META_MODEL_PREFIX);
            PublicationArray = new AlfaRedisMMService<AlfaPublicationDefArray>(redisDatabase, META_MODEL_PREFIX);
            WorkflowArray = new AlfaRedisMMService<AlfaWorkflowTemplateArray>(redisDatabase, META_MODEL_PREFIX);
            EventTemplateArray = new AlfaRedisMMService<AEMF_EventTemplateArray>(redisDatabase, META_MODEL_PREFIX);
            DbViewArray = new AlfaRedisMMService<AlfaDbViewArray>(redisDatabase, META_MODEL_PREFIX);
            ADIF_SchemeArray = new AlfaRedisMMService<ADIF_SchemeArray>(redisDatabase, META_MODEL_PREFIX);
            ReferenceDataObjectArray = new AlfaRedisMMService<ReferenceDataObjectArray>(redisDatabase, META_MODEL_PREFIX);

            // The vocabulary and vocabulary-update-history services are created here with the same
            // database and prefix as the rest.
            VocabularyArray = new AlfaRedisMMService<AlfaVocabularyArray>(redisDatabase, META_MODEL_PREFIX);
            VocUpdateHistoryInfoArray = new AlfaRedisMMService<AlfaVocUpdateHistoryInfoArray>(redisDatabase, META_MODEL_PREFIX);

            DesignTemplateOriginals = new AlfaRedisMMService<AlfaDesignTemplateOriginals>(redisDatabase, META_MODEL_PREFIX);

            // This is the last assignment. Once the constructor returns, the readonly fields it
            // has set stay fixed for the lifetime of the object.
            DataWorkbenchArray = new AlfaRedisMMService<DataWorkbenchDefArray>(redisDatabase, META_MODEL_PREFIX);
        }

        #endregion

    }
}
