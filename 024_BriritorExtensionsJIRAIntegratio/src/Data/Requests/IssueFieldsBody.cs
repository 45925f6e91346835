using System;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.UIHandlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Writes the fields of an export issue as the "fields" object of the tracker's issue calls.
    /// Each field is written through the export template of its data type (in the export format of
    /// the export manager): the template is the JSON of one value, in which "{Value}" stands for a
    /// scalar value and "{PropertyName}" for a property of an object value; array data types
    /// write one template per value. A data type without a template writes its values as they are.
    /// </summary>
    internal static class IssueFieldsBody
    {
        private const string DefaultExportFormat = "json";
        private const string ValuePlaceholder = "Value";

        public static Dictionary<string, object> GetFields(ExportIssue issue, JIRAExportManager exportMgr, bool includeProject)
        {
            var fields = new Dictionary<string, object>();

            foreach (ExportIssueField field in issue.Fields)
            {
                fields[field.Id] = GetFieldValue(field, issue.DataConnectionName, exportMgr);
            }

            if (includeProject && !fields.ContainsKey("project") && !string.IsNullOrEmpty(issue.JiraProjectIdOrKey))
            {
                long projectId;
                fields["project"] = long.TryParse(issue.JiraProjectIdOrKey, out projectId)
                    ? new Dictionary<string, object> { { "id", issue.JiraProjectIdOrKey } }
                    : new Dictionary<string, object> { { "key", issue.JiraProjectIdOrKey } };
            }

            return fields;
        }

        private static JToken GetFieldValue(ExportIssueField field, string dataConnectionName, JIRAExportManager exportMgr)
        {
            DefinedJiraDataType dataType = exportMgr == null ? null : exportMgr.GetDataType(field.DataTypeName);
            string format = exportMgr == null || string.IsNullOrEmpty(exportMgr.ExportFormat) ? DefaultExportFormat : exportMgr.ExportFormat;
            string template = dataType == null ? string.Empty : dataType.GetExportTemplate(format, dataConnectionName);
            bool isArray = dataType != null && dataType.IsArray;

            if (isArray)
            {
                var array = new JArray();
                if (field.ObjectsDict.Count > 0)
                {
                    foreach (Dictionary<string, string> obj in field.ObjectsDict)
                        array.Add(ApplyTemplate(template, obj, null));
                }
                else
                {
                    IEnumerable<string> values = field.Values.Count > 0 || string.IsNullOrEmpty(field.Value)
                        ? field.Values
                        : new List<string> { field.Value };
                    foreach (string value in values)
                        array.Add(ApplyTemplate(template, null, value));
                }
                return array;
            }

            if (field.ObjectDict.Count > 0)
                return ApplyTemplate(template, field.ObjectDict, null);

            string scalar = field.Value;
            if (string.IsNullOrEmpty(scalar) && field.Values.Count > 0)
                scalar = field.Values[0];

            // An empty value clears the field.
            if (string.IsNullOrEmpty(scalar))
                return JValue.CreateNull();

            return ApplyTemplate(template, null, scalar);
        }

        private static JToken ApplyTemplate(string template, Dictionary<string, string> properties, string value)
        {
            if (string.IsNullOrWhiteSpace(template))
            {
                if (properties != null)
                    return JObject.FromObject(properties);
                return new JValue(value);
            }

            string json = template;
            if (properties != null)
            {
                foreach (KeyValuePair<string, string> property in properties)
                    json = ReplacePlaceholder(json, property.Key, property.Value);
            }
            else
            {
                json = ReplacePlaceholder(json, ValuePlaceholder, value);
            }

            return JToken.Parse(json);
        }

        private static string ReplacePlaceholder(string json, string name, string value)
        {
            // The value is escaped for a JSON string; the template supplies the quotes.
            string escaped = JsonConvert.ToString(value ?? string.Empty);
            escaped = escaped.Substring(1, escaped.Length - 2);

            string placeholder = "{" + name + "}";
            int index = json.IndexOf(placeholder, StringComparison.OrdinalIgnoreCase);
            while (index >= 0)
            {
                json = json.Substring(0, index) + escaped + json.Substring(index + placeholder.Length);
                index = json.IndexOf(placeholder, index + escaped.Length, StringComparison.OrdinalIgnoreCase);
            }
            return json;
        }
    }
}
