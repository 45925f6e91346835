using Briritor.Extensions.JIRAIntegration.Clients;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Models = Briritor.Extensions.JIRAIntegration.Data.Models;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Briritor.Extensions.JIRAIntegration.Managers
{
    public class FieldsManager : IntegrationManager, IFieldManager
    {
        public IFieldsClient Client { get; set; }

        public FieldsManager(IntegrationContext context) : base(context)
        {
            // The client writes to the context's temp directory, so it shares that location with
            // the rest of the import.
            Client = new FieldsClient(context.HttpHelper, Context.TempDir);
        }

        /// <summary>
        /// Reads the supported standard fields from an embedded JSON resource, so the list changes
        /// only with the assembly.
        /// </summary>
        public List<Models.JiraIssueField> GetStandardFields()
        {
            var stdFields = new List<Models.JiraIssueField>();

            Assembly assembly = Assembly.GetExecutingAssembly();
            // The resource name must match the embedded file's namespace-qualified path exactly,
            // or no stream is found.
            string resourcePath = "Briritor.Extensions.JIRAIntegration.Resources.SupportedStdIssueFields.json";

            using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
            using (StreamReader reader = new StreamReader(stream))
            {
                stdFields = QuanoLix.JsonUtils.DeserializeObject<List<Models.JiraIssueField>>(reader.ReadToEnd(), false);
            }
            return stdFields;
        }

        public List<Models.JiraIssueField> GetCustomFields()
        {
            IEnumerable<Models.JiraIssueField> allFields = GetAllFields();
            return GetAllSupportedCustomFields(allFields);
        }

        public IEnumerable<Models.JiraIssueField> GetAllFields()
        {
            var request = new GetFieldsRequest(Context.ServerUrl, Context.Username, Context.Password);
            return Client.GetFields(request);
        }

        private List<Models.JiraIssueField> GetAllSupportedCustomFields(IEnumerable<Models.JiraIssueField> allFields)
        {
            var supportedCustomFields = new List<Models.JiraIssueField>();

            foreach (Models.JiraIssueField field in allFields)
            {
                // Fields without a custom type are standard fields and are skipped here, since
                // those come from the bundled list instead.
                if (!string.IsNullOrEmpty(field.CustomType)
                    && IsSupportedCustomFieldType(field.Type, field.CustomType, field.ArrayItem))
                {
                    supportedCustomFields.Add(field);
                }
            }
            return supportedCustomFields;
        }

        /// <summary>
        /// Check if this JIRA field type is supported.  If not supported, do not consider field in IS schema creation.
        /// </summary>
        /// <param name="type">Field Type</param>
        /// <param name="customType">Custom Type</param>
        /// <param name="items">Items</param>
        /// <returns>Returns whether this JIRA field type is supported</returns>
        /// <remarks>Supported JIRA types for now are simple: string, number, datetime, date, as well as array, and complex types user, project, version, group, and option (which are ALL represented by most API responses as complex objects with "id" and "name" values).
        /// Also add "any" which contains epic link (customType), as well as arrays of string and complex types.
        /// </remarks>
        private bool IsSupportedCustomFieldType(string type, string customType, string items)
        {
            if (string.IsNullOrEmpty(type))
            {
                return false;
            }
            if (type.Equals("string") || type.Equals("number") || type.Equals("datetime") || type.Equals("date")
                || type.Equals("user") || type.Equals("project") || type.Equals("version") || type.Equals("group")
                || type.Equals("option"))
            {
                return true;
            }
            // Supported types that are less common.
            if (type.Equals("any") && customType.Equals("com.pyxis.greenhopper.jira:gh-epic-link"))
            {
                return true;
            }
            // Arrays count only when their item type is one of the listed simple or named types; a
            // missing item type rejects the field.
            if (type.Equals("array"))
            {
                if (string.IsNullOrEmpty(items))
                {
                    return false;
                }
                if (items.Equals("string") || items.Equals("user") || items.Equals("project") || items.Equals("version")
                    || items.Equals("group") || items.Equals("option"))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
