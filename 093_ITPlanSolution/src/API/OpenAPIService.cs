/*
 * Loads services, operations, operation methods, parameters and business-data usages from the
 * model context and copies them into the plain classes declared below, which OpenAPI generation
 * reads. GetServiceInfo builds the service tree: it loads all operations, fetches their usages in
 * one query and splits them per operation, then adds each operation's methods and each method's
 * parameters. Resource names taken from paths are cleaned by RemoveResourcePrefixesAndPathParams
 * and resolved to business data either by exact name or by XML mapping rules. When several records
 * match, both FindBusinessData overloads prefer the one whose usage points at the given component
 * reference. AlfaOperation.ContentTypeMapping turns short model content names into MIME types and
 * back again.
 */
using ITPlanSolution.OpenAPI;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using Newtonsoft.Json;
using AlfaCore;
using QuanoLix;
using PrideRen;

using System.Xml.Linq;
using System.Xml;
using MibeNor;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;

namespace ITPlanSolution.API
{
    /// <summary>
    /// Stateless static helpers; every method gets the model context as a parameter and keeps
    /// nothing between calls.
    /// </summary>
    public class APIManager
    {
        /// <summary>
        /// Runs raw SQL on the BUSINESSDATA table for rows whose NAME equals resourceName. One row
        /// is returned as it is, and no rows or a null dataset give null. When several rows share
        /// the name, their usages are loaded and the data reference of the first usage whose object
        /// equals compRef wins; otherwise the first row wins. Example: two "Order" rows, with a
        /// usage linking the second to compRef, return the second.
        /// </summary>
        public static AlfaReference FindBusinessData(IAlfaContext Cntx, string resourceName, AlfaReference compRef)
        {
            // Doubling each single quote keeps the name inside the quoted literal, so Customer's
            // becomes Customer''s.
            string sql = "SELECT REFSTR,NAME FROM BUSINESSDATA WHERE NAME='"+resourceName?.Replace("'", "''")+"'";
            var oDs = Cntx.ModelSource.GetDataSetSql(sql);

            // On a null dataset the lifted comparisons here and below are false, so the method
            // falls through to return null.
            if (oDs?.Count > 1)
            {
                var oRefArr = new AlfaRefArray();

                for (int i = 0; i < oDs.Count; i++)
                {
                    oRefArr.Add(oDs.GetReference(i, "REFSTR"));
                }
                var usages = FindBusinessDataUsageByData(Cntx, oRefArr);
                if (usages == null)
                {
                    return oDs.GetReference(0, "REFSTR");
                }
                foreach (var usage in usages)
                {
                    // compRef is dereferenced here, so this branch needs a non-null component
                    // reference; the string form is compared because ObjectRef holds a string.
                    if (usage.ObjectRef.Equals(compRef.ToString()))
                    {
                        return usage.DataReference;
                    }
                }
                return oDs.GetReference(0, "REFSTR");
            }
            else if (oDs?.Count > 0)
            {
                return oDs.GetReference(0, "REFSTR");
            }
            return null;
        }

        /// <summary>
        /// Tries a class query on BusinessObject first and falls back to raw SQL on the model
        /// source's BUSINESSOBJECT table only when that returns nothing. Only the first match is
        /// used and later duplicates are ignored; null means neither query found the name.
        /// </summary>
        public static AlfaReference FindBusinessObject(IAlfaContext Cntx, string resourceName)
        {
            AlfaSql oSql = new AlfaSql("BusinessObject", "Name");
            oSql.Where = "Name='" + resourceName?.Replace("'", "''") + "'";
            var oDs = Cntx.GetDataSet(oSql);

            if(oDs != null && oDs.Count > 0)
            {
                return oDs[0].Reference;
            }
            string sql = "SELECT REFSTR,NAME FROM BUSINESSOBJECT WHERE NAME='" + resourceName?.Replace("'", "''") + "'";
            oDs = Cntx.ModelSource.GetDataSetSql(sql);
            if (oDs != null && oDs.Count > 0)
            {
                return oDs.GetReference(0, "REFSTR");
            }
            return null;
        }

        /// <summary>
        /// Sets the Type value and also adds a Type relation to businessObject, so the new instance
        /// carries the link both ways. It returns the new instance's reference.
        /// </summary>
        public static AlfaReference CreateBusinessData(IAlfaContext aCntx, AlfaReference businessObject, string businessDataName)
        {
            var oInstance = aCntx.CreateInstance("BusinessData");
            oInstance.PutValue("Name", businessDataName);
            oInstance.PutValue("Type", businessObject);
            aCntx.AddRelation(oInstance.Reference, "Type", businessObject);
            return oInstance.Reference;
        }

        /// <summary>
        /// Reads every BusinessDataUsage row whose Object matches any of the given references,
        /// keeping Data and Object as both string and reference. An empty input gives null rather
        /// than an empty list. Callers match ObjectRef against a reference's ToString().
        /// </summary>
        public static List<BusinessDataUsage> FindBusinessDataUsageByObject(IAlfaContext aCntx, AlfaRefArray objects)
        {
            if (objects.Count == 0)
                return null;

            List<BusinessDataUsage> lstBusinessDataUsage = new List<BusinessDataUsage>();
            AlfaSql oSql = new AlfaSql("BusinessDataUsage", "Data,Object,Create,IsOutput,IsInput,Read,Delete,Update,Description", "");
            oSql.Where = "Object ContainsOR "+objects.ToSqlString();
            var oDs = aCntx.GetDataSet(oSql);

            // A null dataset makes this comparison false, so the loop is skipped and an empty list
            // is returned.
            for (int i = 0; i < oDs?.Count; i++)
            {
                BusinessDataUsage businessDataUsage = new BusinessDataUsage
                {
                    DataRef = oDs.GetString(i, "Data"),
                    ObjectRef = oDs.GetString(i, "Object"),
                    Create = oDs.GetBool(i, "Create"),
                    DataReference = oDs.GetReference(i, "Data"),
                    Delete = oDs.GetBool(i, "Delete"),
                    Description = oDs.GetString(i, "Description"),
                    IsInput = oDs.GetBool(i, "IsInput"),
                    IsOutput = oDs.GetBool(i, "IsOutput"),
                    ObjectReference = oDs.GetReference(i, "Object"),
                    Read = oDs.GetBool(i, "Read"),
                    REFSTR = oDs[i].Reference,
                    Update = oDs.GetBool(i, "Update")
                };
                lstBusinessDataUsage.Add(businessDataUsage);
            }
            return lstBusinessDataUsage;
        }

        /// <summary>
        /// Same mapping as FindBusinessDataUsageByObject but filtered on the Data column. The
        /// FindBusinessData overloads use it to choose among several same-named matches. An empty
        /// input returns null.
        /// </summary>
        private static List<BusinessDataUsage> FindBusinessDataUsageByData(IAlfaContext aCntx, AlfaRefArray data)
        {
            if (data.Count == 0)
                return null;
            List<BusinessDataUsage> lstBusinessDataUsage = new List<BusinessDataUsage>();
            AlfaSql oSql = new AlfaSql("BusinessDataUsage", "Data,Object,Create,IsOutput,IsInput,Read,Delete,Update,Description", "");
            oSql.Where = "Data ContainsOR " + data.ToSqlString();
            var oDs = aCntx.GetDataSet(oSql);

            for (int i = 0; i < oDs.Count; i++)
            {
                BusinessDataUsage businessDataUsage = new BusinessDataUsage
                {
                    DataRef = oDs.GetString(i, "Data"),
                    ObjectRef = oDs.GetString(i, "Object"),
                    Create = oDs.GetBool(i, "Create"),
                    DataReference = oDs.GetReference(i, "Data"),
                    Delete = oDs.GetBool(i, "Delete"),
                    Description = oDs.GetString(i, "Description"),
                    IsInput = oDs.GetBool(i, "IsInput"),
                    IsOutput = oDs.GetBool(i, "IsOutput"),
                    ObjectReference = oDs.GetReference(i, "Object"),
                    Read = oDs.GetBool(i, "Read"),
                    REFSTR = oDs[i].Reference,
                    Update = oDs.GetBool(i, "Update")
                };
                lstBusinessDataUsage.Add(businessDataUsage);
            }
            return lstBusinessDataUsage;
        }

        /// <summary>
        /// Returns the ServiceOperationMethod rows tied to one operation, or null for a null or
        /// empty reference; GetServiceInfo checks for both null and zero count before walking the
        /// result.
        /// </summary>
        private static List<AlfaOperationMethod> GetAlfaOpeartionMethods(IAlfaContext aCntx, AlfaReference operationRef)
        {
            if (operationRef == null || operationRef.IsEmpty)
            {
                return null;
            }
            AlfaSql oSql = new AlfaSql("ServiceOperationMethod", "Name,Description,Service,Stereotype,Binding,Operation");
            oSql.Where = "Operation ContainsOR " + operationRef.ToSqlString();
            List<AlfaOperationMethod> lstOperationMethods = new List<AlfaOperationMethod>();
            var oDs = aCntx.GetDataSet(oSql);
            for (int i = 0; i < oDs.Count; i++)
            {
                var oMethodInst = new AlfaOperationMethod
                {
                    Name = oDs.GetString(i, "Name"),
                    Description = oDs.GetString(i, "Description"),
                    Binding = oDs.GetString(i, "Binding"),
                    Operation = oDs.GetReference(i, "Operation"),
                    Service = oDs.GetReference(i, "Service"),
                    Stereotype = oDs.GetString(i, "Stereotype"),
                    REFSTR = oDs[i].Reference
                };
                lstOperationMethods.Add(oMethodInst);
            }
            return lstOperationMethods;
        }

        /// <summary>
        /// Loads the ServiceOperationMethodParameter rows of one method, including the business
        /// data and attribute links each parameter may carry. A null or empty method reference
        /// gives null.
        /// </summary>
        public static List<AlfaOperationMethodParam> GetAlfaOpeartionMethodParam(IAlfaContext aCntx, AlfaReference methodRef)
        {
            if (methodRef == null || methodRef.IsEmpty)
            {
                return null;
            }
            AlfaSql oSql = new AlfaSql("ServiceOperationMethodParameter", "Name,Description,Service,Method,Mandatory,DataType,Type,BusinessData,BusinessDataAttribute");
            oSql.Where = "Method ContainsOR " + methodRef.ToSqlString();
            List<AlfaOperationMethodParam> lstOperationMethodParams = new List<AlfaOperationMethodParam>();
            var oDs = aCntx.GetDataSet(oSql);
            for (int i = 0; i < oDs.Count; i++)
            {
                var oMethodInst = new AlfaOperationMethodParam
                {
                    Name = oDs.GetString(i, "Name"),
                    Description = oDs.GetString(i, "Description"),
                    Mandatory = oDs.GetBool(i, "Mandatory"),
                    Method = oDs.GetReference(i, "Method"),
                    Service = oDs.GetReference(i, "Service")
                };
                string sDataType = oDs.GetString(i, "DataType");
                // Blank or whitespace-only data types become null, so readers test a single case.
                oMethodInst.DataType = string.IsNullOrWhiteSpace(sDataType) ? null : sDataType;
                oMethodInst.Type = oDs.GetString(i, "Type");
                oMethodInst.REFSTR = oDs[i].Reference;
                oMethodInst.BusinessData = oDs.GetReference(i, "BusinessData");
                oMethodInst.BusinessDataAttribute = oDs.GetReference(i, "BusinessDataAttribute");
                lstOperationMethodParams.Add(oMethodInst);
            }
            return lstOperationMethodParams;
        }

        /// <summary>
        /// Loads the given ServiceOperation instances by reference; an empty list gives null. The
        /// produced and consumed content arrays are turned into MIME types through GetContentType.
        /// </summary>
        public static List<AlfaOperation> GetAlfaOpeartions(IAlfaContext aCntx, AlfaRefArray operationRefs)
        {
            if (operationRefs.Count == 0)
                return null;
            var oSql1 = new AlfaSelectSql("ServiceOperation", operationRefs, "Name,Input,Output,Service,Description,DataTypes,Stereotype,ResourcePath,ProducedContent,ConsumedContent");
            List<AlfaOperation> lstAlfaOperations = new List<AlfaOperation>();
            var oDs1 = aCntx.GetDataSet(oSql1);
            for (int i = 0; i < oDs1.Count; i++)
            {
                AlfaOperation operation = new AlfaOperation
                {
                    Name = oDs1.GetString(i, "Name"),
                    DataTypes =oDs1.GetString(i, "DataTypes"),
                    Description = oDs1.GetString(i, "Description"),
                    Input = oDs1.GetString(i, "Input"),
                    Output = oDs1.GetString(i, "Output"),
                    Service = oDs1.GetReference(i, "Service"),
                    Stereotype = oDs1.GetString(i, "Stereotype"),
                    ResourcePath = oDs1.GetString(i, "ResourcePath"),
                    REFSTR = oDs1[i].Reference,
                    Produces = GetContentType(oDs1.GetStrArray(i, "ProducedContent")),
                    Consumes = GetContentType(oDs1.GetStrArray(i, "ConsumedContent"))
                };
                lstAlfaOperations.Add(operation);
            }
            return lstAlfaOperations;
        }

        /// <summary>
        /// Maps each model content name to its MIME type by case-insensitive key lookup, and drops
        /// unknown names. Example: ["JSON", "Image", "csv"] gives ["application/json",
        /// "image/jpeg"]. Null or empty input gives an empty list, never null.
        /// </summary>
        private static List<string> GetContentType(AlfaStrArray oInArray)
        {
            List<string> lstOpContentType = new List<string>();
            if (oInArray != null && oInArray.Count > 0)
            {
                oInArray.ToArray()?.ToList()?.ForEach(item =>
                {
                    // With no matching key, FirstOrDefault yields the default pair whose Value is
                    // null, and the whitespace check below filters it out.
                    var contentType = AlfaOperation.ContentTypeMapping.FirstOrDefault(s => string.Equals(item.ToString(), s.Key, StringComparison.OrdinalIgnoreCase));
                    if (!string.IsNullOrWhiteSpace(contentType.Value))
                    {
                        lstOpContentType.Add(contentType.Value);
                    }
                });
            }
            return lstOpContentType;
        }
        /// <summary>
        /// Turns a resource path into a bare resource name. It removes the configured prefixes,
        /// then one leading slash, then every {param} placeholder. It then collapses double slashes
        /// and removes one trailing slash. Example with prefix "/api": "/api/orders/{id}" becomes
        /// "/orders/{id}", then "orders/{id}", then "orders/", and finally "orders". Blank paths
        /// return string.Empty.
        /// </summary>
        public static string RemoveResourcePrefixesAndPathParams(PrefixesToIgnoreOnResouceMapping prefixes, string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }
            string resText = path;
            if (prefixes != null)
            {
                var orderedPrefixes = prefixes.Value.OrderBy(p => p.Length);
                foreach (var prefix in prefixes.Value)
                {
                    // Each prefix is a case-insensitive regex pattern and is removed wherever it
                    // occurs, not only at the start, so regex metacharacters in a prefix take
                    // effect.
                    resText = Regex.Replace(resText, prefix, string.Empty, RegexOptions.IgnoreCase);
                }
            }
            if (resText.StartsWith("/"))
            {
                resText = resText.Remove(0, 1);
            }
            // The lazy quantifier removes each brace group on its own; a greedy one would also
            // wipe the text between "{a}/x/{b}".
            resText = Regex.Replace(resText, "{.*?}", string.Empty);
            // Removing a placeholder between slashes leaves "//". Replacements do not overlap, so
            // "///" becomes "//" rather than "/".
            resText = Regex.Replace(resText, @"//", "/");
            if (resText.EndsWith("/"))
            {
                resText = resText.Remove(resText.Length - 1, 1);
            }
            return resText;
        }

        /// <summary>
        /// Removes a single leading slash only; resourcePath must not be null, since StartsWith is
        /// called on it directly.
        /// </summary>
        public static string GetValidResourceName(string resourcePath)
        {
            if (resourcePath.StartsWith("/"))
            {
                return resourcePath.Remove(0, 1);
            }
            return resourcePath;
        }

        /// <summary>
        /// Builds an AlfaService from a service instance; Name is read without a null check, so the
        /// instance must have one. Protocols stays null when the service lists none. With
        /// operations, usages are attached per operation and Operation is filled. Without
        /// operations, only the service-level BusinessDataUsage list is filled.
        /// </summary>
        public static AlfaService GetServiceInfo(IAlfaContext aCntx, AlfaReference serRef)
        {
            AlfaService oService = new AlfaService();
            var oInstance = aCntx.GetInstance(serRef);
            oService.Name = oInstance.GetStrValue("Name").ToString();
            oService.Version = oInstance.GetStrValue("Version")?.ToString();
            oService.Description = oInstance.GetValue("Description")?.ToString();
            oService.Stereotype = oInstance.GetValue("Stereotype")?.ToString();
            oService.REFSTR = oInstance.Reference;
            oService.TargetNamespace = oInstance.GetValue("TargetNamespace")?.ToString();
            oService.Namespaces = oInstance.GetTextValue("Namespaces")?.ToString();
            oService.Produces = GetContentType(aCntx.GetStrArrayValue(oInstance.Reference, "ProducedContent"));
            oService.Consumes = GetContentType(aCntx.GetStrArrayValue(oInstance.Reference, "ConsumedContent"));
            var protocols = aCntx.GetStrArrayValue(oInstance.Reference, "Protocols");
            if (protocols!= null && protocols.Count > 0)
            {
                oService.Protocols = new List<string>();
                foreach (var protocol in protocols)
                {
                    oService.Protocols.Add(protocol);
                }
            }

            var operations = aCntx.GetRefArrayValue(serRef, "Operations");
            if (operations.Count > 0)
            {
                oService.Operation = GetAlfaOpeartions(aCntx, operations);
                // Fetches the usages for all operations in one query; the loop below splits them
                // by comparing ObjectRef with each operation's reference string.
                var businessDataUsages = FindBusinessDataUsageByObject(aCntx, operations);
                foreach (var alfaOperation in oService.Operation)
                {
                    alfaOperation.BusinessDataUsage = businessDataUsages.Where(s => s.ObjectRef.Equals(alfaOperation.REFSTR.ToString())).ToList();
                    alfaOperation.OperationMethod = GetAlfaOpeartionMethods(aCntx, alfaOperation.REFSTR);
                    if (alfaOperation.OperationMethod != null && alfaOperation.OperationMethod.Count > 0)
                    {
                        foreach (var method in alfaOperation.OperationMethod)
                        {
                            method.OperationMethodParam = GetAlfaOpeartionMethodParam(aCntx, method.REFSTR);
                        }
                    }
                }
            }
            else
            {
                oService.BusinessDataUsage = FindBusinessDataUsageByObject(aCntx,new AlfaRefArray(serRef));
            }
            return oService;
        }

        /// <summary>
        /// Deserializes the XML text with XmlSerializer, as used for ServiceResourceMapping
        /// configuration. It returns default(T) if the result is not a T.
        /// </summary>
        public static T XmlDeserialize<T>(string xmlString)
        {
            T returnedXmlClass = default(T);

            var serialize = new XmlSerializer(typeof(T));
            StringReader reader = new StringReader(xmlString);
            object obj = serialize.Deserialize(reader);
            if (obj is T r)
                returnedXmlClass = (T)r;
            reader.Close();

            return returnedXmlClass;
        }

        /// <summary>
        /// Reverses GetContentType by turning MIME types back into model content names through an
        /// exact, case-sensitive match on the mapping's values. Unknown types are kept unchanged.
        /// Example: ["application/xml", "text/csv"] gives ["xml", "text/csv"]. Null input gives an
        /// empty array.
        /// </summary>
        public static AlfaStrArray MapContentType(IList<string> exContentTypes)
        {
            AlfaStrArray contentTypeArray = new AlfaStrArray();
            if (exContentTypes != null)
            {
                foreach (var contentType in exContentTypes)
                {
                    string type = AlfaOperation.ContentTypeMapping
                        .FirstOrDefault(s => s.Value.Equals(contentType)).Key;
                    contentTypeArray.Add(string.IsNullOrWhiteSpace(type)?contentType:type);
                }
            }
            return contentTypeArray;
        }

        /// <summary>
        /// Resolves a resource name through the XML mapping rules. Each rule's Properties template,
        /// such as "{Name}", is filled from every row of the rule's class and compared with the
        /// name. Rules are visited in Priority order, and all hits from every rule are collected before
        /// one is chosen.
        /// </summary>
        public static AlfaReference FindBusinessData(IAlfaContext Cntx, ServiceResourceMapping resourceMappings, string resourceName, AlfaReference compRef)
        {
            int BusinessDataClassId = Cntx.GetClassId("BusinessData");
            List<AlfaReference> lstOutRef = new List<AlfaReference>();
            // Priorities are sorted in ascending order, so lower numbers are tried first, and
            // their hits come first in lstOutRef.
            var orderedResouceMappings = resourceMappings.ResourceMapping.OrderBy(s => s.Priority);
            foreach (var resourceMapping in orderedResouceMappings)
            {
                // Collects the names inside braces, e.g. "{Name} v{Version}" gives ["Name",
                // "Version"], which become the comma-separated column list of the query.
                var properties = Regex.Matches(resourceMapping.Properties, @"\{([^}]*)\}").Cast<Match>()
                    .Select(match => match.Groups[1].Value).ToList();
                var strProperties = BuildString(properties, ",");
                AlfaSql oSql = new AlfaSql(resourceMapping.Class, strProperties, "");
                var oDs = Cntx.ModelSource.GetDataSet(oSql);

                if (!AlfaDataSet.IsNullOrEmpty(oDs))
                {
                    for (int i = 0; i < oDs.Count; i++)
                    {
                        // The template is refilled for each row; a placeholder whose value is null
                        // stays in the text as written, such as "{Version}".
                        string resName = resourceMapping.Properties;
                        foreach (var property in properties)
                        {
                            var strValue = oDs.GetString(i, property);
                            if (strValue != null)
                            {
                                resName = resName.Replace("{" + property + "}", strValue);
                            }
                        }
                        // A blank MatchType counts as FullString, a case-insensitive equality
                        // test. Any MatchType other than FullString or SubString adds no hits.
                        if (string.IsNullOrWhiteSpace(resourceMapping.MatchType) || resourceMapping.MatchType.Equals(ResourceMatchType.FullString.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            if (resourceName.Equals(resName, StringComparison.OrdinalIgnoreCase))
                            {
                                lstOutRef.Add(oDs[i].Reference);
                            }
                        }
                        else if (resourceMapping.MatchType.Equals(ResourceMatchType.SubString.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            // SubString checks that the filled template occurs inside
                            // resourceName, not the reverse. Example: template "{Name}", row value
                            // "Order", and resource "OrderItems" give a hit.
                            if (resourceName.IndexOf(resName, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                lstOutRef.Add(oDs[i].Reference);
                            }
                        }
                    }
                }
            }
            if (lstOutRef.Count > 1)
            {
                // Only hits of the BusinessData class count here, because rules may query other
                // classes. Example: hits [a BusinessObject, a BusinessData] return the
                // BusinessObject, since it came first.
                var iCount = lstOutRef.Count(s => s.ClassId == BusinessDataClassId);
                if (iCount > 1)
                {
                    // Without a component reference there is nothing to tell the hits apart, so
                    // the first hit in priority order is taken.
                    if (AlfaReference.IsNullOrEmpty(compRef))
                    {
                        return lstOutRef[0];
                    }
                    // Usages are requested for every hit, including hits of other classes.
                    var usages = FindBusinessDataUsageByData(Cntx, new AlfaRefArray(lstOutRef));
                    if (usages == null)
                    {
                        return lstOutRef[0];
                    }
                    foreach (var usage in usages)
                    {
                        if (usage.ObjectRef.Equals(compRef.ToString()))
                        {
                            return usage.DataReference;
                        }
                    }
                    return lstOutRef[0];
                }
                return lstOutRef[0];
            }
            else if (lstOutRef.Count == 1)
            {
                return lstOutRef[0];
            }
            return null;
        }

        /// <summary>
        /// string.Join calls ToString on each element, placing delim between items and adding none
        /// at the ends.
        /// </summary>
        private static string BuildString<T>(IEnumerable<T> self, string delim)
        {
            return string.Join(delim, self);
        }
    }

    /// <summary>
    /// Carries the service instance, the XML mapping configuration, a string-keyed map of business
    /// data references and the model context together as one object; nothing in this file fills it.
    /// </summary>
    public class APIContext
    {
        public AlfaInstance ServiceInst;
        public DataTypeMapping DataTypeMapping;
        public ServiceResourceMapping ServiceResourceMapping;
        public Dictionary<string, AlfaReference> BusinessData;
        public IAlfaContext aCntx;
    }

    /// <summary>
    /// One mapping rule: Class is the class queried, Properties is the {column} template, Priority
    /// orders the rules with lower values first, and MatchType is compared with ResourceMatchType
    /// names.
    /// </summary>
    [XmlRoot(ElementName = "ResourceMapping")]
    public class ResourceMapping
    {

        [XmlAttribute(AttributeName = "Class")]
        public string Class { get; set; }

        [XmlAttribute(AttributeName = "Priority")]
        public int Priority { get; set; }

        [XmlAttribute(AttributeName = "Properties")]
        public string Properties { get; set; }

        [XmlAttribute(AttributeName = "MatchType")]
        public string MatchType { get; set; }
    }

    /// <summary>
    /// Root of the XML configuration; XmlDeserialize&lt;ServiceResourceMapping&gt; fills it, and
    /// FindBusinessData walks its ResourceMapping list.
    /// </summary>
    [XmlRoot(ElementName = "ServiceResourceMapping")]
    public class ServiceResourceMapping
    {

        [XmlElement(ElementName = "PrefixesToIgnoreOnResouceMapping")]
        public PrefixesToIgnoreOnResouceMapping PrefixesToIgnoreOnResouceMapping { get; set; }

        [XmlElement(ElementName = "ResourceMapping")]
        public List<ResourceMapping> ResourceMapping { get; set; }

        [XmlElement(ElementName = "DataTypeMappings")]
        public DataTypeMappings DataTypeMappings { get; set; }

        [XmlElement(ElementName = "BusinessDataAttributeParameterIdentifier")]
        public BusinessDataAttributeParameterIdentifier BusinessDataAttributeParameterIdentifier { get; set; }
    }

    [XmlRoot(ElementName = "BusinessDataAttributeParameterIdentifier")]
    public class BusinessDataAttributeParameterIdentifier
    {

        [XmlAttribute(AttributeName = "Values")]
        public string Values { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// As a nested element, this type is read under the name set on the ServiceResourceMapping
    /// property; its XmlRoot name applies only when it is deserialized as a root. Each Value is
    /// used as a regex pattern.
    /// </summary>
    [XmlRoot(ElementName = "PrefixToIgnoreOnResouceMapping")]
    public class PrefixesToIgnoreOnResouceMapping
    {

        [XmlElement(ElementName = "Value")]
        public List<string> Value { get; set; }
    }

    [XmlRoot(ElementName = "DataTypeMappings")]
    public class DataTypeMappings
    {

        [XmlElement(ElementName = "DataTypeMapping")]
        public List<DataTypeMapping> DataTypeMapping { get; set; }
    }

    [XmlRoot(ElementName = "DataType")]
    public class DataType
    {

        [XmlAttribute(AttributeName = "BriritorPropertyType")]
        public string BriritorPropertyType { get; set; }

        [XmlAttribute(AttributeName = "ExternalPropertyType")]
        public string ExternalPropertyType { get; set; }
    }

    [XmlRoot(ElementName = "AttributeDataType")]
    public class AttributeDataType
    {

        [XmlAttribute(AttributeName = "BriritorAttributeType")]
        public string BriritorAttributeType { get; set; }

        [XmlAttribute(AttributeName = "ExternalPropertyType")]
        public string ExternalPropertyType { get; set; }
    }

    /// <summary>
    /// Groups the DataType and AttributeDataType pairs under a BriritorStereotype attribute.
    /// </summary>
    [XmlRoot(ElementName = "DataTypeMapping")]
    public class DataTypeMapping
    {

        [XmlElement(ElementName = "DataType")]
        public List<DataType> DataType { get; set; }

        [XmlElement(ElementName = "AttributeDataType")]
        public List<AttributeDataType> AttributeDataType { get; set; }

        [XmlAttribute(AttributeName = "BriritorStereotype")]
        public string BriritorStereotype { get; set; }
    }

    /// <summary>
    /// GetServiceInfo fills either Operation or the service-level BusinessDataUsage, never both.
    /// </summary>
    public class AlfaService
    {
        public string Name;
        public string Description;
        public string Version;
        public string Stereotype;
        public string Namespaces;
        public string TargetNamespace;
        public AlfaReference REFSTR;
        public List<BusinessDataUsage> BusinessDataUsage;
        public List<AlfaOperation> Operation;
        public List<string> Produces;
        public List<string> Consumes;
        public List<string> Protocols;
    }

    public class AlfaOperation
    {
        public AlfaReference REFSTR;
        /// <summary>
        /// Keys are model content names and values are MIME types. GetContentType matches keys
        /// case-insensitively, and MapContentType matches values exactly.
        /// </summary>
        public static readonly Dictionary<string, string> ContentTypeMapping = new Dictionary<string, string>
        {
            {"json", "application/json"},
            {"xml", "application/xml"},
            {"zip", "application/zip"},
            {"Audio", "audio/basic"},
            {"Image", "image/jpeg"},
            {"Text", "text/plain"},
            {"Video", "video/mpeg"}
        };

        public string Name;
        public string Description;
        public string Stereotype;
        public string Input;
        public string Output;
        public AlfaReference Service;
        public string MethodType;
        public string DataTypes;
        public string ResourcePath;
        public List<string> Produces;
        public List<string> Consumes;
        public List<BusinessDataUsage> BusinessDataUsage;
        public List<AlfaOperationMethod> OperationMethod;
    }

    public class AlfaOperationMethod
    {
        public AlfaReference REFSTR;
        public string Name;
        public string Description;
        public string Stereotype;
        public AlfaReference Operation;
        public AlfaReference Service;
        public string Binding;
        public string PortType;
        public string MethodType;
        public List<AlfaOperationMethodParam> OperationMethodParam;
    }

    public class AlfaOperationMethodParam
    {
        public AlfaReference REFSTR;
        /// <summary>
        /// Maps parameter Type labels to lower-case or camel-case forms, so "Form Data" becomes
        /// "formData".
        /// </summary>
        public static readonly Dictionary<string, string> TypeMapping = new Dictionary<string, string>
        {
            {"Input", "input"},
            {"Output", "output"},
            {"Path", "path"},
            {"Form Data", "formData"},
            {"Cookie", "cookie"},
            {"Query", "query"},
            {"Body", "body"},
            {"Header", "header"}
        };

        public string Name;
        public string Description;
        public string Type;
        public bool Mandatory;
        public AlfaReference Service;
        public AlfaReference Method;
        public string DataType;
        public AlfaReference BusinessData;
        public string BusinessDataName;
        public AlfaReference BusinessDataAttribute;
    }

    /// <summary>
    /// ObjectRef and DataRef hold the string forms that the lookups compare with a reference's
    /// ToString(). RemoveBusinessDataFromPath starts true.
    /// </summary>
    public class BusinessDataUsage
    {
        public AlfaReference REFSTR;
        public string Description;
        public string ObjectRef;
        public string DataRef;
        public AlfaReference ObjectReference;
        public AlfaReference DataReference;
        public bool Create;
        public bool Read;
        public bool Update;
        public bool Delete;
        public bool IsInput;
        public bool IsOutput;
        public bool RemoveBusinessDataFromPath { get; set; } = true;
        public RESTHTTPMethod oHttpVerb;
    }

    public class AlfaBusinessData
    {
        public AlfaReference REFSTR;
        public string Name;
        public string Description;
        public string Version;
        public AlfaRealArray Attributes;
        public AlfaRealArray Type;
    }

    public class AlfaBusinessDataAttribute
    {
        public AlfaReference REFSTR;
        public string Name;
        public string Description;
        public string Type;
        public string Size;
        public string Index;
        public AlfaReference Source;
        public AlfaReference Reference;
    }
}
