/*
 * Tests how the ServiceNow export details fetch builds attribute mappings for an import table.
 * Answer plays the table API: it returns XML records for the transform maps, the map's entries,
 * the target column's dictionary entry and the import table's columns, and an empty response for
 * anything else. The test reads the columns and maps, then enriches one AttributeMapping per
 * column; only u_name, which a transform entry maps, must come out, with its target column, table,
 * map name, type, size and flags.
 */
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.ServiceNowDataGetter;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 026: the export assistant's attribute reading (web service fields, transform maps, their
    /// target columns and the columns' types) against a ServiceNow table API answered locally.
    /// </summary>
    public class ServiceNowExportTests
    {
        /// <summary>
        /// Wraps each record in a result element inside one response element; with no records it
        /// gives an empty response.
        /// </summary>
        private static string Records(params string[] records)
        {
            return "<response>" + string.Concat(records.Select(r => "<result>" + r + "</result>")) + "</response>";
        }

        private static string Answer(string anUrl)
        {
            // Answer gets the URL-decoded path and query, so these checks match the query text as
            // plain characters.
            if (anUrl.Contains("/table/sys_transform_map?"))
                return Records("<sys_id>m1</sys_id><name>Apps to CMDB</name>");
            if (anUrl.Contains("/table/sys_transform_entry?") && anUrl.Contains("map=m1"))
                return Records("<source_field>u_name</source_field><target_field>name</target_field><target_table>cmdb_ci_appl</target_table><coalesce>true</coalesce>");
            if (anUrl.Contains("name=cmdb_ci_appl^element=name"))
                return Records("<internal_type>string</internal_type><max_length>255</max_length><display>true</display>");
            if (anUrl.Contains("name=u_apps_import"))
                return Records("<element>u_name</element>", "<element>u_owner</element>", "<element>sys_import_state</element>");
            return Records();
        }

        [Fact]
        public void TheExportAssistantReadsTheWebServiceFieldsAndWhatTheTransformMapsDoWithThem()
        {
            using (var service = new LocalHttpService(r => (200, Answer(System.Net.WebUtility.UrlDecode(r.Url.PathAndQuery)))))
            {
                var access = new ServiceAccessInfo { service = service.BaseUrl, apipath = "api/now", username = "u", password = "p", AutomaticSwitchToBasic = true };
                var client = new ServiceNowHttpClient(access);
                client.CreateHttpClient(null);
                var fetch = new ServiceNowExportDetailsFetch(client);

                // Of the three columns the table answers with, sys_import_state is expected to be
                // left out.
                List<string> fields = fetch.FetchWSColumns(access, "u_apps_import", true);
                Assert.Equal(new[] { "u_name", "u_owner" }, fields);

                List<TransformMapDetails> maps = fetch.FetchWsTransformMaps(access, "u_apps_import");
                var attributes = fields.Select(f => new AttributeMapping { WSFieldName = f, WSFieldTargetColumnName = new List<string>(), WSFieldTargetTableName = new List<string>(), WSFieldTransformMapName = new List<string>() }).ToList();
                List<AttributeMapping> mapped = fetch.FetchWsFieldsDetails(access, fetch.FetchWsAttributesMoreDetails(access, maps, attributes));

                AttributeMapping name = Assert.Single(mapped);
                Assert.Equal("u_name", name.WSFieldName);
                Assert.Equal(new[] { "name" }, name.WSFieldTargetColumnName);
                Assert.Equal(new[] { "cmdb_ci_appl" }, name.WSFieldTargetTableName);
                Assert.Equal(new[] { "Apps to CMDB" }, name.WSFieldTransformMapName);
                Assert.Equal(new[] { "string" }, name.WSFieldInternalType);
                Assert.Equal(new[] { "255" }, name.WSFieldSize);
                Assert.True(name.WSFieldCoalesce && name.WSFieldDisplay);
                // Every request must go to the table API under the given apipath.
                Assert.All(service.RequestUrls, u => Assert.StartsWith("/api/now/table/", u));
            }
        }
    }
}
