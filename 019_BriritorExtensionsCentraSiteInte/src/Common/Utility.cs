/*
 * Static helpers for syncing a CentraSite registry with the Briritor repository. They cover
 * configuration, logging, REST calls to the registry, value conversion and repository look-ups.
 * The public HTTP methods build the URL with BuildUrl and send through the private
 * GetHttpClientResponse, which creates one client per request and buffers the reply. Registry keys
 * are mapped to repository objects through DBQuery connection usages, where a usage's ExternalID
 * is the registry key. The SQL look-ups quote every value with ToSqlValue, and WithRefStr adds a
 * REFSTR column that callers read by name. The class has no fields, so its methods share no state
 * and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using AlfaCore;
using Briritor.Extensions.CentraSiteInterface.Data;
using Briritor.Extensions.Helpers;
using ITPlanSolution;
using Newtonsoft.Json.Linq;
using QuanoLix;

namespace Briritor.Extensions.CentraSiteInterface.Common
{
    /// <summary>
    /// Shared helpers of the CentraSite interface: configuration, logging, REST calls to the
    /// registry and the repository look-ups of services, organizations and persons.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Tells UpdateComplexAttributes whether the instance is new (INSERT) or being changed
        /// (UPDATE). On INSERT an association with no linked objects is skipped; on UPDATE the
        /// empty list is written and clears the property.
        /// </summary>
        public enum DMLCommands { INSERT, UPDATE }

        public static CentraSiteConfig GetXMLConfig(IAlfaContext aCntx)
        {
            return CentraSiteConfig.GetConfig(aCntx);
        }

        public static void LogError(string message, string payLoad, string response = "")
        {
            // Only the non-empty parts are joined with newlines, so ("Failed", "", "") logs just
            // "Failed" with no blank lines. This overload writes through FileHelper alone, not
            // through a context's log writer.
            FileHelper.WriteLogs(string.Join(Environment.NewLine, new[] { message, payLoad, response }.Where(s => !string.IsNullOrEmpty(s))));
        }

        public static void LogError(string message, IAlfaContext aCntx)
        {
            // This overload goes to the context's log writer as an ERROR entry.
            FileHelper.WriteLogs(message, aCntx.LogWriter, AlfaLogEntryType.ERROR);
        }

        /// <summary>
        /// The registry's error text from a response body: the message of its error element where
        /// the body is JSON that has one, else the body itself.
        /// </summary>
        public static string GetErrorMessage(string result)
        {
            // A blank body yields an empty string, so a caller appending it to a method name logs
            // only the name.
            if (string.IsNullOrWhiteSpace(result))
            {
                return string.Empty;
            }
            try
            {
                JToken token = JToken.Parse(result);
                // Only a JSON object is searched: its "error" property if present, else the object
                // itself. Arrays and scalars leave error null, so the whole body is returned
                // below. For example {"error":{"message":"Not found"}} gives ": Not found".
                JToken error = token is JObject ? (token["error"] ?? token) : null;
                // "message" wins over "errorMessage" when both are present.
                string msg = error?["message"]?.ToString() ?? error?["errorMessage"]?.ToString();
                if (!string.IsNullOrWhiteSpace(msg))
                {
                    // The leading ": " lets callers append the result directly to a method name.
                    return ": " + msg;
                }
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }
            // Reached when parsing fails or no message is found; the raw body is returned with the
            // same prefix.
            return ": " + result;
        }

        public static HttpResponseMessage GetHttpClientResponse(csHTTPClient csClient)
        {
            // Sends a single request with no paging, even when csClient.pageSize is set.
            return GetHttpClientResponse(csClient, BuildUrl(csClient));
        }

        /// <summary>
        /// Reads a paged list page by page (page size csClient.pageSize) until a page comes back
        /// short, or fails; without a page size, in one request.
        /// </summary>
        public static List<HttpResponseMessage> GetHttpClientResponses(csHTTPClient csClient)
        {
            List<HttpResponseMessage> responses = new List<HttpResponseMessage>();
            string url = BuildUrl(csClient);
            // A page size of zero or less means one unpaged request.
            if (csClient.pageSize <= 0)
            {
                responses.Add(GetHttpClientResponse(csClient, url));
                return responses;
            }
            // The offset grows by the page size: with pageSize 100, the requests carry offsets 0,
            // 100, 200 and so on, formatted through AlfaCSConstants.page and appended to the built
            // URL.
            for (int offset = 0; ; offset += csClient.pageSize)
            {
                HttpResponseMessage response = GetHttpClientResponse(csClient, url + string.Format(AlfaCSConstants.page, offset, csClient.pageSize));
                // Every response, failed ones included, goes into the list, so a failure shows up
                // as the last item.
                responses.Add(response);
                if (!response.IsSuccessStatusCode)
                {
                    break;
                }
                // The body was buffered when the response was fetched, so reading it here leaves
                // it readable for the caller.
                string body = response.Content.ReadAsStringAsync().Result;
                JArray page = string.IsNullOrWhiteSpace(body) ? null : JToken.Parse(body) as JArray;
                // An empty body, a non-array body or a page shorter than pageSize ends the loop.
                // With pageSize 100, a page of 100 asks for the next page and a page of 37 stops;
                // a full last page costs one extra request that comes back empty.
                if (page == null || page.Count < csClient.pageSize)
                {
                    break;
                }
            }
            return responses;
        }

        private static string BuildUrl(csHTTPClient csClient)
        {
            // Base and resource URL are joined as they are, with no slash added or removed.
            string url = csClient.baseURL + csClient.resourceURL;
            if (csClient.queryString != null && csClient.queryString.Count > 0)
            {
                // The separator depends on the URL so far: "?" when it has none, nothing when it
                // already ends in "?", else "&". Keys and values are escaped, and a key with
                // several values gives one pair per value. For example a=1, a=2 and b="x y" on
                // "/r" give "/r?a=1&a=2&b=x%20y".
                url += (url.Contains("?") ? (url.EndsWith("?") ? "" : "&") : "?")
                    + string.Join("&", csClient.queryString.AllKeys.SelectMany(k => csClient.queryString.GetValues(k).Select(v => Uri.EscapeDataString(k) + "=" + Uri.EscapeDataString(v))));
            }
            return url;
        }

        private static HttpResponseMessage GetHttpClientResponse(csHTTPClient csClient, string url)
        {
            // A new client is built for each request with the proxy and certificate path from
            // csClient, and it is disposed on return.
            using (HttpClient client = HttpClientUtils.CreateProxyHttpClientWithCertPath(csClient.webProxy, csClient.ServiceCertificatePath))
            {
                // The timeout is in seconds; zero or less keeps HttpClient's default.
                if (csClient.timeout > 0)
                {
                    client.Timeout = TimeSpan.FromSeconds(csClient.timeout);
                }
                // An unset method falls back to GET.
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(csClient.method ?? "GET"), url);
                foreach (var header in csClient.headers ?? new Dictionary<string, string>())
                {
                    // Headers skip format checks; one the request header collection refuses, such
                    // as a content header, is dropped silently instead of throwing.
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                // Accept is added after the custom headers, so an Accept already among them gets
                // csClient.accept as a further value.
                request.Headers.TryAddWithoutValidation("Accept", csClient.accept);
                if (csClient.payLoad != null)
                {
                    // Only a null payload sends no body; an empty string still sends content with
                    // csClient.contentType in UTF-8.
                    request.Content = new StringContent(csClient.payLoad, System.Text.Encoding.UTF8, csClient.contentType);
                }
                // Blocks on the send, so a transport failure surfaces as an AggregateException.
                HttpResponseMessage response = client.SendAsync(request).Result;
                // Buffers the body before the client is disposed, so callers can still read the
                // content after this method returns.
                response.Content.LoadIntoBufferAsync().Wait();
                return response;
            }
        }

        public static void AddDBConnectionInfo(List<csService> list, string databaseConnection, string databaseConnectionName, string connectionName)
        {
            // Stamps all three connection fields on every service, overwriting any values already
            // there.
            foreach (csService service in list)
            {
                service.databaseConnection = databaseConnection;
                service.databaseConnectionName = databaseConnectionName;
                service.connectionName = connectionName;
            }
        }

        /// <summary>
        /// Puts a text value with its translations (an AlfaValue) or a plain value into the property.
        /// </summary>
        public static void UpdateTranslatedDatum(AlfaInstance anInst, string sPropertyName, object value, CultureInfo primaryLang)
        {
            // An AlfaValue is stored as it is, with its translations; any other non-null value is
            // stored plain. A null value leaves the property unchanged.
            if (value is AlfaValue aValue)
            {
                anInst.PutValue(sPropertyName, aValue);
            }
            else if (value != null)
            {
                anInst.PutValue(sPropertyName, value);
            }
        }

        /// <summary>
        /// Puts the lifecycle state; false when it has no value in the primary language.
        /// </summary>
        public static bool UpdateStateTranslatedDatum(AlfaInstance anInst, string sPropertyName, object value, CultureInfo primaryLang)
        {
            // The check reads the AlfaValue's Datum, or the value itself for other types. A null
            // or whitespace text returns false and writes nothing.
            string sValue = value is AlfaValue aValue ? aValue.Datum?.ToString() : value?.ToString();
            if (string.IsNullOrWhiteSpace(sValue))
            {
                return false;
            }
            UpdateTranslatedDatum(anInst, sPropertyName, value, primaryLang);
            return true;
        }

        public static object ExtractPropertyValue(Data.Attribute csAttr, AlfaValueType aType)
        {
            // Null is returned for no list, an empty list or a blank first entry, so the caller
            // can skip the property.
            if (csAttr.value == null || csAttr.value.Count == 0 || string.IsNullOrWhiteSpace(csAttr.value[0]))
            {
                return null;
            }
            string sValue = csAttr.value[0];
            // Typed parsing uses only the first entry, in the invariant culture, and an unparsable
            // value yields null instead of throwing. For example "1.5" gives null as Integer and
            // 1.5 as Real, and "TRUE" gives true as Boolean.
            switch (aType)
            {
                case AlfaValueType.Integer:
                    return int.TryParse(sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? (object)i : null;
                case AlfaValueType.Real:
                    return double.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (object)d : null;
                case AlfaValueType.Date:
                    return DateTime.TryParse(sValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt) ? (object)dt : null;
                case AlfaValueType.Boolean:
                    return bool.TryParse(sValue, out bool b) ? (object)b : null;
                default:
                    // Any other type joins all entries with commas: ["a","b"] gives "a,b".
                    return string.Join(",", csAttr.value);
            }
        }

        /// <summary>
        /// Maps the registry's associations of the asset (attributes named as a CentraSite association
        /// type, holding registry keys) onto the mapped Briritor reference property.
        /// </summary>
        public static void UpdateComplexAttributes(AlfaInstance anInst, csService api, AssetTypeMapping idtMap, CentraSiteManager csMgr, DMLCommands command)
        {
            // Does nothing when there is no association mapping or the asset carries no
            // attributes.
            if (idtMap?.AssociationMapping?.AssociationType == null || api.attributes == null)
            {
                return;
            }
            foreach (AssociationType assoc in idtMap.AssociationMapping.AssociationType)
            {
                // Only the first attribute whose name matches exactly (case-sensitive) is used.
                Data.Attribute attr = api.attributes.FirstOrDefault(s => s.name == assoc.CentraSiteAssociationType);
                if (attr?.value == null)
                {
                    continue;
                }
                // The attribute's values are registry keys; the objects of the connection usages
                // holding those keys become the references.
                IntegrationConnectionUsageArray icus = DBQuery.GetObjectConnections(csMgr.Cntx, attr.value);
                AlfaRefArray refs = new AlfaRefArray();
                for (int i = 0; i < icus.Count; i++)
                {
                    refs.Add(icus[i].Object);
                }
                // On INSERT no links means the property is left alone; on UPDATE an empty array is
                // written and clears the property.
                if (command == DMLCommands.INSERT && refs.Count == 0)
                {
                    continue;
                }
                anInst.PutValue(assoc.BriritorProperty, refs);
            }
        }

        /// <summary>
        /// The Briritor languages that the registry (api/locales) supports too.
        /// </summary>
        public static List<CultureInfo> GetCommonSupportedLocales(CentraSiteConfig csConfig, List<CultureInfo> allLangs)
        {
            csHTTPClient csClient = new csHTTPClient(csConfig);
            csClient.method = HTTPMethods.GET;
            csClient.resourceURL = CentraSiteURL.ResourceURL.locales;
            HttpResponseMessage response = GetHttpClientResponse(csClient);
            string result = response.Content.ReadAsStringAsync().Result;
            // A failed call is logged with the method name and the registry's error text, and an
            // empty list is returned, so no language counts as common.
            if (!response.IsSuccessStatusCode)
            {
                LogError(CommonUtils.GetCurrentMethodName() + GetErrorMessage(result), "", "");
                return new List<CultureInfo>();
            }
            List<string> csLocales = new List<string>();
            // A body that is not a JSON array is treated as no locales.
            foreach (JToken item in (JToken.Parse(result) as JArray) ?? new JArray())
            {
                // An entry may be a plain string or an object; from an object the first of locale,
                // key or name is taken, and null when it has none of them.
                csLocales.Add(item.Type == JTokenType.String ? item.ToString() : (item["locale"] ?? item["key"] ?? item["name"])?.ToString());
            }
            // A Briritor language matches a registry locale by full name or by two-letter code,
            // case-insensitively. So a registry "de" matches both de-DE and de-CH, while "en-US"
            // matches only en-US.
            return allLangs.Where(l => csLocales.Any(s => string.Equals(s, l.Name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(s, l.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase))).ToList();
        }

        public static List<string> GetSimpleAttributeValues(AlfaValue aValue)
        {
            List<string> values = new List<string>();
            // A null value or null Datum gives an empty list.
            if (aValue?.Datum == null)
            {
                return values;
            }
            // Strings are enumerable, so they are excluded here; a text then gives one entry
            // instead of one per character. Null items in a collection are skipped.
            if (aValue.Datum is System.Collections.IEnumerable list && !(aValue.Datum is string))
            {
                foreach (object o in list)
                {
                    if (o != null) values.Add(o.ToString());
                }
            }
            else
            {
                values.Add(aValue.Datum.ToString());
            }
            return values;
        }

        /// <summary>
        /// The Briritor object linked to the registry key through a CentraSite usage.
        /// </summary>
        private static AlfaReference GetLinkedObject(string csKey, IAlfaContext aCntx, string className)
        {
            // Usages of the key are searched in every connection.
            IntegrationConnectionUsageArray icus = DBQuery.GetObjectConnections(aCntx, new List<string> { csKey });
            for (int i = 0; i < icus.Count; i++)
            {
                AlfaReference aRef = icus[i].Object;
                // Several objects can share a key, so the first one whose class has the requested
                // name wins. This lets an organization and a person linked to the same key resolve
                // separately.
                if (aRef != null && !aRef.IsEmpty && aCntx.GetInstance(aRef)?.Class?.Name == className)
                {
                    return aRef;
                }
            }
            return null;
        }

        public static AlfaReference GetAlfaOrgInfo(string orgKey, IAlfaContext aCntx)
        {
            return GetLinkedObject(orgKey, aCntx, AlfaCSConstants.OrgClassName);
        }

        public static AlfaReference GetAlfaPersonInfo(string userKey, IAlfaContext aCntx)
        {
            return GetLinkedObject(userKey, aCntx, AlfaCSConstants.PersonClassName);
        }

        public static AlfaReference FindReferenceByGuid(string sGuid, string className, IAlfaContext aCntx)
        {
            // Only the first matching row's reference is used; the GUID is quoted through
            // ToSqlValue.
            AlfaSql sql = new AlfaSql(className, "Name");
            sql.Where = "(AND INSTGUID = @GUID)";
            sql.SetParam("@GUID", ToSqlValue(sGuid));
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            return ds.Count > 0 ? ds[0].Reference : null;
        }

        public static AlfaReference GetServiceOrgaOwner(AlfaReference servRef, CentraSiteConfig csConfig, IAlfaContext aCntx)
        {
            // The property holding the organization comes from the configuration and defaults to
            // ResponsibleOrganization.
            string sProperty = csConfig?.aConnection?.OrganizationDefinition;
            return GetRefValue(aCntx, servRef, string.IsNullOrWhiteSpace(sProperty) ? AlfaService.ResponsibleOrganization : sProperty);
        }

        public static AlfaReference GetServicePersonOwner(AlfaReference servRef, CentraSiteConfig csConfig, IAlfaContext aCntx)
        {
            string sProperty = csConfig?.aConnection?.OwnerDefinition;
            // With a configured owner property the person is read straight from the service.
            // Otherwise the person is the Responsible of the service's organization, two hops
            // away.
            if (!string.IsNullOrWhiteSpace(sProperty))
            {
                return GetRefValue(aCntx, servRef, sProperty);
            }
            AlfaReference orgRef = GetServiceOrgaOwner(servRef, csConfig, aCntx);
            // No organization means no person.
            return orgRef == null ? null : GetRefValue(aCntx, orgRef, "Responsible");
        }

        public static AlfaReference GetPersonOrgaOwner(string orgId, IAlfaContext aCntx)
        {
            // Same pattern as FindReferenceByGuid, but it matches the organization's ID.
            AlfaSql sql = new AlfaSql(AlfaCSConstants.OrgClassName, "Name");
            sql.Where = "(AND ID = @ID)";
            sql.SetParam("@ID", ToSqlValue(orgId));
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            return ds.Count > 0 ? ds[0].Reference : null;
        }

        private static AlfaReference GetRefValue(IAlfaContext aCntx, AlfaReference aRef, string sProperty)
        {
            // A missing instance, a missing property or a blank text yields null; otherwise the
            // text is wrapped as a reference.
            AlfaInstance inst = aCntx.GetInstance(aRef);
            string sRef = inst?.GetStrValue(sProperty)?.ToString();
            return string.IsNullOrWhiteSpace(sRef) ? null : new AlfaReference(sRef);
        }

        /// <summary>
        /// For each service: its responsible organization, that organization's responsible person,
        /// and their registry keys; hasRol when both are linked to the registry.
        /// </summary>
        public static List<ServiceDetails> GetServiceOwnerAndOrganizationInfo(List<string> svcRefs, CentraSiteConfig csConfig, IAlfaContext aCntx)
        {
            List<ServiceDetails> details = new List<ServiceDetails>();
            // Each input gives exactly one entry, in input order, even when nothing is found; the
            // missing fields then stay null.
            foreach (string svc in svcRefs)
            {
                AlfaReference svcRef = new AlfaReference(svc);
                ServiceDetails detail = new ServiceDetails { svcRef = svcRef };
                detail.orgRef = GetServiceOrgaOwner(svcRef, csConfig, aCntx);
                // When no owner property is configured, this looks up the organization a second
                // time.
                detail.userRef = GetServicePersonOwner(svcRef, csConfig, aCntx);
                if (detail.orgRef != null)
                {
                    // Only the organization's first usage is taken; it gives both the registry key
                    // and the connection name.
                    IntegrationConnectionUsageInfo orgIcu = DBQuery.GetICUByObject(aCntx, detail.orgRef.ToString()).FirstOrDefault();
                    detail.csOrgKey = orgIcu?.ExternalID;
                    detail.Connection = orgIcu?.Name;
                }
                if (detail.userRef != null)
                {
                    detail.csOwnerKey = DBQuery.GetICUByObject(aCntx, detail.userRef.ToString()).FirstOrDefault()?.ExternalID;
                }
                detail.hasRol = detail.csOrgKey != null && detail.csOwnerKey != null;
                details.Add(detail);
            }
            return details;
        }

        public static IntegrationConnectionUsageArray GetOrganizationsBySvcRIDInfo(string dbConName, List<string> csOrgKeys, CentraSiteManager csMgr)
        {
            // Limited to usages of the named connection, whereas GetUsersBySvcRIDInfo searches
            // every connection.
            return DBQuery.GetObjectConnectionsByName(csMgr.Cntx, dbConName, csOrgKeys);
        }

        public static IntegrationConnectionUsageArray GetUsersBySvcRIDInfo(List<string> csUserKeys, IAlfaContext aCntx)
        {
            return DBQuery.GetObjectConnections(aCntx, csUserKeys);
        }

        /// <summary>
        /// The CentraSite key of the organization's responsible person.
        /// </summary>
        public static string GetAlfaOrgResUserCentraSiteKey(string orgRef, IAlfaContext aCntx)
        {
            // A blank or missing Responsible, or a person with no usage, yields null; otherwise
            // the ExternalID of the person's first usage is returned.
            AlfaReference userRef = GetRefValue(aCntx, new AlfaReference(orgRef), "Responsible");
            return userRef == null ? null : DBQuery.GetICUByObject(aCntx, userRef.ToString()).FirstOrDefault()?.ExternalID;
        }

        /// <summary>
        /// The organizations of the stereotype below the parent organization, with REFSTR and all
        /// their properties for matching.
        /// </summary>
        public static AlfaDataSet GetAlfaOrganizationsInfo(string parentOrg, string stereotype, CentraSiteManager csMgr)
        {
            AlfaSql sql = new AlfaSql(AlfaCSConstants.OrgClassName, "*");
            List<string> conds = new List<string>();
            // Conditions are added only for non-blank arguments and joined with spaces inside the
            // AND form. With both arguments blank there is no Where clause and every organization
            // is returned.
            if (!string.IsNullOrWhiteSpace(stereotype))
            {
                conds.Add("Stereotype = @STEREOTYPE");
                sql.SetParam("@STEREOTYPE", ToSqlValue(stereotype));
            }
            if (!string.IsNullOrWhiteSpace(parentOrg))
            {
                conds.Add(AlfaOrganization.BelongsTo + " = @PARENT");
                sql.SetParam("@PARENT", ToSqlValue(parentOrg));
            }
            if (conds.Count > 0)
            {
                sql.Where = "(AND " + string.Join(" ", conds) + ")";
            }
            return WithRefStr(csMgr.Cntx.GetDataSet(sql));
        }

        /// <summary>
        /// Persons not yet linked to the database connection.
        /// </summary>
        public static AlfaDataSet GetUnSyncAlfaUsersInfo(IAlfaContext aCntx, string dbConName)
        {
            AlfaDataSet ds = WithRefStr(aCntx.GetDataSet(new AlfaSql(AlfaCSConstants.PersonClassName, "*")));
            // Runs backwards so that removing a row does not shift the rows still to be checked.
            // Each person costs one usage query.
            for (int i = ds.Count - 1; i >= 0; i--)
            {
                if (DBQuery.GetICUByObject(aCntx, ds.GetString(i, "REFSTR"), dbConName).Count > 0)
                {
                    ds.Rows.RemoveAt(i);
                }
            }
            return ds;
        }

        /// <summary>
        /// Up to maxCount persons whose filter property holds one of the values.
        /// </summary>
        public static AlfaDataSet GetAlfaUserWithOrgSvcRIDInfo(IAlfaContext aCntx, string connectionName, int maxCount, string filterProperty, List<string> filterValues)
        {
            AlfaSql sql = new AlfaSql(AlfaCSConstants.PersonClassName, "*");
            sql.Where = "(AND " + filterProperty + " IN (@VALUES))";
            // The values are trimmed and quoted, then comma-joined into one parameter: " a " and
            // "b'c" give "'a','b''c'".
            sql.SetParam("@VALUES", string.Join(",", filterValues.Select(v => ToSqlValue(v.Trim()))));
            AlfaDataSet ds = WithRefStr(aCntx.GetDataSet(sql));
            // A maxCount of zero or less means no limit; otherwise rows are dropped from the end,
            // so 10 rows with maxCount 3 keep the first 3.
            while (maxCount > 0 && ds.Count > maxCount)
            {
                ds.Rows.RemoveAt(ds.Count - 1);
            }
            return ds;
        }

        private static string ToSqlValue(string value)
        {
            // The value is wrapped in single quotes with inner quotes doubled, so O'Brien becomes
            // 'O''Brien' and null becomes ''.
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        private static AlfaDataSet WithRefStr(AlfaDataSet ds)
        {
            // The REFSTR column is added when the query did not return one, then every row gets
            // its own reference string.
            if (ds.GetColIndex("REFSTR") < 0)
            {
                ds.AddColumn("REFSTR", AlfaValueType.Text);
            }
            int col = ds.GetColIndex("REFSTR");
            for (int i = 0; i < ds.Count; i++)
            {
                ds.Rows[i].Values[col].Set(ds[i].Reference.ToString());
            }
            return ds;
        }

        /// <summary>
        /// The row of ds whose identifier properties all equal the registry object's identifier
        /// attributes; -1 when none does.
        /// </summary>
        public static int MapAttribute(List<AttributeMapping> lstIdentifiers, object csObject, AlfaDataSet ds, CentraSiteConfig csConfig)
        {
            // The first row that matches wins, so among duplicates the order of ds decides.
            for (int i = 0; i < ds.Count; i++)
            {
                bool match = true;
                foreach (AttributeMapping map in lstIdentifiers)
                {
                    string csValue = ReflectionHelper.GetPropValue(csObject, map.CentraSiteAttribute)?.ToString();
                    // Values are read by reflection and compared case-insensitively. A blank
                    // registry value never matches, so an object missing any identifier maps to
                    // -1; an empty identifier list matches row 0 whenever ds has rows.
                    if (string.IsNullOrEmpty(csValue) || !string.Equals(csValue, ds.GetString(i, map.BriritorProperty), StringComparison.OrdinalIgnoreCase))
                    {
                        match = false;
                        break;
                    }
                }
                if (match)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
