/*
 * Turns external API descriptions into repository records, looks up integration connection usages,
 * formats error text and builds a deviation report between repository and master operations.
 * Imports flow from InsertOperations to InsertOperationMethods, which calls
 * MapAlfaDataTypeAndBusinessData before InsertOperationMethodParams so that each parameter is
 * written with its mapped data type and business data reference. The query helpers build Where
 * clauses by string concatenation and pass string values through EscapeSqlValue. The static
 * JsonSerializerSettings is built once and shared by the HTTP overloads of GetExceptionMessage.
 * GetMasterDeviationReport appends a three-level tree of rows (operation, method, parameter) to a
 * caller's data set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlan;
using ITPlanSolution;
using ITPlanSolution.API;
using Newtonsoft.Json;

namespace Briritor.Extensions.Helpers
{

    public static class APIExManager
    {
        /// <summary>
        /// Shared by the HTTP overloads of GetExceptionMessage. Because null values are ignored,
        /// any ErrorMsg field left unset is dropped from the JSON instead of being written as null.
        /// In non-trace mode these are RequestUrl and ResponseContent, and for an extension with no
        /// case, Extension as well.
        /// </summary>
        static JsonSerializerSettings settings;

        /// <summary>
        /// Runs once before the first use of the class, so settings is ready before any
        /// GetExceptionMessage overload serializes.
        /// </summary>
        static APIExManager()
        {
            settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
        }

        /// <summary>
        /// Class queried by the usage lookups below, as the first argument of each AlfaSql built on
        /// it.
        /// </summary>
        const string CLASS_USAGE = "IntegrationConnectionUsage";

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted literal. For example, a'b
        /// becomes a''b. A null input returns null, which adds nothing when concatenated.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Parses a fragment whose top-level elements describe the parameters. The fragment is
        /// wrapped in a Root element so that several sibling elements form one document. Null or
        /// whitespace input, or input that fails to parse, yields an empty list. For example,
        /// &lt;id&gt;string&lt;/id&gt;&lt;count&gt;int&lt;/count&gt; gives two parameters,
        /// id:string and count:int. &lt;Order&gt;&lt;id/&gt;&lt;/Order&gt; gives one parameter,
        /// Order, whose BusinessData is also Order.
        /// </summary>
        public static List<APIOperationMethodParameter> GetSOAPOperationParams(string xml)
        {
            List<APIOperationMethodParameter> methodParams = new List<APIOperationMethodParameter>();
            if (!string.IsNullOrWhiteSpace(xml))
            {
                XElement rootElement = null;
                try
                {
                    rootElement = XElement.Parse("<Root>" + xml + "</Root>");
                }
                catch
                {
                    // Any parse failure is swallowed, and the empty root gives no elements, so the
                    // method returns an empty list rather than throwing.
                    rootElement = XElement.Parse("<Root></Root>");
                }
                // A lone top-level element is the only case in which nested children are read as a
                // business object. With two or more elements, each is taken as a simple typed
                // value.
                if (rootElement.Elements().Count() == 1)
                {
                    if (rootElement.Elements().First().HasElements)
                    {
                        // A lone element with children names a structure: BusinessData is set to
                        // its name and DataType stays null, so MapAlfaDataTypeAndBusinessData
                        // later takes the business-data branch for it.
                        APIOperationMethodParameter p = new APIOperationMethodParameter();
                        p.Name = rootElement.Elements().First().Name.LocalName;
                        p.BusinessData = p.Name;
                        methodParams.Add(p);
                    }
                    else
                    {
                        APIOperationMethodParameter p = new APIOperationMethodParameter();
                        p.Name = rootElement.Elements().First().Name.LocalName;
                        // Value is the element's text, which is used as the external data type
                        // name.
                        p.DataType = rootElement.Elements().First().Value;
                        methodParams.Add(p);
                    }
                }
                else
                {
                    // In this branch, Value joins the text of all descendants, so a nested
                    // element's DataType becomes the concatenated inner text rather than a
                    // business data name.
                    foreach (XElement element in rootElement.Elements())
                    {
                        APIOperationMethodParameter p = new APIOperationMethodParameter();
                        p.Name = element.Name.LocalName;
                        p.DataType = element.Value;
                        methodParams.Add(p);
                    }
                }
            }
            return methodParams;
        }

        /// <summary>
        /// Resolves each parameter in place, and InsertOperationMethodParams later writes the
        /// results as they stand. A parameter with a DataType and blank BusinessData gets a mapped
        /// type. A parameter with BusinessData is linked to a BusinessData record, which is found
        /// or created. A parameter with neither is left untouched. A parameter with both takes the
        /// business-data branch, because the first test requires blank BusinessData.
        /// </summary>
        public static void MapAlfaDataTypeAndBusinessData(ITPlanSolution.API.APIContext exCntx, List<APIOperationMethodParameter> parameters)
        {
            foreach (APIOperationMethodParameter param in parameters)
            {
                if (param.DataType != null && String.IsNullOrWhiteSpace(param.BusinessData))
                {
                    // Looks for the first mapping entry whose external type equals the parameter's
                    // type and is not ReferenceArray. A missing mapping list or no match gives
                    // null, and the raw external type is then used unchanged.
                    DataType dataType = exCntx.DataTypeMapping?.DataType?.FirstOrDefault(s => s.ExternalPropertyType.Equals(param.DataType) && !s.ExternalPropertyType.Equals("ReferenceArray"));
                    param.BriritorDataType = dataType != null ? dataType.BriritorPropertyType : param.DataType;
                }
                else if (param.BusinessData != null)
                {
                    // A BusinessData record with exactly this name is reused first, so an existing
                    // record is never duplicated by this path.
                    AlfaReference businessDataRef = FindBusinessData(exCntx.aCntx, param.BusinessData);
                    if (businessDataRef != null && !businessDataRef.IsEmpty)
                    {
                        param.BusinessDataRef = businessDataRef;
                    }
                    else
                    {
                        // When no BusinessData exists but a BusinessObject has the same name, a
                        // new BusinessData record with that name is created, typed by the object
                        // and linked to the parameter. If neither exists, BusinessDataRef stays
                        // unset.
                        AlfaReference bizObjRef = FindBusinessObject(exCntx.aCntx, param.BusinessData);
                        if (bizObjRef != null && !bizObjRef.IsEmpty)
                        {
                            businessDataRef = CreateBusinessData(exCntx.aCntx, bizObjRef, param.BusinessData);
                            param.BusinessDataRef = businessDataRef;
                        }
                    }
                    // The raw DataType is copied whether or not a reference was found. It may be
                    // null for structure parameters from GetSOAPOperationParams, which skips the
                    // JSON rewrite below.
                    param.BriritorDataType = param.DataType;
                }

                if (!string.IsNullOrWhiteSpace(param.BriritorDataType))
                {
                    // Reference types are stored as JSON. For example, a mapped type of
                    // ReferenceArray ends up as JSON in BriritorDataType.
                    if (param.BriritorDataType.Equals("Reference") || param.BriritorDataType.Equals("ReferenceArray"))
                    {
                        param.BriritorDataType = "JSON";
                    }
                }
            }
        }

        /// <summary>
        /// Links an object, such as a new ServiceOperation, to a BusinessData record through a new
        /// BusinessDataUsage instance. It throws a translated exception when the instance cannot be
        /// created. Unlike CreateBusinessData, it adds no relation through AddRelation.
        /// </summary>
        public static AlfaReference CreateBusinessDataUsage(IAlfaContext aCntx, AlfaReference businessObject, AlfaReference data)
        {
            AlfaInstance inst = aCntx.CreateInstance("BusinessDataUsage");
            if (inst == null)
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("Cannot create an object of the class BusinessDataUsage.", true));
            }

            inst.PutValue("Object", businessObject);
            inst.PutValue("Data", data);

            return inst.Reference;
        }

        /// <summary>
        /// Assigns each method a stereotype name based on its MethodType. The service stereotype is
        /// found by name in the TechServiceManager definition, and only the Stereotypes list of its
        /// first nested entry is searched. For example, a method with MethodType GET takes the name
        /// of the entry whose MethodType is GET. If there is no match, or no service stereotype, it
        /// keeps the string GET as its Stereotype.
        /// </summary>
        public static void MapServiceOperationMethodStereotype(TechServiceManagerXML techServiceManager, string alfaServiceStereotype, IEnumerable<APIOperationMethod> methods)
        {
            // A null or empty method sequence leaves nothing to map, so the definition is never
            // searched.
            if (methods == null || methods.Count() == 0)
            {
                return;
            }
            TechServiceStereotype serviceStereoType = techServiceManager.Stereotypes?.FirstOrDefault(s => s.Name.Equals(alfaServiceStereotype));
            List<TechServiceStereotype> stereotypes = null;
            if (serviceStereoType != null)
            {
                if (serviceStereoType?.Stereotypes != null)
                {
                    stereotypes = serviceStereoType?.Stereotypes[0].Stereotypes;
                }
            }

            foreach (APIOperationMethod method in methods)
            {
                TechServiceStereotype operationMethodStereoType = stereotypes?.FirstOrDefault(s => s.MethodType.Equals(method.MethodType));
                if (operationMethodStereoType != null)
                {
                    method.Stereotype = operationMethodStereoType.Name;
                }
                else
                {
                    method.Stereotype = method.MethodType;
                }
            }
        }

        /// <summary>
        /// Loads the methods recorded for one operation. The result is null for a null or empty
        /// reference, and an empty list when no rows match. OperationMethodParam is not filled
        /// here, which is why GetMasterDeviationReport treats it as possibly null.
        /// </summary>
        public static List<ITPlanSolution.API.AlfaOperationMethod> GetAlfaOpeartionMethods(IAlfaContext aCntx, AlfaReference operationRef)
        {
            if (operationRef == null || operationRef.IsEmpty)
            {
                return null;
            }

            AlfaSql query = new AlfaSql("ServiceOperationMethod", "Name,Description,Service,Stereotype,Binding,Operation");
            // ToSqlString renders the reference for the ContainsOR condition, so any method whose
            // Operation contains this reference is returned.
            query.Where = "Operation ContainsOR " + operationRef.ToSqlString();
            List<ITPlanSolution.API.AlfaOperationMethod> operationList = new List<ITPlanSolution.API.AlfaOperationMethod>();
            AlfaDataSet ds = aCntx.GetDataSet(query);

            for (int i = 0; i < ds.Count; i++)
            {
                ITPlanSolution.API.AlfaOperationMethod op = new ITPlanSolution.API.AlfaOperationMethod();
                op.Name = ds.GetString(i, "Name");
                op.Description = ds.GetString(i, "Description");
                op.Binding = ds.GetString(i, "Binding");
                op.Operation = ds.GetReference(i, "Operation");
                op.Service = ds.GetReference(i, "Service");
                op.Stereotype = ds.GetString(i, "Stereotype");
                // REFSTR holds the row's own reference, which GetMasterDeviationReport uses as the
                // row reference for a matched method.
                op.REFSTR = ds[i].Reference;
                operationList.Add(op);
            }

            return operationList;
        }

        /// <summary>
        /// Loads the given operations by reference with the listed columns. It returns null, not an
        /// empty list, when no references are passed. OperationMethod is not filled here.
        /// </summary>
        public static List<ITPlanSolution.API.AlfaOperation> GetAlfaOpeartions(IAlfaContext aCntx, AlfaRefArray operationRefs)
        {
            if (operationRefs.Count == 0)
            {
                return null;
            }

            AlfaSelectSql query = new AlfaSelectSql("ServiceOperation", operationRefs, "Name,Input,Output,Service,Description,DataTypes,Stereotype,ResourcePath");
            List<ITPlanSolution.API.AlfaOperation> operationList = new List<ITPlanSolution.API.AlfaOperation>();
            AlfaDataSet ds = aCntx.GetDataSet(query);

            for (int i = 0; i < ds.Count; i++)
            {
                ITPlanSolution.API.AlfaOperation op = new ITPlanSolution.API.AlfaOperation();
                op.Name = ds.GetString(i, "Name");
                op.DataTypes = ds.GetString(i, "DataTypes");
                op.Description = ds.GetString(i, "Description");
                op.Input = ds.GetString(i, "Input");
                op.Output = ds.GetString(i, "Output");
                op.Service = ds.GetReference(i, "Service");
                op.Stereotype = ds.GetString(i, "Stereotype");
                op.ResourcePath = ds.GetString(i, "ResourcePath");
                op.REFSTR = ds[i].Reference;
                operationList.Add(op);
            }

            return operationList;
        }

        /// <summary>
        /// Returns null for an empty input, or else one entry per BusinessDataUsage whose Object
        /// contains any of the given references. DataRef and ObjectRef are read as strings, not as
        /// references.
        /// </summary>
        public static List<ITPlanSolution.API.BusinessDataUsage> FindBusinessDataUsageByObject(IAlfaContext aCntx, AlfaRefArray objects)
        {
            if (objects.Count == 0)
            {
                return null;
            }

            List<ITPlanSolution.API.BusinessDataUsage> usageList = new List<ITPlanSolution.API.BusinessDataUsage>();
            AlfaSql sql = new AlfaSql("BusinessDataUsage", "Data,Object", "");
            sql.Where = "Object ContainsOR " + objects.ToSqlString();
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                ITPlanSolution.API.BusinessDataUsage usage = new ITPlanSolution.API.BusinessDataUsage();
                usage.DataRef = ds.GetString(i, "Data");
                usage.ObjectRef = ds.GetString(i, "Object");
                usageList.Add(usage);
            }
            return usageList;
        }

        /// <summary>
        /// Matches a BusinessData record by exact name after escaping quotes. It returns the first
        /// row's reference when several share the name, and null when there is none or no data set
        /// comes back.
        /// </summary>
        public static AlfaReference FindBusinessData(IAlfaContext Cntx, string resourceName)
        {
            var sql = new AlfaSql("BusinessData", "Name");
            sql.Where = "Name='" + EscapeSqlValue(resourceName) + "'";
            var ds = Cntx.GetDataSet(sql);
            if (ds != null && ds.Count > 0)
            {
                return ds[0].Reference;
            }
            return null;
        }

        /// <summary>
        /// Same lookup as FindBusinessData, against BusinessObject. MapAlfaDataTypeAndBusinessData
        /// calls it only after the BusinessData lookup has failed.
        /// </summary>
        public static AlfaReference FindBusinessObject(IAlfaContext Cntx, string resourceName)
        {
            var sql = new AlfaSql("BusinessObject", "Name");
            sql.Where = "Name='" + EscapeSqlValue(resourceName) + "'";
            var ds = Cntx.GetDataSet(sql);
            if (ds != null && ds.Count > 0)
            {
                return ds[0].Reference;
            }
            return null;
        }

        /// <summary>
        /// Creates a BusinessData record that carries the name and points at its business object,
        /// both as a value and as a Type relation. It throws a translated exception when the
        /// instance cannot be created.
        /// </summary>
        public static AlfaReference CreateBusinessData(IAlfaContext aCntx, AlfaReference businessObject, string businessDataName)
        {
            AlfaInstance inst = aCntx.CreateInstance("BusinessData");
            if (inst == null)
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("Cannot create an object of the class BusinessData.", true));
            }
            inst.PutValue("Name", businessDataName);
            inst.PutValue("Type", businessObject);
            aCntx.AddRelation(inst.Reference, "Type", businessObject);
            return inst.Reference;
        }

        /// <summary>
        /// Finds usages of the given type for the listed objects whose ExternalID is still empty,
        /// that is, records not yet matched to an external entry. The returned array is sized to
        /// the row count.
        /// </summary>
        public static IntegrationConnectionUsageArray GetUnSyncAPIsByObject(IAlfaContext aCntx, string type, List<string> ObjectIDs)
        {
            AlfaSql query = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID", "");

            // Builds a quoted, comma-separated IN list. For example, a and b'c become 'a','b''c'.
            // An empty list gives '', which matches only an object with an empty ID.
            var objIds = "'" + string.Join("','", ObjectIDs.Select(s => EscapeSqlValue(s))) + "'";
            // The prefix AND form combines all three conditions, so a row must satisfy each of
            // them.
            query.Where = @$"(AND Object in ({objIds}) ExternalID IS NULL Type='{EscapeSqlValue(type)}')";

            var ds = aCntx.GetDataSet(query);

            IntegrationConnectionUsageArray integrationConn = new IntegrationConnectionUsageArray(ds.Count);

            for (int index = 0; index < ds.Count; index++)
            {
                var dsIntegrationConn = new IntegrationConnectionUsage()
                {
                    Reference = ds[index].Reference,
                    Object = ds.GetReference(index, "Object"),
                    Connection = ds.GetReference(index, "Connection"),
                    ExternalID = ds.GetString(index, "ExternalID"),
                    Name = ds.GetString(index, "Name")
                };
                integrationConn.Add(dsIntegrationConn);
            }
            return integrationConn;
        }

        /// <summary>
        /// Returns the first usage of the given type for one object, or null when none is found.
        /// Gateway types require a set ExternalID. The portal type also requires UseCase API. For
        /// any other Type the switch assigns no Where, so the lookup is not narrowed to this Object
        /// or Type.
        /// </summary>
        public static IntegrationConnectionUsageInfo GetICUByObject(IAlfaContext aCntx, string Type, string Object)
        {
            AlfaSql query = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID,UseCase,Type,IsMasterRepositoryRecord", "");

            switch (Type)
            {
                case "APIGateway_DBConnection":
                case "Apigee_DBConnection":
                    query.Where = @$"(AND Object='{EscapeSqlValue(Object)}' Type='{EscapeSqlValue(Type)}' ExternalID IS NOT NULL)";
                    break;
                case "APIPortal_DBConnection":
                    query.Where = @$"(AND Object='{EscapeSqlValue(Object)}' Type='{EscapeSqlValue(Type)}' ExternalID IS NOT NULL  UseCase='API')";
                    break;
                default: break;
            }
            var icuList = GetUsageInfoList(aCntx.GetDataSet(query));

            if (icuList != null && icuList.Count > 0)
            {
                return icuList[0];
            }

            return null;
        }

        /// <summary>
        /// The multi-object form of GetICUByObject. It uses the same per-type filters and returns
        /// every matching row rather than only the first. The result is never null, because
        /// GetUsageInfoList maps a null data set to an empty list.
        /// </summary>
        public static List<IntegrationConnectionUsageInfo> GetICUByObjects(IAlfaContext aCntx, string Type, List<string> ObjectIDs)
        {
            var objIds = "'" + string.Join("','", ObjectIDs.Select(s => EscapeSqlValue(s))) + "'";
            AlfaSql query = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID,UseCase,Type,IsMasterRepositoryRecord", "");

            switch (Type)
            {
                case "APIGateway_DBConnection":
                case "Apigee_DBConnection":
                    query.Where = @$"(AND Object in ( {objIds}) Type='{EscapeSqlValue(Type)}' ExternalID IS NOT NULL)";
                    break;
                case "APIPortal_DBConnection":
                    query.Where = @$"(AND Object in ( {objIds}) Type='{EscapeSqlValue(Type)}' ExternalID IS NOT NULL  UseCase='API')";
                    break;
                default: break;
            }

            return GetUsageInfoList(aCntx.GetDataSet(query));
        }

        /// <summary>
        /// Same filters as GetICUByObjects without the ExternalID condition, so usages that have
        /// not yet been synchronized are included too.
        /// </summary>
        public static List<IntegrationConnectionUsageInfo> GetExistingUsageInfo(IAlfaContext aCntx, string type, List<string> ObjectIDs)
        {
            var objIds = "'" + string.Join("','", ObjectIDs.Select(s => EscapeSqlValue(s))) + "'";
            AlfaSql query = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID,UseCase,Type,IsMasterRepositoryRecord", "");

            switch (type)
            {
                case "APIGateway_DBConnection":
                case "Apigee_DBConnection":
                    query.Where = @$"(AND Object in ( {objIds}) Type='{EscapeSqlValue(type)}')";
                    break;
                case "APIPortal_DBConnection":
                    query.Where = @$"(AND Object in ( {objIds}) Type='{EscapeSqlValue(type)}' UseCase='API')";
                    break;
                default: break;
            }

            return GetUsageInfoList(aCntx.GetDataSet(query));
        }

        /// <summary>
        /// Maps each row to a usage info object and depends on the caller selecting all seven
        /// columns read here. IsMaster comes from IsMasterRepositoryRecord. A null data set gives
        /// an empty list.
        /// </summary>
        private static List<IntegrationConnectionUsageInfo> GetUsageInfoList(AlfaDataSet ds)
        {
            List<IntegrationConnectionUsageInfo> icus = new List<IntegrationConnectionUsageInfo>();
            if (ds == null)
            {
                return icus;
            }

            for (int index = 0; index < ds.Count; index++)
            {
                var dsIntegrationConn = new IntegrationConnectionUsageInfo()
                {
                    Reference = ds[index].Reference,
                    Object = ds.GetReference(index, "Object"),
                    Connection = ds.GetReference(index, "Connection"),
                    ExternalID = ds.GetString(index, "ExternalID"),
                    Name = ds.GetString(index, "Name"),
                    UseCase = ds.GetString(index, "UseCase"),
                    Type = ds.GetString(index, "Type"),
                    IsMaster = ds.GetBool(index, "IsMasterRepositoryRecord")
                };
                icus.Add(dsIntegrationConn);
            }
            return icus;
        }

        /// <summary>
        /// Records the external identifier on an existing usage. The instance is fetched for update
        /// and only ExternalID is written.
        /// </summary>
        public static void UpdateIntegrationConnectionUsage(IAlfaContext aCntx, AlfaReference usageRef, string externalID)
        {
            var inst = aCntx.GetInstanceForUpdate(usageRef);
            inst.PutValue("ExternalID", externalID);
        }

        /// <summary>
        /// Collects master usages with an ExternalID whose connection belongs to the named class.
        /// It throws when the class name does not resolve.
        /// </summary>
        public static IntegrationConnectionUsageArray GetAllSyncICU(IAlfaContext aCntx, string connClass)
        {
            var clsConn = aCntx.FindClassByName(connClass) as AlfaClass;
            if (clsConn == null)
            {
                throw new AlfaSolutionException(String.Format(SolTr.Translate("Class {0} not found."), connClass));
            }

            AlfaSql query = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID", "");

            // The TYPEOF condition selects by class id, together with the master flag and a set
            // ExternalID.
            query.Where = @$"(AND Connection TYPEOF '{clsConn.Id}' IsMasterRepositoryRecord=1 ExternalID IS NOT NULL)";
            var ds = aCntx.GetDataSet(query);
            IntegrationConnectionUsageArray integrationConn = new IntegrationConnectionUsageArray(ds.Count);

            for (int index = 0; index < ds.Count; index++)
            {
                // Keeps only rows whose Connection reference has exactly this class id, so a row
                // that TYPEOF admits with another class id is dropped. The array can therefore
                // hold fewer entries than the ds.Count it was sized with.
                if (ds.GetReference(index, "Connection").ClassId == clsConn.Id)
                {
                    var dsIntegrationConn = new IntegrationConnectionUsage()
                    {
                        Reference = ds[index].Reference,
                        Object = ds.GetReference(index, "Object"),
                        Connection = ds.GetReference(index, "Connection"),
                        ConnectionClass = connClass,
                        ExternalID = ds.GetString(index, "ExternalID"),
                        Name = ds.GetString(index, "Name")
                    };
                    integrationConn.Add(dsIntegrationConn);
                }
            }
            return integrationConn;
        }

        /// <summary>
        /// Prefixes a plain message with Extension. and the extension label. For example, timeout
        /// with APIGEE gives Extension.Apigee: timeout. GAI has its own label here, and any other
        /// value gets Default.
        /// </summary>
        public static String GetExceptionMessage(String msg, AlfaExtensions ext)
        {
            var strMsg = "Extension.";
            switch (ext)
            {
                case AlfaExtensions.APIG:
                    strMsg = strMsg + "APIGateway: " + msg;
                    break;
                case AlfaExtensions.APIP:
                    strMsg = strMsg + "APIPortal: " + msg;
                    break;
                case AlfaExtensions.CentraSite:
                    strMsg = strMsg + "CentraSite: " + msg;
                    break;
                case AlfaExtensions.APIGEE:
                    strMsg = strMsg + "Apigee: " + msg;
                    break;
                case AlfaExtensions.CORE:
                    strMsg = strMsg + "Core: " + msg;
                    break;
                case AlfaExtensions.GAI:
                    strMsg = strMsg + "GAI: " + msg;
                    break;
                default:
                    strMsg = strMsg + "Default: " + msg;
                    break;
            }
            return strMsg;
        }

        /// <summary>
        /// Joins the messages of the exception chain and prefixes the extension label without the
        /// Extension. part. GAI and unlisted values are returned with no prefix at all.
        /// </summary>
        public static String GetExceptionMessage(Exception ex, AlfaExtensions ext)
        {
            string exMsg = string.Empty;
            exMsg = ex.GetCombinedMessageFromAllExceptions();
            switch (ext)
            {
                case AlfaExtensions.APIG:
                    exMsg = "APIGateway: " + exMsg;
                    break;
                case AlfaExtensions.APIP:
                    exMsg = "APIPortal: " + exMsg;
                    break;
                case AlfaExtensions.CentraSite:
                    exMsg = "CentraSite: " + exMsg;
                    break;
                case AlfaExtensions.APIGEE:
                    exMsg = "Apigee: " + exMsg;
                    break;
                case AlfaExtensions.CORE:
                    exMsg = "Core: " + exMsg;
                    break;
            }
            return exMsg;
        }

        /// <summary>
        /// Serializes status details as JSON. StatusCode is the enum name, for example NotFound
        /// rather than 404. With Trace set, the request URL and the response body are added too.
        /// GAI and unlisted extensions leave Extension unset, so that key is omitted under
        /// settings.
        /// </summary>
        public static String GetExceptionMessage(HttpRequestMessage reqMsg, HttpResponseMessage resMsg, AlfaExtensions ext, bool Trace = false)
        {
            ErrorMsg msg = new ErrorMsg();
            if (Trace)
            {
                msg.StatusCode = resMsg.StatusCode.ToString();
                msg.ReasonPhrase = resMsg.ReasonPhrase;
                msg.RequestUrl = reqMsg.RequestUri.AbsoluteUri;
                // Result blocks the calling thread until the body has been read, because this
                // method is synchronous.
                msg.ResponseContent = resMsg.Content.ReadAsStringAsync().Result;
            }
            else
            {
                msg.StatusCode = resMsg.StatusCode.ToString();
                msg.ReasonPhrase = resMsg.ReasonPhrase;
            }

            switch (ext)
            {
                case AlfaExtensions.APIG:
                    msg.Extension = "APIGateway";
                    break;
                case AlfaExtensions.APIP:
                    msg.Extension = "APIPortal";
                    break;
                case AlfaExtensions.CentraSite:
                    msg.Extension = "CentraSite";
                    break;
                case AlfaExtensions.APIGEE:
                    msg.Extension = "Apigee";
                    break;
                case AlfaExtensions.CORE:
                    msg.Extension = "Core";
                    break;
                default: break;
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(msg, settings);
        }

        /// <summary>
        /// Like the request/response overload, but the URL is taken from the request attached to
        /// the response. The JSON is prefixed with the translated Server Response label and a
        /// colon.
        /// </summary>
        public static String GetExceptionMessage(HttpResponseMessage resMsg, AlfaExtensions ext, Boolean Trace = false)
        {
            string exMsg = string.Empty;

            // Translated before the JSON is built, then placed in front of the serialized text.
            var servResponse = ExtensionsTr.Translate("Server Response", true);

            ErrorMsg msg = new ErrorMsg();
            if (Trace)
            {
                msg.StatusCode = resMsg.StatusCode.ToString();
                msg.ReasonPhrase = resMsg.ReasonPhrase;
                msg.ResponseContent = resMsg.Content.ReadAsStringAsync().Result;
                msg.RequestUrl = resMsg.RequestMessage.RequestUri.AbsoluteUri;
            }
            else
            {
                msg.StatusCode = resMsg.StatusCode.ToString();
                msg.ReasonPhrase = resMsg.ReasonPhrase;
            }

            switch (ext)
            {
                case AlfaExtensions.APIG:
                    msg.Extension = "APIGateway";
                    break;
                case AlfaExtensions.APIP:
                    msg.Extension = "APIPortal";
                    break;
                case AlfaExtensions.CentraSite:
                    msg.Extension = "CentraSite";
                    break;
                case AlfaExtensions.APIGEE:
                    msg.Extension = "Apigee";
                    break;
                case AlfaExtensions.CORE:
                    msg.Extension = "Core";
                    break;
                default: break;
            }

            exMsg = Newtonsoft.Json.JsonConvert.SerializeObject(msg, settings);

            exMsg = servResponse + ": " + exMsg;
            return exMsg;
        }

        /// <summary>
        /// Each parameter becomes a new instance linked to its method and related to the current
        /// service. Data types and business data must already be mapped, since BriritorDataType and
        /// BusinessDataRef are written as they stand.
        /// </summary>
        public static void InsertOperationMethodParams(ITPlanSolution.API.APIContext exCntx, AlfaInstance methodInst, IEnumerable<APIOperationMethodParameter> methodParams)
        {
            foreach (APIOperationMethodParameter param in methodParams)
            {
                AlfaInstance paramInst = exCntx.aCntx.CreateInstance("ServiceOperationMethodParameter");
                paramInst.PutValue("Name", param.Name);
                paramInst.PutValue("Description", param.Description);
                paramInst.PutValue("Method", methodInst.Reference);
                paramInst.PutValue("Mandatory", param.Mandatory);
                // Reverse lookup in TypeMapping: finds the entry whose value equals the parameter
                // Type, ignoring case, and stores its key. When nothing matches, FirstOrDefault
                // yields a default pair whose key is null for a reference-type key, and the raw
                // Type is stored instead.
                var typeKey = AlfaOperationMethodParam.TypeMapping.FirstOrDefault(s => s.Value.Equals(param.Type, StringComparison.OrdinalIgnoreCase)).Key;
                if (typeKey != null)
                {
                    paramInst.PutValue("Type", typeKey);
                }
                else
                {
                    paramInst.PutValue("Type", param.Type);
                }
                paramInst.PutValue("DataType", param.BriritorDataType);

                // The reference is written only when MapAlfaDataTypeAndBusinessData resolved one.
                // Parameters without business data keep the field unset.
                if (!AlfaReference.IsNullOrEmpty(param.BusinessDataRef))
                {
                    paramInst.PutValue("BusinessData", param.BusinessDataRef);
                }

                // Each parameter is related to the service being imported, as well as linked to
                // its method through the Method value.
                exCntx.aCntx.AddRelation(paramInst.Reference, "Service", exCntx.ServiceInst.Reference);
            }
        }

        /// <summary>
        /// Creates one ServiceOperationMethod per method under the given operation and relates it
        /// to the service. It then maps and inserts the method's parameters. Binding is written
        /// only when it is not blank.
        /// </summary>
        public static void InsertOperationMethods(ITPlanSolution.API.APIContext exCntx, AlfaInstance opInst, IEnumerable<APIOperationMethod> methods)
        {
            foreach (APIOperationMethod method in methods)
            {
                AlfaInstance methodInst = exCntx.aCntx.CreateInstance("ServiceOperationMethod");
                methodInst.PutValue("Name", method.Name);
                methodInst.PutValue("Description", method.Description);
                methodInst.PutValue("Operation", opInst.Reference);
                methodInst.PutValue("Stereotype", method.Stereotype);
                if (!String.IsNullOrWhiteSpace(method.BindingName))
                {
                    methodInst.PutValue("Binding", method.BindingName);
                }

                exCntx.aCntx.AddRelation(methodInst.Reference, "Service", exCntx.ServiceInst.Reference);

                if (method.APIOperationMethodPrameters != null)
                {
                    // Mapping must run before insertion, because InsertOperationMethodParams reads
                    // BriritorDataType and BusinessDataRef without resolving them itself.
                    MapAlfaDataTypeAndBusinessData(exCntx, method.APIOperationMethodPrameters);
                    InsertOperationMethodParams(exCntx, methodInst, method.APIOperationMethodPrameters);
                }
            }
        }

        /// <summary>
        /// Creates each operation, relates it to the service through Operations and inserts the
        /// methods that carry the same Opeartion_Id. Every operation gets the same stereotype. A
        /// null operation list does nothing. When a business data reference is given, each new
        /// operation also gets its own BusinessDataUsage.
        /// </summary>
        public static void InsertOperations(ITPlanSolution.API.APIContext exCntx, IEnumerable<APIOperation> lsOperations, IEnumerable<APIOperationMethod> methods, string operationStereotype, AlfaReference businessDataReference = null)
        {
            if (lsOperations == null)
            {
                return;
            }

            foreach (APIOperation operation in lsOperations)
            {
                AlfaInstance opInst = exCntx.aCntx.CreateInstance("ServiceOperation");
                opInst.PutValue("Name", operation.Name);
                opInst.PutValue("Description", operation.Description);
                opInst.PutValue("Stereotype", operationStereotype);
                if (!String.IsNullOrWhiteSpace(operation.Path))
                {
                    opInst.PutValue("ResourcePath", operation.Path);
                }
                if (operation.Produces != null)
                {
                    // Content types are converted by APIManager.MapContentType and written only
                    // when present.
                    opInst.PutValue("ProducedContent", APIManager.MapContentType(operation.Produces));
                }
                if (operation.Consumes != null)
                {
                    opInst.PutValue("ConsumedContent", APIManager.MapContentType(operation.Consumes));
                }

                exCntx.aCntx.AddRelation(exCntx.ServiceInst.Reference, "Operations", opInst.Reference);

                if (methods != null)
                {
                    // The Where is lazy and is evaluated inside InsertOperationMethods. A method
                    // whose Opeartion_Id matches no operation is never inserted.
                    InsertOperationMethods(exCntx, opInst, methods.Where(m => m.Opeartion_Id.Equals(operation.Opeartion_Id)));
                }

                if (!AlfaReference.IsNullOrEmpty(businessDataReference))
                {
                    CreateBusinessDataUsage(exCntx.aCntx, opInst.Reference, businessDataReference);
                }
            }
        }

        /// <summary>
        /// Appends rows to ds comparing the service's repository operations with the master ones,
        /// matching by name. Each operation row may hold method subrows, which may hold parameter
        /// subrows. BriritorValue shows the repository side and MasterValue the master side. Icons
        /// mark an element as Existing, ExisitingRemoved (repository only) or Added (master only).
        /// The method renames the passed method and parameter objects and sets method stereotypes
        /// on them, so the inputs are changed afterwards.
        /// </summary>
        public static void GetMasterDeviationReport(IAlfaContext Cntx, AlfaDataSet ds, ITPlanSolution.API.AlfaService alfaService, List<APIOperation> APIOperation,
            List<APIOperationMethod> APIOperationMethod, List<APIOperationMethodParameter> APIOperationMethodParameter)
        {
            var serOprCaption = Cntx.GetClassCaption("ServiceOperation");
            var serOprMethCaption = Cntx.GetClassCaption("ServiceOperationMethod");
            var serOprMethParamCaption = Cntx.GetClassCaption("ServiceOperationMethodParameter");

            // Loads the TechServiceManager definition so that master methods can be given the same
            // kind of stereotype as repository methods before names are compared.
            TechServiceManagerXML techServiceManagerXML = XmlHelper.XmlDeserialize<TechServiceManagerXML>(Cntx.ModelSource.ViewManager.GetXmlObjectDef("TechServiceManager").XmlDef);
            // Column that carries the class caption and every status icon, at each level of the
            // tree.
            var cObjectIdx = ds.GetColIndex("Object");
            var aSer = Cntx.GetInstance(alfaService.REFSTR);
            string alfaServiceStereoType = Cntx.GetStrValue(alfaService.REFSTR, "Stereotype")?.ToString();

            var lsBriritorOps = alfaService.Operation;
            lsBriritorOps = lsBriritorOps ?? new List<ITPlanSolution.API.AlfaOperation>();
            // A null master list is treated as empty, so every repository operation is reported as
            // repository-only.
            APIOperation = APIOperation ?? new List<APIOperation>();

            List<string> AlfaOprs = lsBriritorOps.Select(s => s.Name).ToList();

            var AlfaOprsDictionary = new Dictionary<string, AlfaReference>();
            // Grouping before building the dictionary avoids duplicate-key errors. When names
            // repeat, the first operation's reference is used.
            AlfaOprsDictionary = lsBriritorOps.GroupBy(s => s.Name)
                   .ToDictionary(t => t.Key, t => t.First().REFSTR);

            var externalOprs = APIOperation.Select(s => s.Name).ToList();
            var externalOprsDictionary = lsBriritorOps.ToDictionary(t => (t.REFSTR).ToString(), t => t.Name);

            // loop Operation check
            foreach (var opr in AlfaOprs.Union(externalOprs).ToList())
            {
                // Stays true only if the operation, its methods and their parameters all match.
                // Any one-sided item clears it, and the Existing icon is then skipped.
                bool allRowCellChanged = true;
                // Later ds.CreateCellInfo calls with ds.Rows.Count - 1 address the last row of ds,
                // which is expected to be this operation row.
                AlfaDataSetRow row = ds.AddEmptyRow();
                AlfaOprsDictionary.TryGetValue(opr, out AlfaReference oprRef);
                // A master-only operation has no repository reference, so the row gets the empty
                // reference.
                row.Reference = oprRef ?? AlfaReference.Empty;
                row.Values[ds.GetColIndex("Object")].Set(serOprCaption);

                // Update
                if (AlfaOprs.Contains(opr) && externalOprs.Contains(opr))
                {
                    var lsMsBriritorOp = lsBriritorOps.FirstOrDefault(s => s.Name.Equals(opr));
                    var msExternalOp = APIOperation.FirstOrDefault(s => s.Name.Equals(opr));
                    var msExternalOperations = APIOperation.Where(s => s.Name.Equals(opr)).ToList();
                    row.Values[ds.GetColIndex("BriritorValue")].Set(opr);
                    // MasterValue is left blank when the master description is exactly $, even
                    // though the operation matched by name.
                    if (String.IsNullOrWhiteSpace(msExternalOp.Description) || !msExternalOp.Description.Equals("$"))
                        row.Values[ds.GetColIndex("MasterValue")].Set(opr);

                    var lsMsAlfaOpMethod = lsMsBriritorOp.OperationMethod;
                    lsMsAlfaOpMethod = lsMsAlfaOpMethod ?? new List<ITPlanSolution.API.AlfaOperationMethod>();

                    var msExternalOperationMethods = new List<APIOperationMethod>();

                    // Master operations may repeat a name, so methods are gathered from every
                    // master operation with this name, matched by Opeartion_Id.
                    foreach (APIOperation aopr in msExternalOperations)
                    {
                        msExternalOperationMethods.AddRange(APIOperationMethod.Where(opm => opm.Opeartion_Id.Equals(aopr.Opeartion_Id)).ToList());
                    }

                    msExternalOperationMethods = msExternalOperationMethods ?? new List<APIOperationMethod>();

                    MapServiceOperationMethodStereotype(techServiceManagerXML, alfaServiceStereoType, msExternalOperationMethods);

                    if (lsMsAlfaOpMethod.Count > 0)
                    {
                        // Methods are compared by name plus stereotype. For example, getOrder with
                        // stereotype Read becomes getOrder|Read. The suffix is appended to the
                        // objects themselves, so repeated calls on the same lists would append it
                        // again.
                        lsMsAlfaOpMethod.ForEach(s => s.Name = s.Name + "|" + s.Stereotype);
                    }

                    if (msExternalOperationMethods.Count > 0)
                    {
                        msExternalOperationMethods.ForEach(s => s.Name = s.Name + "|" + s.Stereotype);
                    }

                    var lsMsAlfaOpMethodNames = lsMsAlfaOpMethod.Select(s => s.Name).ToList();
                    var lsMsAlfaOpMethodDictionary = new Dictionary<string, AlfaReference>();
                    lsMsAlfaOpMethodDictionary = lsMsAlfaOpMethod.GroupBy(s => s.Name)
                           .ToDictionary(t => t.Key, t => t.First().REFSTR);
                    var msExternalOperationMethodNames = msExternalOperationMethods.Select(s => s.Name).ToList();

                    // loop Operation Method check

                    foreach (var opMethod in lsMsAlfaOpMethodNames.Union(msExternalOperationMethodNames).ToList())
                    {
                        // Each method key in the union gets its own subrow under the operation
                        // row.
                        AlfaDataSetRow subRow = row.CreateSubRow();
                        lsMsAlfaOpMethodDictionary.TryGetValue(opMethod, out AlfaReference oprMethodRef);
                        subRow.Reference = oprMethodRef ?? AlfaReference.Empty;
                        subRow.Values[ds.GetColIndex("Object")].Set(serOprMethCaption);
                        // Update
                        if (lsMsAlfaOpMethodNames.Contains(opMethod) && msExternalOperationMethodNames.Contains(opMethod))
                        {
                            // Picks the first repository method with this suffixed name, whose
                            // OperationMethodParam list is compared below.
                            var lsMsAlfaOpMethodOp = lsMsAlfaOpMethod.FirstOrDefault(s => s.Name.Equals(opMethod));
                            // This lookup runs over this operation's master methods only, and
                            // relies on the suffixed name to pick the right one.
                            var msExternalOpMethod = msExternalOperationMethods.FirstOrDefault(s => s.Name.Equals(opMethod));

                            // Strips the last suffix for display. For example, get|x|Read shows as
                            // get|x, because only the text after the last bar is removed.
                            subRow.Values[ds.GetColIndex("BriritorValue")].Set(opMethod.Substring(0, opMethod.LastIndexOf("|")));
                            subRow.Values[ds.GetColIndex("MasterValue")].Set(opMethod.Substring(0, opMethod.LastIndexOf("|")));

                            var lsMsAlfaOpMethodParam = lsMsAlfaOpMethodOp.OperationMethodParam;
                            lsMsAlfaOpMethodParam = lsMsAlfaOpMethodParam ?? new List<ITPlanSolution.API.AlfaOperationMethodParam>();
                            // Master parameters belong to the matched master method through
                            // OpeartionMathod_Id. A null master parameter list gives an empty
                            // list.
                            var lsMasterExternalOpMethodParam = APIOperationMethodParameter?.Where(opm => opm.OpeartionMathod_Id.Equals(msExternalOpMethod.OpeartionMathod_Id)).ToList();
                            lsMasterExternalOpMethodParam = lsMasterExternalOpMethodParam ?? new List<APIOperationMethodParameter>();

                            // Aligns names before comparing. When a repository parameter points at
                            // business data, a master parameter with the same business data name
                            // and Type but a different Name is renamed to the repository name, so
                            // the two count as a match instead of one removed and one added.
                            foreach (var aParam in lsMsAlfaOpMethodParam)
                            {
                                if (!AlfaReference.IsNullOrEmpty(aParam.BusinessData))
                                {
                                    aParam.BusinessDataName = Cntx.GetStrValue(aParam.BusinessData, "Name");
                                    var msParam = lsMasterExternalOpMethodParam.FirstOrDefault(s => s.BusinessData != null && s.BusinessData.Equals(aParam.BusinessDataName));
                                    if (msParam != null && !msParam.Name.Equals(aParam.Name) && (msParam.Type == aParam.Type))
                                    {
                                        msParam.Name = aParam.Name;
                                    }
                                }
                            }

                            var lsMsAlfaOpMethodParamNames = lsMsAlfaOpMethodParam.Select(s => s.Name).ToList();
                            var lsMsAlfaOpMethodParamDictionary = new Dictionary<string, AlfaReference>();
                            lsMsAlfaOpMethodParamDictionary = lsMsAlfaOpMethodParam.GroupBy(s => s.Name)
                                   .ToDictionary(t => t.Key, t => t.First().REFSTR);
                            var masterlsOperationMethodParamNames = lsMasterExternalOpMethodParam.Select(s => s.Name).ToList();

                            // Parameters are compared by plain name, without a stereotype suffix.
                            foreach (var opMethodParam in lsMsAlfaOpMethodParamNames.Union(masterlsOperationMethodParamNames).ToList())
                            {
                                AlfaDataSetRow subRow2 = subRow.CreateSubRow();
                                lsMsAlfaOpMethodParamDictionary.TryGetValue(opMethodParam, out AlfaReference oprMethodParamRef);
                                subRow2.Reference = oprMethodParamRef ?? AlfaReference.Empty;
                                subRow2.Values[ds.GetColIndex("Object")].Set(serOprMethParamCaption);
                                // Update
                                if (lsMsAlfaOpMethodParamNames.Contains(opMethodParam) && masterlsOperationMethodParamNames.Contains(opMethodParam))
                                {
                                    subRow2.Values[ds.GetColIndex("BriritorValue")].Set(opMethodParam);
                                    subRow2.Values[ds.GetColIndex("MasterValue")].Set(opMethodParam);
                                }
                                else if (lsMsAlfaOpMethodParamNames.Contains(opMethodParam))
                                {
                                    // Repository-only parameter: the parameter row gets the
                                    // removed icon, and the operation row gets ExternalChanged to
                                    // flag a change below it.
                                    allRowCellChanged = false;
                                    subRow2.Values[ds.GetColIndex("BriritorValue")].Set(opMethodParam);
                                    subRow2.RowInfo = new AlfaDataSetRowInfo();
                                    var cell = subRow2.CreateCellInfo(cObjectIdx);
                                    cell.SubType = AlfaDataSetColSubType.Icon;
                                    cell.Data = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.ExisitingRemoved);


                                    var cellExt = ds.CreateCellInfo(ds.Rows.Count - 1, cObjectIdx, AlfaDataSetColSubType.Icon);
                                    cellExt.Data = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.ExternalChanged);

                                }
                                else if (masterlsOperationMethodParamNames.Contains(opMethodParam))
                                {
                                    // Master-only parameter: the parameter row gets the Added
                                    // icon, and the operation row is flagged as changed below.
                                    allRowCellChanged = false;
                                    subRow2.Values[ds.GetColIndex("MasterValue")].Set(opMethodParam);
                                    subRow2.RowInfo = new AlfaDataSetRowInfo();
                                    var cell = subRow2.CreateCellInfo(cObjectIdx);
                                    cell.SubType = AlfaDataSetColSubType.Icon;
                                    cell.Data = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.Added);

                                    var cellExt = ds.CreateCellInfo(ds.Rows.Count - 1, cObjectIdx, AlfaDataSetColSubType.Icon);
                                    cellExt.Data = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.ExternalChanged);
                                }
                            }
                        }
                        else if (lsMsAlfaOpMethodNames.Contains(opMethod))
                        {
                            // Repository-only method: its subrow shows only BriritorValue, and its
                            // parameters are not listed.
                            allRowCellChanged = false;
                            subRow.Values[ds.GetColIndex("BriritorValue")].Set(opMethod.Substring(0, opMethod.LastIndexOf("|")));
                            subRow.RowInfo = new AlfaDataSetRowInfo();
                            var cell = subRow.CreateCellInfo(cObjectIdx);
                            cell.SubType = AlfaDataSetColSubType.Icon;
                            cell.Data = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.ExisitingRemoved);

                            var cellExt = ds.CreateCellInfo(ds.Rows.Count - 1, cObjectIdx, AlfaDataSetColSubType.Icon);
                            cellExt.Data = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.ExternalChanged);

                        }
                        else if (msExternalOperationMethodNames.Contains(opMethod))
                        {
                            // Master-only method: its subrow shows only MasterValue, and its
                            // parameters are not listed.
                            allRowCellChanged = false;
                            subRow.Values[ds.GetColIndex("MasterValue")].Set(opMethod.Substring(0, opMethod.LastIndexOf("|")));
                            subRow.RowInfo = new AlfaDataSetRowInfo();
                            var cell = subRow.CreateCellInfo(cObjectIdx);
                            cell.SubType = AlfaDataSetColSubType.Icon;
                            cell.Data = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.Added);

                            var cellExt = ds.CreateCellInfo(ds.Rows.Count - 1, cObjectIdx, AlfaDataSetColSubType.Icon);
                            cellExt.Data = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.ExternalChanged);

                        }
                    }

                }
                else if (AlfaOprs.Contains(opr))
                {
                    // Repository-only operation: only the operation row is written, with the
                    // removed icon and no method subrows.
                    allRowCellChanged = false;
                    row.Values[ds.GetColIndex("BriritorValue")].Set(opr);

                    row.RowInfo = new AlfaDataSetRowInfo();
                    var cell = ds.CreateCellInfo(ds.Rows.Count - 1, cObjectIdx, AlfaDataSetColSubType.Icon);

                    cell.Data = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.ExisitingRemoved);
                }
                else if (externalOprs.Contains(opr))
                {
                    // Master-only operation: only the operation row is written, with the Added
                    // icon and no method subrows.
                    allRowCellChanged = false;
                    row.Values[ds.GetColIndex("MasterValue")].Set(opr);
                    row.RowInfo = new AlfaDataSetRowInfo();
                    var cell = ds.CreateCellInfo(ds.Rows.Count - 1, cObjectIdx, AlfaDataSetColSubType.Icon);
                    cell.Data = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.Added);

                }

                // Set Existing icon
                if (allRowCellChanged)
                {
                    // Reached only when nothing under this operation differed, so the row is
                    // marked Existing instead.
                    var cell = ds.CreateCellInfo(ds.Rows.Count - 1, cObjectIdx, AlfaDataSetColSubType.Icon);
                    cell.Data = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.Existing);
                }

            }
        }

        /// <summary>
        /// Writes the same connection details onto every element through dynamic binding, so a
        /// missing or incompatible member on T fails only at run time with a binder exception.
        /// databaseConnection and IntegrationConnection both receive refDBConnection.
        /// </summary>
        public static void AddConnectionInfo<T>(this List<T> list, string refDBConnection, string dbConnectionName, string connectionName, string dataConnectionName)
        {
            foreach (T ent in list)
            {
                dynamic tObj = ent;
                tObj.databaseConnection = refDBConnection;
                tObj.IntegrationConnection = refDBConnection;
                tObj.connectionName = connectionName;
                tObj.dataConnectionName = dataConnectionName;
                tObj.databaseConnectionName = dbConnectionName;
            }
        }

        /// <summary>
        /// Finds usages whose ExternalID is one of the given IDs and whose Type equals className.
        /// The IDs are escaped and quoted the same way as the object ID lists above.
        /// </summary>
        public static List<IntegrationConnectionUsageInfo> GetExistingAPIs(IAlfaContext aCntx, string className, List<string> ExternalIDs)
        {
            AlfaSql query = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID,UseCase,Type,IsMasterRepositoryRecord", "");
            var obj = "'" + string.Join("','", ExternalIDs.Select(s => EscapeSqlValue(s))) + "'";
            query.Where = @$"(AND ExternalID in ( {obj}) Type='{EscapeSqlValue(className)}')";

            return GetUsageInfoList(aCntx.GetDataSet(query));
        }

        /// <summary>
        /// Attaches connection usages to service rows by comparing the usage Object and the row
        /// reference as strings. A master usage fills the row's own DBConnection, DBConnRef and
        /// ICURef columns. When several master usages exist, the last one processed wins. Each
        /// non-master usage adds a subrow instead.
        /// </summary>
        public static void CreateServicesGroupedByServiceDataSet(AlfaDataSet ds, List<IntegrationConnectionUsageInfo> _integrationConnections)
        {
            for (int i = 0; i < ds.Count; i++)
            {
                var serRef = ds[i].Reference.ToString();
                foreach (var cons in _integrationConnections.Where(s => s.Object.ToString().Equals(serRef)).ToList())
                {
                    if (cons.IsMaster)
                    {
                        ds[i].Values[ds.GetColIndex("DBConnection")].Set(cons.Name);
                        ds[i].Values[ds.GetColIndex("DBConnRef")].Set(cons.Connection);
                        ds[i].Values[ds.GetColIndex("ICURef")].Set(cons.Reference);
                    }
                    else
                    {
                        var subRow = ds[i].CreateSubRow();
                        subRow.Reference = ds[i].Reference;
                        // The row's values are copied first so the subrow keeps the service
                        // columns, and then only the three connection columns are overwritten.
                        subRow.Values.Set(ds[i].Values);
                        subRow.Values[ds.GetColIndex("DBConnection")].Set(cons.Name);
                        subRow.Values[ds.GetColIndex("DBConnRef")].Set(cons.Connection);
                        subRow.Values[ds.GetColIndex("ICURef")].Set(cons.Reference);
                    }
                }
            }
        }


    }
}
