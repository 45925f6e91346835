using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using QuanoLix;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;

namespace Briritor.Extensions.APIIntegration
{
    public partial class RestApiUtilityManager
    {
        /// <summary>
        /// The operation's parameters as API parameters (name, caption, type, mandatory flag,
        /// default value; a string enum keeps its allowed values as the default).
        /// </summary>
        public static List<APIParameter> ConvertToAlfaParameter(List<OpenApiParameter> parameters)
        {
            List<APIParameter> result = new List<APIParameter>();
            if (parameters == null)
            {
                return result;
            }
            foreach (OpenApiParameter p in parameters)
            {
                APIParameter param = CreateAlfaParameter(p.Name, p.Schema, p.Required);
                param.Caption = GetParameterCaption(p) ?? param.Caption;
                result.Add(param);
            }
            return result;
        }

        /// <summary>
        /// A schema property as an API parameter; it is mandatory when the schema's required list
        /// names it.
        /// </summary>
        public static APIParameter ConvertToAlfaParameter(string name, OpenApiSchema schema, List<string> required)
        {
            return CreateAlfaParameter(name, schema, required != null && required.Contains(name));
        }

        private static APIParameter CreateAlfaParameter(string name, OpenApiSchema schema, bool mandatory)
        {
            APIParameter param = new APIParameter
            {
                Name = name,
                Caption = schema == null ? null : GetPropertyCaption(schema),
                Mandatory = mandatory,
                Type = GetAlfaValueType(schema?.Type),
                SubType = ParameterSubType.None
            };

            List<string> enumValues = schema?.Enum?.OfType<OpenApiString>().Select(e => e.Value).ToList();
            if (enumValues != null && enumValues.Count > 0)
            {
                param.SubType = ParameterSubType.StringEnum;
                param.DefaultValue = new AlfaStrCValue(new AlfaStrArray(enumValues));
            }
            else if (schema?.Default is OpenApiPrimitive<string> strDefault)
            {
                param.StrDefaultValue = strDefault.Value;
                param.DefaultValue = new AlfaStrValue(strDefault.Value);
            }
            else if (schema?.Default is IOpenApiPrimitive primitiveDefault)
            {
                object value = primitiveDefault.GetType().GetProperty("Value")?.GetValue(primitiveDefault);
                param.StrDefaultValue = value == null ? null : System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                param.DefaultValue = new AlfaStrValue(param.StrDefaultValue);
            }
            return param;
        }
        /// <summary>
        /// One sub row of the class mapping tree per parameter (name and schema type); an object's
        /// properties and an array's item properties become its sub rows in turn.
        /// </summary>
        private static void AddClassMappingNode(Dictionary<string, OpenApiSchema> parameters, AlfaDataSet dsExport, AlfaDataSetRow row)
        {
            foreach (var parameter in parameters)
            {
                AlfaDataSetRow childRow = row.CreateSubRow();
                childRow.Values[ExportMappingDataSetColumn.ParameterName.Index].Set(parameter.Key);
                childRow.Values[ExportMappingDataSetColumn.ParameterType.Index].Set(GetSchemaType(parameter.Value));
                OpenApiSchema nested = GetNestedObjectSchema(parameter.Value);
                if (nested != null)
                {
                    AddClassMappingNode(GetFirstLevelParameters(nested), dsExport, childRow);
                }
            }
        }

        /// <summary>
        /// One sub row of the report mapping tree per property of the schema (name, type and
        /// schema type); an object's properties and an array's item properties become its sub rows
        /// in turn.
        /// </summary>
        private static void AddReportMappingNode(OpenApiSchema schema, AlfaDataSet dsExportReportMapping, AlfaDataSetRow row)
        {
            foreach (var parameter in GetFirstLevelParameters(schema))
            {
                AlfaDataSetRow childRow = row.CreateSubRow();
                string type = GetSchemaType(parameter.Value);
                childRow.Values[ExportReportMappingDataSetColumn.ParameterName.Index].Set(parameter.Key);
                childRow.Values[ExportReportMappingDataSetColumn.ParameterType.Index].Set(type);
                childRow.Values[ExportReportMappingDataSetColumn.SchemaType.Index].Set(type);
                OpenApiSchema nested = GetNestedObjectSchema(parameter.Value);
                if (nested != null)
                {
                    AddReportMappingNode(nested, dsExportReportMapping, childRow);
                }
            }
        }

        private static string GetSchemaType(OpenApiSchema schema)
        {
            if (!string.IsNullOrWhiteSpace(schema.Type))
                return schema.Type;
            return schema.Properties.Count > 0 || (schema.AllOf != null && schema.AllOf.Count > 0) ? OpenAPISchemaType.Object : OpenAPISchemaType.String;
        }

        /// <summary>
        /// The schema whose properties lie below a parameter: its own (object) or its items' (array
        /// of objects); null for a primitive.
        /// </summary>
        private static OpenApiSchema GetNestedObjectSchema(OpenApiSchema schema)
        {
            OpenApiSchema nested = GetSchemaType(schema) == OpenAPISchemaType.Array ? schema.Items : schema;
            if (nested == null || GetSchemaType(nested) != OpenAPISchemaType.Object)
                return null;
            return nested;
        }
    }
}
