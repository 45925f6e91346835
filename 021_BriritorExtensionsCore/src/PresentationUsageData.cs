/*
 * Data shapes for navigation clustering. In PresentationUsageData, the ML.NET attributes hide the
 * raw IDs and the visited list, exposing only a combined SessionID as Label and a float vector as
 * Features. The remaining classes carry prediction output, cluster matches with their flows,
 * column/value match criteria and per-session PCA features.
 */
using Microsoft.ML.Data;
using AlfaCore;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Core
{
    [AlfaSourceCode(AlfaSourceCodeTranslationScan.All)]
    public class PresentationUsageData
    {
        [NoColumn]
        public String userSubSessionId { get; set; }
        [NoColumn]
        public String trackId { get; set; }
        [NoColumn]
        public List<String> lstVisitedPresentaion { get; set; }
        /// <summary>
        /// Computed on each read; for example, sub-session S1 and track T9 give S1-T9.
        /// </summary>
        [ColumnName("Label")]
        public String SessionID { get { return userSubSessionId + '-' + trackId;  } }
        [ColumnName("Features")]
        public float[] anarrColumns { get; set; }
    }

    public class ClusteringPrediction
    {
        [ColumnName("PredictedLabel")]
        public uint SelectedClusterId;
        [ColumnName("Score")]
        public float[] Distance;
        [ColumnName("SessionID")]
        public string SessionID;
    }

    public class CosineCluster
    {
        public String SessionID { get; set; }
        public uint SelectedClusterId { get; set; }
        public List<string> lstVisitedPres { get; set; }
        public double dConsineVal { get; set; }
    }

    public class DataSetRowDetails
    {
        public string ColumnName { get; set; }
        public string ColumnValue { get; set; }
    }

    public class PCAFeatureImportance
    {
        [ColumnName("SessionID")]
        public string SessionID;

        [ColumnName("PCAFeatures")]
        public float[] anarrColumns { get; set; }
    }
}
