/*
 * Adds paging and count flags to the inherited shaping parameters; MakeDataSourceLoadOptions
 * copies them into DevExtreme load options.
 */
namespace AlfaCore.AlfaDataSetImplementation.DataShaping;

public class DatasetDataDemandParameters : DataShapingParameters
{
    public bool RequireTotalCount { get; set; }

    public bool RequireGroupCount { get; set; }

    public bool IsCountQuery { get; set; }

    public int Skip { get; set; }

    public int Take { get; set; }
}
