#region Using directives

using Newtonsoft.Json;

#endregion Using directives

namespace MibeNor.Model.Configuration.DataSetConfiguration
{
    /// <summary>
    /// This class is used to configure the visualization behavior of the Briritor Runtime Dataset Control, Data Workbench and Application view datasets. These settings are used to configure NULL-valued settings in the datasets loaded into the Briritor Runtime
    /// by including a nullable value of this class into the resulting BriritorRuntimeOptions type configuration. The NULL settings in DataSetVisualizationConfigurationOptions type are inherited from the respective values of the Static version of itself.
    /// </summary>
    public class DataSetVisualizationConfigurationOptions
    {
        /// <summary>
        /// Fallback values used wherever a dataset setting is null: OnDemand, Standard rows,
        /// Virtual scrolling, page size 40. The instance is shared, so mutating it changes the
        /// fallbacks for every dataset.
        /// </summary>
        [JsonIgnore]
	    private static DataSetVisualizationConfigurationOptions _default = new DataSetVisualizationConfigurationOptions()
	    {
            DefaultDataProvidingMode    = DataFeedMode.OnDemand     ,
            RenderingModeForRows        = RowRenderingMode.Standard ,
            ScrollingMode 				= DataScrollingMode.Virtual ,
            ScrollingPageSizeForFlatDataSets = StaticScrollingPageSizeForFlatDataSets
        };

		/// <summary>
		/// Static default loading mode - used in AQL-based or old processing mode
		/// </summary>
		private const DataFeedMode StaticDataFeedMode = DataFeedMode.OnDemand;
		/// <summary>
		/// Static default scrolling mode - used in AQL-based or old processing mode
		/// </summary>
		private const DataScrollingMode StaticDataScrollingMode = DataScrollingMode.Virtual;
        /// <summary>
        /// Static default page size for flat datasets
        /// </summary>
        private const int StaticScrollingPageSizeForFlatDataSets = 40;
		/// <summary>
		/// Static default rendering mode for rows
		/// </summary>
		private const RowRenderingMode StaticRowRenderingMode = RowRenderingMode.Standard;

        /// <summary>
        /// Pre-defined default values for the configuration. Nulls are not allowed here. This object's properties
        /// are used as defaults in places when the null property values are discovered.
        /// </summary>
        [JsonIgnore]
		public static DataSetVisualizationConfigurationOptions Default => _default;

		/// <summary>
		/// This option describes whether UI processing should default to the native SQL-based DWB data source processing (both load and save), and flat dataset native AQL specific load optimization.
		/// </summary>
		public bool UseSeparateImplementationForFlatDataSets { get; set; } = true;

        /// <summary>
        /// Default value for data providing model. Only Immediate works with LoadDataWorkbenchDataSetExecutionMode = AQL. This option controls the data load strategy when the control is first initialized as the UI is being built
        /// </summary>
        public DataFeedMode? DefaultDataProvidingMode { get; set; }
        /// <summary>
        /// Scrolling mode settings when rendering rows. Only Standard works with LoadDataWorkbenchDataSetExecutionMode = AQL
        /// </summary>
        public RowRenderingMode? RenderingModeForRows { get; set; }
		/// <summary>
		/// Reserved for future compatibility
		/// When data provider mode is OnDemand, client using Virtual or Infinite scrolling will load the first PageSize number of records and load the rest on demand. With Virtual mode the content row height is set to virtual and navigation is smooth.
		/// </summary>
		public DataScrollingMode? ScrollingMode { get; set; }
        /// <summary>
        /// Page size used for flat datasets
        /// </summary>
        public int? ScrollingPageSizeForFlatDataSets { get; set; }
		/// <summary>
		/// Possibly obsolete but still reserved for the future. 
		/// Determines whether rows are not processed in parallel
		/// </summary>
		public bool DisableParallelProcessingRows { get; set; }
    }
}
