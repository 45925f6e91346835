/*
 * Holds a DevExpress report layout and its chart settings, and round-trips them through an XML
 * string. ToSerializedString first packs the per-series chart type table into a JSON string
 * property and then XML-serializes the object. FromSerializedString XML-deserializes the object
 * and rebuilds that table from the JSON, because the table itself is not written to XML.
 * DefaultDevExpressLayoutData supplies a fresh instance with default chart settings, all hideable
 * items visible and an empty series table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;

namespace ITPlan.CustomReportHandlers.DevExpress;

public class DevExpressLayoutData
{
    public const int DefaultChartHeight = 300;
    public const bool DefaultShowChartDataLabels = true;
    public const int DefaultChartTypeIndex = 0;
    /// <summary>
    /// Names of layout parts that can be hidden; the default layout lists all three as visible.
    /// </summary>
    private static readonly string[] _hideableItems = {"ShowDataInTable", "ShowChart", "ShowGrandTotals"};
    /// <summary>
    /// One serializer for the type, shared by every call, so its setup cost is paid once.
    /// </summary>
    private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(DevExpressLayoutData));

    public static IEnumerable<string> HideableItems
    {
        get { return _hideableItems.AsEnumerable(); }
    }

    public string[] VisibleItems { get; set; }

    public string SerializedLayout { get; set; }

    public int ChartTypeIndex { get; set; }

    public bool ShowChartDataLabels { get; set; }

    public bool ShowChartCrossHair { get; set; }

    public bool ShowChartToolTips { get; set; }

    public int ChartHeight { get; set; }

    public string SerializedCustomizedSeriesTypes { get; set; }

    [XmlIgnore]
    public AlfaDataSet CustomisedSeries { get; set; }

    public static DevExpressLayoutData FromSerializedString(string aString)
    {
        using (var reader = new StringReader(aString))
        {
            var layoutData = (DevExpressLayoutData) Serializer.Deserialize(reader);
            layoutData.CustomisedSeries = DeserialiseCustomisedSeries(layoutData.SerializedCustomizedSeriesTypes);
            return layoutData;
        }
    }

    /// <summary>
    /// Always returns a two-column Name/ChartTypeIndex set. Null, empty or unparseable JSON gives a
    /// set with no rows; otherwise there is one row per JSON entry, e.g. {"Sales":2} gives the row
    /// Sales, 2.
    /// </summary>
    private static AlfaDataSet DeserialiseCustomisedSeries(string serializedData)
    {
        var emptyDataSet = new AlfaDataSet(string.Empty, string.Empty);
        emptyDataSet.AddColumn("Name", AlfaValueType.String, false);
        emptyDataSet.AddColumn("ChartTypeIndex", AlfaValueType.Integer, false);
        var nameColIndex = emptyDataSet.GetColIndex("Name");
        var chartTypeIndexColIndex = emptyDataSet.GetColIndex("ChartTypeIndex");
        if (string.IsNullOrEmpty(serializedData))
        {
            return emptyDataSet;
        }
        IDictionary<string, int> deserializedData;
        try
        {
            deserializedData = AlfaJsonUtility.Deserialize<Dictionary<string, int>>(serializedData);
        }
        catch (Exception)
        {
           return emptyDataSet;
        }
       

        foreach (var serieData in deserializedData)
        {
            var row = emptyDataSet.AddEmptyRow();
            row[nameColIndex] = new AlfaStrValue(serieData.Key);
            row[chartTypeIndexColIndex] = new AlfaIntValue(serieData.Value);
        }
        return emptyDataSet;
    }

    /// <summary>
    /// Keeps only series whose type differs from the global ChartTypeIndex, keyed by trimmed name.
    /// With ChartTypeIndex 0 and rows A=0, B=2 the result is {"B":2}. If nothing differs, or the
    /// set is null or empty, it returns null. Two rows whose trimmed names match make ToDictionary
    /// throw.
    /// </summary>
    private string SerializeCustomisedSeries(AlfaDataSet customisedSeriesDs)
    {
        if ((customisedSeriesDs == null) || (customisedSeriesDs.Count == 0))
        {
            return null;
        }

        var nameColIndex = customisedSeriesDs.GetColIndex("Name");
        var chartTypeColIndex = customisedSeriesDs.GetColIndex("ChartTypeIndex");
        var customisedSeries = customisedSeriesDs.Rows.Enumerate()
            .Where(r => (r.GetInt(chartTypeColIndex) != ChartTypeIndex))
            .ToDictionary(r=> r.GetString(nameColIndex).Trim(), r => r.GetInt(chartTypeColIndex));

        return customisedSeries.Count == 0 ? null : AlfaJsonUtility.Serialize(customisedSeries);
    }

    public string ToSerializedString()
    {
        // Must run before serializing, because CustomisedSeries is not itself written to XML; it
        // also overwrites the stored JSON on this instance.
        SerializedCustomizedSeriesTypes = SerializeCustomisedSeries(CustomisedSeries);
        using (var writer = new StringWriter())
        {
            Serializer.Serialize(writer, this);
            return writer.ToString();
        }
    }

    /// <summary>
    /// Builds a new instance on each read; the chart cross-hair and tooltips stay false.
    /// </summary>
    public static DevExpressLayoutData DefaultDevExpressLayoutData
    {
        get
        {
            return new DevExpressLayoutData
            {
                ChartHeight = DefaultChartHeight,
                ChartTypeIndex = DefaultChartTypeIndex,
                ShowChartDataLabels = DefaultShowChartDataLabels,
                VisibleItems = HideableItems.ToArray(),
                CustomisedSeries = CreateEmptyChartCustomisationDataSet()
            };
        }
    }

    public static AlfaDataSet CreateEmptyChartCustomisationDataSet()
    {
        var dataSet = new AlfaDataSet(string.Empty, string.Empty);
        dataSet.AddColumn("Name", AlfaValueType.String, false);
        dataSet.AddColumn("ChartTypeIndex", AlfaValueType.Integer, false);
        return dataSet;
    }
}
