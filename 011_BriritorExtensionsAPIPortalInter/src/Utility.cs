/*
 * Converts API portal response objects into the host connector's entity lists and links SOAP and
 * REST operations, methods and parameters through string ids. GetAPIs, both GetPlans overloads,
 * GetPackages, GetProviders and GetEvents each map one input item to one output entity.
 * GetAPIOperations returns the operations it builds, but it appends the methods and parameters to
 * lists the caller passes in. Ids come from counters, so operations, their methods and the
 * methods' parameters share those strings. The extension methods stamp connection names onto
 * already built lists at runtime through dynamic binding, and MapOperationByMethod later renames
 * operations in a Data object to match an existing AlfaService.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.Helpers;
using ITPlanSolution.API;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIPortalInterface
{
    /// <summary>
    /// Utility class for converting API data to Host connector API data model
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// XmData types to be used
        /// 
        /// </summary>
        public static List<string> xmlDataTypes = new List<string>{ "string", "integer", "date" };
        /// <summary>
        /// xml usage name
        /// </summary>        
        public static string CLASS_USAGE = "BusinessDataUsage";
        /// <summary>
        /// xml data name
        /// </summary>        
        public static string CLASS_DATA = "BusinessData";

        /// <summary>
        /// Get APIs result from Api Portal SGW
        /// </summary>

        public static List<API> GetAPIs(List<APIResponse> input)
        {
            // One API is built per response, in input order. An empty input gives an empty list,
            // and a null input throws when the foreach starts.
            var result = new List<API>();
            foreach (var res in input)
            {
                var api = new API();
                api.Id = res.id;
                api.ApiName = res.name;                
                api.ApiVersion = res.version;
                api.ApiDescription = res.longDescription;
                api.IsProtected = res.isProtected;
                api.LastModified = res.lastModified;
                api.CreationDate = res.createDate;
                // The type depends only on whether resources is non-null, so an empty resources
                // list still marks the API as REST.
                if (res.resources != null)
                    api.Type = APITypes.restObject.ToString();
                else
                    api.Type = APITypes.soapObject.ToString();

                api.ApiName = res.name;
                api.ExternalKey = res.centraSiteKey;
                // Host comes from the first endpoint only; any other endpoints add only schemes.
                if (res.endPointList != null && res.endPointList.Count > 0)
                    api.Host = res.endPointList[0].baseUrl;
                if (res.endPointList != null && res.endPointList.Count > 0)
                {
                    // Each scheme is the text before the first colon of an endpoint name. For
                    // names "http:a", "https:b" and "http:c" the list becomes ["http", "https",
                    // "http"], and Distinct reduces it to ["http", "https"]. A null name adds a
                    // null entry, and Distinct keeps one null.
                    api.Schemes = new List<string>();
                    foreach (var end in res.endPointList)
                    {
                        api.Schemes.Add(end.name?.Split(':')?.First());
                    }
                    api.Schemes = api.Schemes.Distinct().ToList();
                }

                result.Add(api);
            }
            return result;
        }

        /// <summary>
        /// Get Api operations and operation methods from Api Portal SGW result
        /// </summary>
        public static List<APIOperation> GetAPIOperations(List<APIResponse> input,
            List<APIOperationMethod> operationMethod, List<APIOperationMethodParameter> operationMethodPrameters)
        {
            // Both operationMethod and operationMethodPrameters must be non-null. Count is read
            // from the first, and every method and parameter built here is appended to them.
            var result = new List<APIOperation>();

            // result is empty here, so operation ids in each call start at "0". Method ids
            // continue from the number of methods already in operationMethod: if it holds 5, the
            // first new method gets "5". This keeps method ids unique across calls that share the
            // list.
            int callCounter = result.Count;
            int callMethodCounter = operationMethod.Count;
            foreach (var res in input)
            {
                // A response with a SOAP method list is handled only as SOAP, because of the
                // continue below; its resources are never read.
                if (res.soapMethodList != null)
                {
                    // One operation is made per distinct method name, and its name and description
                    // come from the first entry with that name. Every entry with that name then
                    // becomes its own method under that operation. For names [A, A, B] this gives
                    // operations A and B, with two methods under A and one under B.
                    foreach (var opName in res.soapMethodList.Select(s => s.name).Distinct().ToList())
                    {
                        var op = res.soapMethodList.FirstOrDefault(s => s.name.Equals(opName));
                        {
                            var apiOpr = new APIOperation();
                            apiOpr.Opeartion_Id = callCounter.ToString();
                            callCounter++;
                            apiOpr.Name = op.name;
                            apiOpr.API_Id = res.id;
                            apiOpr.Description = op.longDescription;
                            result.Add(apiOpr);

                            var opMethods = res.soapMethodList.Where(s => s.name.Equals(opName)).ToList();
                            if (opMethods != null)
                            {
                                foreach (var opm in opMethods)
                                {
                                    var opMethod = new APIOperationMethod();
                                    opMethod.Opeartion_Id = apiOpr.Opeartion_Id;
                                    opMethod.Name = apiOpr.Name;
                                    opMethod.API_Id = apiOpr.API_Id;
                                    opMethod.OpeartionMathod_Id = callMethodCounter.ToString();
                                    callMethodCounter++;
                                    // The method type comes from the type of the method's first
                                    // endpoint, compared case-insensitively. Any type other than
                                    // SOAP11, SOAP12, POST or GET leaves MethodType unset.
                                    // endPointList must hold at least one entry.
                                    if (opm.endPointList[0].type.Equals("SOAP11", StringComparison.OrdinalIgnoreCase))
                                        opMethod.MethodType = SOAPOperationType.SOAP.ToString();
                                    if (opm.endPointList[0].type.Equals("SOAP12", StringComparison.OrdinalIgnoreCase))
                                        opMethod.MethodType = SOAPOperationType.SOAP12.ToString();
                                    if (opm.endPointList[0].type.Equals("POST", StringComparison.OrdinalIgnoreCase))
                                        opMethod.MethodType = SOAPOperationType.HTTPPOST.ToString();
                                    if (opm.endPointList[0].type.Equals("GET", StringComparison.OrdinalIgnoreCase))
                                        opMethod.MethodType = SOAPOperationType.HTTPGET.ToString();
                                    operationMethod.Add(opMethod);

                                    // Only the first SOAP message is read. Its input and its
                                    // output message are each turned into parameters through
                                    // APIExManager, tagged as input or output, and stamped with
                                    // the API and method ids. The same objects are then added both
                                    // to the shared parameter list and to the method's own list.
                                    if (!string.IsNullOrWhiteSpace(opm.soapMessageList[0].inputMessage))
                                    {
                                        var _data = APIExManager.GetSOAPOperationParams(opm.soapMessageList[0].inputMessage);
                                        if (_data != null && _data.Count() > 0)
                                        {
                                            foreach (var d in _data)
                                            {
                                                d.Type = SOAPMethodParamType.input.ToString();
                                                d.API_Id = apiOpr.API_Id;
                                                d.OpeartionMathod_Id = opMethod.OpeartionMathod_Id;
                                            }
                                            operationMethodPrameters.AddRange(_data);
                                            opMethod.APIOperationMethodPrameters.AddRange(_data);
                                        }
                                    }
                                    if (!string.IsNullOrWhiteSpace(opm.soapMessageList[0].outputMessage))
                                    {
                                        var _data = APIExManager.GetSOAPOperationParams(opm.soapMessageList[0].outputMessage);
                                        if (_data != null && _data.Count() > 0)
                                        {
                                            foreach (var d in _data)
                                            {
                                                d.Type = SOAPMethodParamType.output.ToString();
                                                d.API_Id = apiOpr.API_Id;
                                                d.OpeartionMathod_Id = opMethod.OpeartionMathod_Id;
                                            }
                                            operationMethodPrameters.AddRange(_data);
                                            opMethod.APIOperationMethodPrameters.AddRange(_data);
                                        }
                                    }

                                }
                            }

                        }
                    }
                    // Skipping the REST branch keeps one response from producing operations twice.
                    continue;
                }
                // In REST responses, each REST method of each resource becomes one operation with
                // exactly one method, and the operation's Path is the resource path.
                if (res.resources != null)
                {
                    foreach (var opm in res.resources)
                    {
                        if (opm.restMethods != null)
                        {
                            foreach (var op in opm.restMethods)
                            {
                                {
                                    var apiOpr = new APIOperation();
                                    // Content types are split on commas without trimming, so
                                    // "application/json, text/xml" gives a second entry with a
                                    // leading space. A null content type leaves the array null.
                                    apiOpr.Consumes = op.inputContentType?.Split(',');
                                    apiOpr.Produces = op.outputContentType?.Split(',');
                                    apiOpr.Opeartion_Id = callCounter.ToString();
                                    callCounter++;
                                    apiOpr.Name = op.name;
                                    apiOpr.API_Id = res.id;
                                    apiOpr.Path = opm.path;

                                    result.Add(apiOpr);


                                    var opMethod = new APIOperationMethod();
                                    opMethod.Opeartion_Id = apiOpr.Opeartion_Id;
                                    opMethod.Name = apiOpr.Name;
                                    opMethod.API_Id = apiOpr.API_Id;

                                    opMethod.OpeartionMathod_Id = callMethodCounter.ToString();
                                    callMethodCounter++;
                                    // The HTTP verb is matched case-insensitively against GET,
                                    // PATCH, DELETE, POST and PUT. Any other value leaves
                                    // MethodType unset, and the fallback name at the end then
                                    // starts with a space.
                                    if (op.httpMethod.Equals(RESTHTTPMethod.GET.ToString(), StringComparison.OrdinalIgnoreCase))
                                        opMethod.MethodType = RESTHTTPMethod.GET.ToString();
                                    else if (op.httpMethod.Equals(RESTHTTPMethod.PATCH.ToString(), StringComparison.OrdinalIgnoreCase))
                                        opMethod.MethodType = RESTHTTPMethod.PATCH.ToString();
                                    else if (op.httpMethod.Equals(RESTHTTPMethod.DELETE.ToString(), StringComparison.OrdinalIgnoreCase))
                                        opMethod.MethodType = RESTHTTPMethod.DELETE.ToString();
                                    else if (op.httpMethod.Equals(RESTHTTPMethod.POST.ToString(), StringComparison.OrdinalIgnoreCase))
                                        opMethod.MethodType = RESTHTTPMethod.POST.ToString();
                                    else if (op.httpMethod.Equals(RESTHTTPMethod.PUT.ToString(), StringComparison.OrdinalIgnoreCase))
                                        opMethod.MethodType = RESTHTTPMethod.PUT.ToString();


                                    // Each declared parameter is copied with the method and API
                                    // ids, so it can be joined back to its method and API.
                                    if (op.parameters != null)
                                    {


                                        foreach (var prm in op.parameters)
                                        {
                                            var opMethodParam = new APIOperationMethodParameter();
                                            opMethodParam.OpeartionMathod_Id = opMethod.OpeartionMathod_Id;
                                            opMethodParam.Name = prm.name;
                                            opMethodParam.Description = prm.longDescription;
                                            opMethodParam.Type = prm.paramType;
                                            opMethodParam.DataType = prm.dataType;
                                            opMethodParam.Mandatory = prm.mandatory;
                                            opMethodParam.API_Id = apiOpr.API_Id;

                                            //it is a businees data
                                            if (op.requestResponses != null && string.IsNullOrWhiteSpace(prm.dataType))
                                            {
                                                
                                                // A parameter with no data type, on an operation
                                                // that has request responses, is treated as business
                                                // data named after the first request response. If it
                                                // is multivalue it becomes ReferenceArray; otherwise
                                                // its DataType stays blank.
                                                opMethodParam.BusinessData = op.requestResponses.First().name;
                                                if (prm.multivalue)
                                                    opMethodParam.DataType = "ReferenceArray";
                                               
                                            }
                                            else
                                            {
                                                // Typed multivalue parameters become IntegerArray
                                                // only for "integer", and StringArray for any other
                                                // type, "date" included. Single-valued parameters
                                                // keep their declared type.
                                                if (prm.multivalue)
                                                    opMethodParam.DataType= prm.dataType == "integer" ? "IntegerArray" : "StringArray";
                                            }
                                            operationMethodPrameters.Add(opMethodParam);
                                            opMethod.APIOperationMethodPrameters.Add(opMethodParam);
                                        }
                                    }
                                    // For each response entry, only the first status code named
                                    // "200" whose response has a schema yields one output
                                    // parameter named "response". Several response entries can
                                    // each add one.
                                    if (op.responses != null)
                                    {
                                        foreach (var prm in op.responses)
                                        {
                                            if (prm.statusCodes != null)
                                            {
                                                foreach (var statusCode in prm.statusCodes)
                                                {
                                                    if (statusCode.name.Equals("200") && prm.schema != null)
                                                    {
                                                        var opMethodParam = new APIOperationMethodParameter();
                                                        opMethodParam.OpeartionMathod_Id = opMethod.OpeartionMathod_Id;
                                                        opMethodParam.Name = "response";
                                                        opMethodParam.Description = statusCode.longDescription;
                                                        opMethodParam.Type = "output";
                                                        opMethodParam.API_Id = apiOpr.API_Id;
                                                        opMethodParam.BusinessData = prm.name;

                                                        if (!string.IsNullOrWhiteSpace(prm.schema))
                                                        {
                                                            try
                                                            {

                                                                // When the response has no name, a typed schema sets
                                                                // the data type ("integer" gives IntegerArray,
                                                                // anything else StringArray). When the response is
                                                                // named, an items schema marks ReferenceArray. If
                                                                // the schema JSON fails to parse, the error is
                                                                // logged and the parameter is still added, with no
                                                                // DataType.
                                                                var schema = JsonConvert.DeserializeObject<ITPlanSolution.OpenAPI.Schema>(prm.schema);
                                                                if (string.IsNullOrWhiteSpace(opMethodParam.BusinessData))
                                                                {
                                                                    if(schema?.type!= null)
                                                                      opMethodParam.DataType = schema?.type == "integer" ? "IntegerArray" : "StringArray";

                                                                }
                                                                else
                                                                { 
                                                                    //it is a businees data
                                                                    if (schema?.items != null)
                                                                        opMethodParam.DataType = "ReferenceArray";
                                                                }

                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                LogHelper.WriteError(LogSubjects.General, ex.GetCombinedMessageFromAllExceptions());
                                                            }
                                                        }
                                                        operationMethodPrameters.Add(opMethodParam);
                                                        opMethod.APIOperationMethodPrameters.Add(opMethodParam);

                                                        // Leaves the status-code loop for this response
                                                        // entry, so a repeated "200" code adds no second
                                                        // parameter.
                                                        break;

                                                    }


                                                }
                                            }
                                        }
                                    }

                                    // The fallback name is set last, because it needs MethodType.
                                    // For a blank name, GET and path "/orders" it gives "GET
                                    // /orders". The method's name was copied from the blank
                                    // operation name earlier, so it takes the same value. The
                                    // method is added to the caller's list only now, after its
                                    // parameters.
                                    apiOpr.Name = !string.IsNullOrWhiteSpace(op.name) ? op.name : opMethod.MethodType + " " + opm.path;
                                    opMethod.Name = !string.IsNullOrWhiteSpace(opMethod.Name) ? opMethod.Name : apiOpr.Name;
                                    operationMethod.Add(opMethod);

                                }
                            }
                        }
                    }

                    // A response with neither SOAP methods nor resources yields no operations.
                    continue;
                }




            }
            return result;
        }
        /// <summary>
        /// Get plans from Api Portal SGW result
        /// </summary>
        public static List<API> GetPlans(List<APIResponse> input)
        {
            // Builds API entities as GetAPIs does, but without id, dates, host or schemes, and
            // with the type set from literal strings.
            var result = new List<API>();
            foreach (var res in input)
            {
                var api = new API();
                api.ApiName = res.name;
                api.ApiVersion = res.version;
                api.ApiDescription = res.longDescription;
                api.IsProtected = res.isProtected;
                // The same rule as in GetAPIs applies: a non-null resources list means REST.
                if (res.resources != null)
                    api.Type = "restObject";
                else
                    api.Type = "soapObject";

                api.ApiName = res.name;
                api.ExternalKey = res.centraSiteKey;

                result.Add(api);
            }
            return result;
        }

        /// <summary>
        /// Gets Package entities from the SGW PackageResponse
        /// </summary>
        public static List<Package> GetPackages(List<PackageResponse> input)
        {
            // Copies fields one to one for each package; ExternalKey is taken from centraSiteKey.
            var output = new List<Package>();
            foreach (var item in input)
            {
                var package = new Package();
                package.name = item.name;
                package.id = item.id;
                package.createDate = item.createDate;
                package.deprecated = item.deprecated;
                package.description = item.description;
                package.identifier = item.identifier;
                package.lastModified = item.lastModified;
                package.ExternalKey = item.centraSiteKey;
                output.Add(package);
            }
            return output;
        }


        /// <summary>
        /// Gets Plan entities from the SGW PlanResponse
        /// </summary>
        public static List<Plan> GetPlans(List<PlanResponse> input)
        {
            // One plan is built per plan response, in input order.
            var output = new List<Plan>();
            foreach (var item in input)
            {
                var plan = new Plan();
                plan.name = item.name;
                plan.id = item.id;
                plan.deprecated = item.deprecated;
                // The cost fields are set only when a cost object exists; otherwise they keep
                // their defaults.
                if (item.cost != null)
                {
                    plan.cost_currency = item.cost.currency;
                    plan.cost_duration = item.cost.duration;
                    plan.cost_value = item.cost.value;
                }
                plan.ExternalKey = item.centraSiteKey;
                output.Add(plan);
            }
            return output;
        }

        /// <summary>
        /// Gets Provider entities from the SGW ProviderResponse
        /// </summary>
        public static List<Provider> GetProviders(List<ProviderResponse> input)
        {
            // Copies fields one to one; unlike the other mappers, the external key comes from
            // apiportaluuid.
            var output = new List<Provider>();
            foreach (var item in input)
            {
                var provider = new Provider();
                provider.name = item.name;
                provider.id = item.id;
                provider.createDate = item.createDate;
                provider.lastModified = item.lastModified;
                provider.providerurl = item.providerurl;
                provider.version = item.version;
                provider.description = item.longDescription;
                provider.externalKey = item.apiportaluuid;
                output.Add(provider);
            }
            return output;
        }

        /// <summary>
        /// Gets Event entities from the SGW EventResponse
        /// </summary>
        public static List<Event> GetEvents(List<EventResponse> input)
        {
            // Flattens each event's optional nested context, executor and source objects into one
            // flat Event. A missing block leaves its fields at their defaults.
            var output = new List<Event>();
            foreach (var item in input)
            {
                var _event = new Event();

                _event.id = item.eventid;
                _event.type = item.type;
                _event.status = item.status;
                _event.creationdate = item.creationdate;
                if (item.contextdata != null)
                {
                    _event.consumerAppName = item.contextdata.consumer_appName;
                    // The package id is read from the context's domain_id.
                    _event.packageId = item.contextdata.domain_id;
                    _event.planId = item.contextdata.plan_id;
                    _event.apiId = item.contextdata.api_id;
                    _event.tenant = item.contextdata.tenant;
                    _event.externalProviderId = item.contextdata.provider_id;
                }
                if (item.executor != null)
                {
                    _event.executorEmail = item.executor.email;
                    _event.executorFirstname = item.executor.firstname;
                    _event.executorId = item.executor.id;
                    _event.executorLastname = item.executor.lastname;
                    _event.executorName = item.executor.name;
                }
                if (item.source != null)
                {
                    _event.sourceId = item.source.id;
                }
                output.Add(_event);
            }
            return output;
        }
        /// <summary>
        /// Get query param list above the resource
        /// </summary>
        public static List<string> GetQueryParamList(Import resource)
        {
            // Returns null, not an empty list, when no filter group is set, so callers must check
            // for null.
            if (resource.FilterGroup == null)
                return null;
            // The filter group is handed to FilterGroupProcessor, which builds the query parameter
            // strings from it.
            var filterProcessor = new FilterGroupProcessor();
            return filterProcessor.GetFilters(resource.FilterGroup);
        }
        /// <summary>
        /// Adds the Database Connection Info to each item in the List collection.
        /// 
        /// </summary>
        public static void AddConnectionInfo<T>(this List<T> list, string databaseConnection, string connectionName, string dataConnectionName)
        {
            // Members are bound by name at runtime. Every element's type must have settable
            // members named databaseConnection, connectionName and dataConnectionName, or a
            // runtime binder exception is thrown.
            foreach (var resource in list)
            {
                dynamic d = resource;
                d.databaseConnection = databaseConnection;
                d.connectionName = connectionName;
                d.dataConnectionName = dataConnectionName;
            }
        }
        /// <summary>
        /// Adds the Database Connection Info to each item in the List collection.
        /// 
        /// </summary>
        public static void AddDBConnectionInfo<T>(this List<T> list, string databaseConnection, string databaseConnectionName, string connectionName)
        {
            // This differs from AddConnectionInfo in the third member it sets
            // (databaseConnectionName) and in the order of its parameters: the second argument
            // here is the database connection name.
            foreach (var resource in list)
            {
                dynamic d = resource;
                d.databaseConnection = databaseConnection;
                d.connectionName = connectionName;
                d.databaseConnectionName = databaseConnectionName;
            }
        }

        /// <summary>
        /// Renames API operations to the service operation that already holds one of their methods
        /// </summary>
        public static void MapOperationByMethod(AlfaService alfaService, Data _apis)
        {
          
                // Each operation whose name is not already a service operation name is renamed to
                // the first service operation that holds a method named like one of its methods.
                // Its Description is then set to "$". For example, operation "GetX" with method
                // "Read" becomes "Orders" if service operation "Orders" has a method "Read".
                foreach (var apiOpr in _apis.APIOperations)
                {
                    // When the service has no operation list, no operation is changed.
                    if (alfaService.Operation != null && !alfaService.Operation.Any(s => s.Name.Equals(apiOpr.Name)))
                    {
                        foreach (var opMethod in _apis.APIOperationMethods.Where(opm => opm.Opeartion_Id == apiOpr.Opeartion_Id).ToList())
                        {
                            // false here means a match was found, and it ends the search over this
                            // operation's methods.
                            var mapped = true;
                            foreach (var o in alfaService.Operation)
                            {
                                // Each service operation's OperationMethod list must be non-null.
                                // Service operations are checked in order, and the first match
                                // wins.
                                if (o.OperationMethod.Any(m => m.Name.Equals(opMethod.Name)))
                                {
                                    apiOpr.Name = o.Name;
                                    apiOpr.Description = "$";
                                    mapped = false;
                                    break;
                                }
                            }
                            if (!mapped)
                                break;
                        }
                    }
                }
            

        }
    }
}
