namespace MibeNor.Model.Configuration
{
    /// <summary>
    /// When a feature flag in this class has a value:
    /// 1. false - features are turned off and standard code-path is to be taken.
    /// 2. true - the feature code is enabled and an alternative code path will be taken (which for the current version is still considered experimental and not further (engineering/QA support) promotion and optimizations)
    /// </summary>
    public class BriritorRuntimeOptionsExperimentalFeatures
    {
        /// <summary>
        /// Shared static instance holding the property defaults. It is a mutable field, so changes
        /// to it affect every reader.
        /// </summary>
        public static BriritorRuntimeOptionsExperimentalFeatures Default = new BriritorRuntimeOptionsExperimentalFeatures();

        /// <summary>
        /// This option controls how many instances of DWB should be preloaded (one on the first execution)
        /// </summary>
        public bool PreloadDWBInstancesIfUsedInDataShaping { get; set; } = true;
        /// <summary>
        /// Gets or sets a value whether the Hierarchical DataWorkbench should check if there are with the instance has sub-levels
        /// </summary>
        public bool CheckHierarchicalDataWorkbenchHasSublevels { get; set; } = true;
        /// <summary>
        /// This option controls in what way CECs produce batches of step-up and step-dow sequences to precalculate the levered UserRole-OpObject group pairs of the TARGET instances.
        /// </summary>
        public LocalRightsRulesBatchExecutionMode LocalRightsRulesBatchExecution { get; set; } = LocalRightsRulesBatchExecutionMode.Full;
        /// <summary>
        /// This option allows to specify the execution strategy for the rendering of <see cref="MibeNor.Model.Response.AlfaControlModels.Image.PictureColumnControlItem" /> elements
        /// </summary>
        public PictureContentItemsRenderingMode PictureContentItemsRendering { get; set; }
        /// <summary>
        /// Defines the strategy for loading DWB Dataset instances on its old implementation
        /// </summary>
        public LoadDataWorkbenchDataSetExecutionMode LoadDataWorkbenchDataSetExecution { get; set; }

        /// <summary>
        /// The property initializer selects Full rather than Disabled, which is 0.
        /// </summary>
        public enum LocalRightsRulesBatchExecutionMode
        {
            Disabled,
            /// <summary>
            /// Batch of step-downs or step-ups are processed, but none of source/target sets is precalculated
            /// </summary>
            Simple,
            /// <summary>
            /// Simple batch processing + precalculation/usage of Source + Target sets of Localized right
            /// </summary>
            Full,
        }
        /// <summary>
        /// The property has no initializer, so Immediate, the 0 value, is the default.
        /// </summary>
        public enum PictureContentItemsRenderingMode
        {
            /// <summary>
            /// Data response model amended with absolute image URLs of the PictureColumnControlItem column models.
            /// This is the current default implementation in production code.
            /// </summary>
            Immediate,
            /// <summary>
            /// Provides image URLs data through a separate non-blocking request to the client from a web page handler
            /// </summary>
            Deferred,
            NestedContentisState = 2,
            Enabled = 3,
        }
        /// <summary>
        /// The property has no initializer, so AQL, the 0 value, is the default.
        /// </summary>
        public enum LoadDataWorkbenchDataSetExecutionMode
        {
            /// <summary>
            /// AQL-based implementation of DWB dataset using DataWorkbench aql functions to retrieve recordsets with nested joins
            /// </summary>
            AQL,
            /// <summary>
            /// Native SQL functions for loading DataWorkbench Dataset using native *_load SQL functions instead of Aql processing functions
            /// </summary>
            NativeSQL_Functions,
            /// <summary>
            /// Native SQL functions for loading DataWorkbench Dataset using native materialized views retrieving joined desired attributes instead of AQL processing.
            /// </summary>
            NativeSQL_Views,
            ByExpression = 3,
            ByDatabase = 4,
        }
    }
}
