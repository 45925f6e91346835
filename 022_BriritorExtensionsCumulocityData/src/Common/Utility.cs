/*
 * Static helpers for reading Cumulocity inventory. They convert JSON to XML, fetch the
 * device-group id-to-name map through a paging HTTP client, flatten XML into Property rows linked
 * by parent ids, and build the inventory query string from a data connection's filters. The map
 * returned by GetAllGroups has the shape GetInventoryFilterQuery reads from
 * ICumulocityContext.groupInfo. startTimer and stopTimer share one static Stopwatch. stopTimer and
 * writeText append lines to a fixed trace file and ignore write failures.
 */
using Briritor.Extensions.CumulocityDataGetter.Interfaces;
using Briritor.Extensions.CumulocityDataGetter.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Briritor.Extensions.CumulocityDataGetter.Common
{
    public static class Utility
    {
        public static XmlDocument JSONTOXML(string json)
        {
            // The JSON is wrapped under a "Cumulocity" root element, so several top-level
            // properties still fit under one XML root.
            XmlDocument doc = JsonConvert.DeserializeXmlNode(json, "Cumulocity");
            JObject o = JObject.Parse(json);
            return doc;
        }

        public static Dictionary<string, string> GetAllGroups(c8yHTTPClient client)
        {
            // Keys are group ids compared ignoring case; Add throws if an id repeats.
            Dictionary<string, string> q = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            NameValueCollection nv = new NameValueCollection();
            nv.Add(InventoryAPI.withParents, "true");
            nv.Add(c8yRESTAPI.withTotalPages, "true");
            nv.Add(c8yRESTAPI.pageSize, client.pageSize.ToString());

            // These settings are written onto the passed-in client object, so they stay in place
            // for any later use of it.
            client.resourceURL = InventoryAPI.resourceURL;
            client.method = "GET";

            nv.Add(InventoryAPI.fragmentType, InventoryAPI.fragmentGroup);

            client.queryString = nv;

            List<System.Net.Http.HttpResponseMessage> res = new List<System.Net.Http.HttpResponseMessage>();
            // All responses are collected before any is read, so the finally block can dispose
            // every one of them even if parsing fails part way.
            res.AddRange(client.getHttpClientResponses());

            try
            {
                foreach (System.Net.Http.HttpResponseMessage httpResponseMessage in res)
                {
                    // Result blocks until the response body has been read.
                    jGroupObject group = JsonConvert.DeserializeObject<jGroupObject>(httpResponseMessage.Content.ReadAsStringAsync().Result);

                    foreach (JGroup item in group.managedObjects)
                    {
                        q.Add(item.id, item.name);
                    }
                }
            }
            finally
            {
                foreach (System.Net.Http.HttpResponseMessage httpResponseMessage in res)
                    httpResponseMessage?.Dispose();
            }

            // When no groups are found the result is null, not an empty map;
            // GetInventoryFilterQuery checks groupInfo for null before using it.
            if (q.Count > 0)
                return q;
            else
                return null;
        }

        /// <summary>
        /// Walks the XML depth first and appends one Property per element to ls_pp. propertyIndex
        /// is passed by reference, so ids stay unique and increasing across the whole recursion. id
        /// carries the managed object id down to all descendants.
        /// </summary>
        public static void ConvertXmlToTable(XElement element, List<Property> ls_pp, ref int propertyIndex, string dataConnection, string connection, Property pp = null, string id = null)
        {
            foreach (XElement child in element.Elements())
            {
                // Descendants counts child elements only, so an element holding just text, or
                // nothing, is a leaf, and its text becomes the value.
                if (child.Descendants().Count() == 0)
                {
                    Property p = new Property();
                    p.property_id = (propertyIndex);
                    propertyIndex = propertyIndex + 1;
                    p.name = child.Name.LocalName;

                    if (pp != null)
                        p.parent = pp.property_id;

                    p.value = child.Value;
                    p.managedObject_id = id;
                    p.connection = connection;
                    p.dataConnection = dataConnection;

                    // Need to have better structure - this is to make the jtl work
                    p.name = child.Name.LocalName;
                    ls_pp.Add(p);
                }
                else
                {
                    Property pt = new Property();
                    pt.property_id = (propertyIndex);
                    propertyIndex = propertyIndex + 1;
                    pt.name = child.Name.LocalName;

                    // True only for children of the top element, i.e. each managed object, whose
                    // own id child element becomes the id for it and everything below it; deeper
                    // elements keep the id passed in.
                    if (child?.Parent?.Parent == null)
                    {
                        id = child?.Elements().Where(s => s.Name.LocalName.Equals("id")).Select(s => s.Value).FirstOrDefault();
                    }

                    if (pt.name.Equals("managedObjects"))
                    {
                        // Managed object rows carry their object's id as their value.
                        pt.value = id;
                    }

                    pt.managedObject_id = id;
                    pt.connection = connection;
                    pt.dataConnection = dataConnection;

                    // pt's id is taken before the recursion, so it is lower than every
                    // descendant's id, while pt itself is appended after them; e.g. starting at 0,
                    // a managedObjects element with leaves id and name gets 0, the leaves get 1
                    // and 2, and ls_pp ends with id, name, managedObjects.
                    ConvertXmlToTable(child, ls_pp, ref propertyIndex, dataConnection, connection, pt, id);

                    // Add the parent after as we want to make sure the all the child properties id are lower than the parent
                    if (pp != null)
                        pt.parent = pp.property_id;

                    ls_pp.Add(pt);
                }
            }
        }

        /// <summary>
        /// One stopwatch for the whole process: startTimer restarts it from zero, and stopTimer
        /// measures from the most recent start.
        /// </summary>
        private static Stopwatch stopWatch = new Stopwatch();

        public static void startTimer()
        {
            // Stop and Reset bring a running watch back to zero, so the next measurement starts
            // fresh.
            if (stopWatch.IsRunning)
            {
                stopWatch.Stop();
                stopWatch.Reset();
            }

            stopWatch.Start();
        }

        public static void stopTimer(string data = "")
        {
            stopWatch.Stop();
            TimeSpan ts = stopWatch.Elapsed;

            try
            {
                // Appends to a fixed file path; any exception from opening or writing is swallowed
                // so a failed write does not reach the caller, and the watch is reset either way.
                using (FileStream fsOut = new FileStream(@"c:\trace.log", FileMode.Append, FileAccess.Write))

                using (StreamWriter sw = new StreamWriter(fsOut))
                    sw.WriteLine(data + " Execution time" + ":" + ts.ToString(@"hh\:mm\:ss\.fff"));
            }
            catch (Exception)
            {
            }

            stopWatch.Reset();
        }

        /// <summary>
        /// Log Helpers - to help with any debugging in future
        /// </summary>
        /// <param name="data"></param>
        public static void writeText(string data)
        {
            try
            {
                using (FileStream fsOut = new FileStream(@"c:\trace.log", FileMode.Append, FileAccess.Write))
                using (StreamWriter sw = new StreamWriter(fsOut))
                    sw.WriteLine(data);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// jt[token] returns the property's value, so its Parent is the JProperty and removing it
        /// drops both name and value; names that are not present are skipped by the
        /// null-conditional.
        /// </summary>
        public static void RemoveTokens(List<string> tokens, JToken jt)
        {
            foreach (string token in tokens)
                jt[token]?.Parent.Remove();
        }

        /// <summary>
        /// This methods returns the inventory query that will be run 
        /// Cummlocity supports type, device / asset and group names all with an OR restriction
        /// example q=(type eq 'my_Asset' or (has(c8y_Hardware) or has((has(c8y_IsDeviceGroup)))))
        /// </summary>
        /// <param name="dCon"></param>
        /// <returns></returns>
        public static string GetInventoryFilterQuery(DataConnection dCon, ICumulocityContext cy8Cntx)
        {
            // Each filter becomes one bracketed OR clause and the clauses are joined with "and";
            // e.g. fragment types c8y_Hardware and c8y_Software plus type my_Asset give
            // ((has(c8y_Hardware) or has(c8y_Software)) and (type eq 'my_Asset')).
            Inventory i = dCon.Inventory;
            StringBuilder q = new StringBuilder();
            List<string> lsQuery = new List<string>();
            string netChange = null;

            foreach (FilterV2 item in i.Filter)
            {
                switch (item.Type)
                {
                    case FilterTypeValues.fragmentType:
                        String s = "(has(" + String.Join(") or has(", item.Value) + "))";
                        lsQuery.Add(s);
                        break;

                    case FilterTypeValues.type:
                        String ss = "(type eq '" + String.Join("' or type eq '", item.Value) + "')";
                        lsQuery.Add(ss);
                        break;

                    // Group names are turned into ids by reverse lookup in groupInfo and names not
                    // found are dropped; when none remain, or groupInfo is null, the method
                    // throws. If two groups share a name, the first key found is used.
                    case FilterTypeValues.group:
                        List<string> lsGroups = new List<string>();

                        // Change to make the groups unique
                        if (cy8Cntx.groupInfo != null)
                        {
                            foreach (string group in item.Value)
                            {
                                if (cy8Cntx.groupInfo.Values.Contains(group))
                                {
                                    var key = cy8Cntx.groupInfo.Where(x => x.Value == group).FirstOrDefault().Key;
                                    lsGroups.Add(key);
                                }
                            }
                        }

                        if (lsGroups.Count > 0)
                        {
                            var sr = "(bygroupid(" + String.Join(") or bygroupid(", lsGroups) + "))";
                            lsQuery.Add(sr);
                        }
                        else
                            throw new Helpers.AlfaDataGetterException($"{Helpers.CommonUtils.GetCurrentMethodName()}{Helpers.ExtensionsTr.Translate("Invalid group filter value.", true)}");

                        break;

                    default:
                        break;
                }
            }

            // The net change value is URL-escaped and is only used when the data connection has
            // Netchange set.
            if (!string.IsNullOrWhiteSpace(cy8Cntx.c8yConfig.dtNetChange))
                netChange = Uri.EscapeDataString(cy8Cntx.c8yConfig.dtNetChange);

            if (lsQuery.Count > 0)
            {
                q.Append("("+ string.Join(" and ", lsQuery) + ")");

                if (!string.IsNullOrWhiteSpace(netChange) && dCon.Netchange)
                {
                    // The filter clause gets an extra outer bracket so the date clause joins it at
                    // the same level; e.g. (A and B) becomes ((A and B) and (lastUpdated.date ge
                    // X)).
                    q.Insert(0, "(");
                    q.Append(" and (lastUpdated.date ge " + netChange + "))");
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(netChange) && dCon.Netchange)
                {
                    q.Append("(lastUpdated.date ge " + netChange + ")");
                }
            }

            // With no filters and no net change, the result is an empty string.
            return q.ToString();
        }
    }
}
