/*
 * Plain data classes for column selections, application scores, per-column variance and
 * value-range counts, plus a holder for an ML.NET model output vector; apart from one static label
 * they hold no logic.
 */
using Microsoft.ML.Data;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Core
{
    public  class ListReferenceColumnNameValue
    {
        public List<referenceColumnNameValue> referenceColumnNameValueList { get; set; }
    }
    public class FeatureImportance
    {
        /// <summary>
        /// The attribute binds this field to the column named "output" when ML.NET maps data onto
        /// this type, so renaming the field keeps the binding.
        /// </summary>
        [ColumnName("output")]
        public double[] output;
    }
    public class ColumnSelection
    {
        /// <summary>
        /// The index is stored as text, like the other members, not as a number.
        /// </summary>
        public string ColumnIndex { get; set; }
        public string ColumnName { get; set; }
        public string ColumnValue { get; set; }
        public string ColumnType { get; set; }
    }
    public class ApplicationColumn
    {
        public string ColumnName { get; set; }
        public float Score { get; set; }
    }
    public class Applications
    {
        public List<ApplicationColumn> ApplicationColumns { get; set; }
    }
    public class ColumnVariance
    {
        public string colName { get; set; }
        public string colNameTranslated { get; set; }
        public double colVariance { get; set; }
        public bool isDisplay { get; set;}
    }
    public class RangeVariance
    {
        public double rangeValue { get; set; }
        public double rangeCount { get; set; }

        /// <summary>
        /// This is static and set once when the type initializes, so every RangeVariance shares one
        /// translated label.
        /// </summary>
        public static string Range = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Range", true);
    }
    public class RangeVarianceList
    {
        public List<RangeVariance> RangeVariance { get; set; }
    }
}
