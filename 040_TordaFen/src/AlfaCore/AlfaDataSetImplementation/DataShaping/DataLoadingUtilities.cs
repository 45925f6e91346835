/*
 * Static helpers for data loading: joining image strings, reading a dataset cell by row id,
 * unwrapping JSON values, and parsing a serialized filter. They also turn
 * DatasetDataDemandParameters into a DevExtreme DataSourceLoadOptionsBase, mapping each sort,
 * group and aggregate entry to its DevExtreme type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuanoLix;
using Cursively;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DevExtreme.AspNet.Data;

namespace AlfaCore.AlfaDataSetImplementation.DataShaping;

internal static class DataLoadingUtilities
{
    /// <summary>
    /// Joins each Image with CRLF. Only empty strings are filtered out; a null Image is kept and
    /// string.Join writes it as an empty line.
    /// </summary>
    public static string GetObjectImagesAsString(AlfaRefImageArray imgs)
    {
        return string.Join("\r\n", from img in imgs
            select img.Image
            into str
            where str != string.Empty
            select str);
    }

    /// <summary>
    /// Finds the row's current index by RowID, then reads the column at columnIndex. Returns null
    /// if the row is not found or if any exception is thrown; the exception is logged at debug
    /// level.
    /// </summary>
    public static AlfaValue GetDataSetCellValue(AlfaDataSetRow row, int columnIndex, AlfaDataSet ds, AlfaModelSource ms)
    {
        try
        {
            int i = ds.FindRowIndexByRowId(row.RowID);
            if (i >= 0)
            {
                return ds.GetValue(i, ds.Columns[columnIndex]);
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(LogSubjects.None, ex.Message, ex);
        }

        return null;
    }

    /// <summary>
    /// Non-JValue inputs, including JArray and JObject, are returned unchanged.
    /// </summary>
    public static object UnwrapJValue(object val)
    {
        if (!(val is JValue jVal))
        {
            return val;
        }

        return jVal.Value;
    }

    internal static IList DeserializeFilter(string serializedFilter)
    {
        // DateParseHandling.None keeps date-looking strings as strings, so filter operands are not
        // turned into DateTime values during parsing.
        return JsonConvert.DeserializeObject<IList>(serializedFilter, new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None
        });
    }

    /// <summary>
    /// Sort, group and both summary arrays stay null when the matching source list is null.
    /// Grouping entries carry no Desc, so it keeps its default.
    /// </summary>
    internal static DataSourceLoadOptionsBase MakeDataSourceLoadOptions(DatasetDataDemandParameters source)
    {
        SortingInfo[] sortingInfo = null;
        if (source.Sort != null)
        {
            sortingInfo = source.Sort.Select(delegate(DataShapingSortInformation ss)
            {
                SortingInfo obj = new SortingInfo();
                obj.Selector = ss.SortBy;
                obj.Desc = ss.IsDescending;
                return obj;
            }).ToArray();
        }

        GroupingInfo[] array = null;
        if (source.Group != null)
        {
            array = source.Group.Select(delegate(DataShapingGroupingInformation gr)
            {
                GroupingInfo obj2 = new GroupingInfo();
                obj2.Selector = gr.GroupBy;
                obj2.IsExpanded = gr.IsExpanded;
                obj2.GroupInterval = gr.GroupInterval;
                return obj2;
            }).ToArray();
        }

        SummaryInfo[] array2 = null;
        if (source.TotalAggregate != null)
        {
            array2 = source.TotalAggregate.Select(delegate(DataShapingAggregateInformation ta)
            {
                SummaryInfo obj3 = new SummaryInfo();
                obj3.Selector = ta.AggregateBy;
                obj3.SummaryType = ta.AggregateType;
                return obj3;
            }).ToArray();
        }

        SummaryInfo[] array3 = null;
        if (source.GroupAggregate != null)
        {
            array3 = source.GroupAggregate.Select(delegate(DataShapingAggregateInformation ga)
            {
                SummaryInfo obj4 = new SummaryInfo();
                obj4.Selector = ga.AggregateBy;
                obj4.SummaryType = ga.AggregateType;
                return obj4;
            }).ToArray();
        }

        // IsCaseInsensitive is passed as StringToLower. Filter is null when the serialized filter
        // is null or empty.
        return new DataSourceLoadOptionsBase
        {
            StringToLower = source.IsCaseInsensitive,
            Filter = ((!string.IsNullOrEmpty(source.SerializedFilter)) ? DeserializeFilter(source.SerializedFilter) : null),
            Skip = source.Skip,
            Take = source.Take,
            RequireTotalCount = source.RequireTotalCount,
            RequireGroupCount = source.RequireGroupCount,
            IsCountQuery = source.IsCountQuery,
            Select = source.Select,
            TotalSummary = array2,
            GroupSummary = array3,
            Sort = sortingInfo,
            Group = array
        };
    }
}
