using System.Collections.Generic;
using AlfaCore;
using Microsoft.OpenApi.Models;

namespace Briritor.Extensions.APIIntegration;

public partial class RestApiManager
{
    /// <summary>
    /// The query-string parameters of a request: one per operation parameter whose column in the
    /// filter data set holds a value in the row.
    /// </summary>
    private static List<RestParameter> BuildQueryParameters(AlfaDataSet filterDs, List<OpenApiParameter> parameters, AlfaDataSetRow row)
    {
        return BuildParameters(filterDs, parameters, row, RestParameterType.QueryString);
    }

    /// <summary>
    /// The header parameters of a request: one per operation parameter whose column in the filter
    /// data set holds a value in the row.
    /// </summary>
    private static List<RestParameter> BuildHeaderParameters(AlfaDataSet filterDs, List<OpenApiParameter> parameters, AlfaDataSetRow row)
    {
        return BuildParameters(filterDs, parameters, row, RestParameterType.HttpHeader);
    }

    private static List<RestParameter> BuildParameters(AlfaDataSet filterDs, List<OpenApiParameter> parameters, AlfaDataSetRow row, RestParameterType type)
    {
        List<RestParameter> result = new List<RestParameter>();
        foreach (OpenApiParameter parameter in parameters)
        {
            int colIndex = filterDs.GetColIndex(parameter.Name);
            if (colIndex < 0)
                continue;
            string value = row.GetString(colIndex);
            if (string.IsNullOrEmpty(value))
                continue;
            result.Add(new RestParameter { Name = parameter.Name, Value = value, Type = type });
        }
        return result;
    }
}
