/*
 * Exposes typed properties over a string-keyed dictionary of report settings, each property
 * reading and writing the entry of the same name. Reference-typed getters yield null for a value
 * of another type. The int and bool getters cast directly, so they throw if the value is null or
 * of another type. The dictionary indexer throws for any getter whose key has never been stored.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace ITPlan.CustomReportHandlers.DevExpress
{
    public class DevExpressSettingsAdapter : Dictionary<string, object>
    {
        public string DataSourceType
        {
            // The indexer throws when the key has not been stored, so set this before reading it.
            get { return this["DataSourceType"] as string; }
            set { this["DataSourceType"] = value; }
        }

        /// <summary>
        /// Expected values of DataSourceType.
        /// </summary>
        public const string DataSourceTypeRaw = "raw";

        public const string DataSourceTypeCube = "cube";

        public  string SuggestedReportCaption
        {
            get { return this["SuggestedReportCaption"] as string; }
            set { this["SuggestedReportCaption"] = value; }
        }

        public string SerializedLayout
        {
            get { return this["SerializedLayout"] as string; }
            set { this["SerializedLayout"] = value; }
        }

        public string[] VisibleItems
        {
            get { return this["VisibleItems"] as string[]; }
            set { this["VisibleItems"] = value; }
        }
        public int ChartHeight
        {
            get { return (int)this["ChartHeight"]; }
            set { this["ChartHeight"] = value; }
        }

        public int ChartTypeIndex
        {
            get { return (int) this["ChartTypeIndex"]; }
            set { this["ChartTypeIndex"] = value; }
        }

        public bool ShowChartDataLabels
        {
            get { return (bool) this["ShowChartDataLabels"]; }
            set { this["ShowChartDataLabels"] = value; }
        }

        public bool ShowChartToolTips
        {
            get { return (bool)this["ShowChartToolTips"]; }
            set { this["ShowChartToolTips"] = value; }
        }

        public bool ShowChartCrossHair
        {
            get { return (bool)this["ShowChartCrossHair"]; }
            set { this["ShowChartCrossHair"] = value; }
        }

        public AlfaDataSet CustomisedSeries
        {
            get { return this["CustomisedSeries"] as AlfaDataSet; }
            set { this["CustomisedSeries"] = value; }
        }

        public string ConnectionString
        {
            get { return this["ConnectionString"] as string; }
            set { this["ConnectionString"] = value; }
        }

        public string SQLQuery
        {
            get { return this["SQLQuery"] as string; }
            set { this["SQLQuery"] = value; }
        }

        public string[] BriritorRefFields
        {
            get { return this["BriritorRefFields"] as string[]; }
            set { this["BriritorRefFields"] = value; }
        }

        /// <summary>
        /// Hands the drill-down references out once: the entry is removed, so a second call returns
        /// null. An entry of another type is still removed and gives null.
        /// </summary>
        public AlfaRefArray GetAndClearDrillDownRefs()
        {
            if (ContainsKey("DrillDownRefs"))
            {
                var refs = this["DrillDownRefs"] as AlfaRefArray;
                Remove("DrillDownRefs");
                return refs;
            } else 
            return null;
        }

        
    }
}
