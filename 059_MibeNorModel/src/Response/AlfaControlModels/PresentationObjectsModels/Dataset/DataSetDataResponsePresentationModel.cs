#region Using directives

using MibeNor.Model.Response.AlfaControlModels.Dataset;

using Newtonsoft.Json;

using System.ComponentModel;

#endregion  Using directives

namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Dataset
{
    /// <summary>
    /// Response part that carries a dataset model with its summary and counts. The counts default
    /// to -1, and with DefaultValue(-1) plus DefaultValueHandling.Ignore, a -1 is left out of the
    /// JSON entirely.
    /// </summary>
    public class DataSetDataResponsePresentationModel : ResponseModelPart
    {
        /// <summary>
        /// Dataset model to be filled with new data
        /// </summary>
        public PresentationDatasetModel DsModel { get; set; }

        /// <summary>
        /// Summary collection
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public object[] Summary { get; set; }

        /// <summary>
        /// Actual total count. -1 when not applicable
        /// </summary>
        /// <value>total count</value>
        [DefaultValue(-1)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int TotalCount { get; set; } = -1;

        /// <summary>
        /// Same rule as TotalCount: -1 is not serialized, while any other value, including 0, is
        /// written out.
        /// </summary>
        [DefaultValue(-1)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int GroupCount { get; set; } = -1;
    }
}
