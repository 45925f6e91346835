/*
 * Holds an edit-search request: an operation name to compare with the Operation_ constants, one
 * operand for find or a list for get, extra parameters, a data source kind and the selected
 * values.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Request;

public class EditSearchOperationModel
{
    public const string Operation_Find = "find";

    public const string Operation_Get = "get";

    public const string Operation_None = "none";

    public const string ParamOperand = "Operand";

    public string? Operation { get; set; }
    
    public string? FindOperand { get; set; }

    public IList<string>? GetOperand { get; set; }

    public Dictionary<string, string>? Params { get; set; }

    public string? DataSourceType { get; set; }

    public List<string>? SelectedValues { get; set; }

    public class DataSourceTypes
    {
        public const string GroupBy = "GroupBy";

        public const string SimpleArray = "SimpleArray";
    }
}
