/*
 * Turns JSON from an API gateway into flat, table-like lists and writes them back out under
 * different property names. Most input arrives through write-only properties ('api',
 * 'application', 'planResponse', 'packageResponse', 'count', 'transaction'); 'policy' also has a
 * getter. Their setters keep the incoming list and split nested id arrays into link rows, such as
 * API-to-policy or plan-to-package, and most of them then clear the nested members they copied.
 * Output comes from getter-only properties ('APIs', 'Applications', 'Plans', 'Packages',
 * 'Transactions', 'TransactionDetails') that return the stored lists, next to the link lists the
 * setters fill. The API setter also turns each API's path map or operation list into operations,
 * operation methods and parameters. It numbers them from the current list counts, so those three
 * lists must exist before it runs and keep growing across assignments, while the link lists are
 * replaced on each assignment.
 */
using Briritor.Extensions.APIGatewayInterface.Application.Models;
using Briritor.Extensions.APIGatewayInterface.Common;
using Briritor.Extensions.APIGatewayInterface.Package.Models;
using Briritor.Extensions.APIGatewayInterface.Plan.Models;
using Briritor.Extensions.APIGatewayInterface.Policy.Models;
using Briritor.Extensions.APIGatewayInterface.Transaction.Models;
using Briritor.Extensions.Helpers;
using ITPlanSolution.API;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace Briritor.Extensions.APIGatewayInterface.API.Models
{
    /// <summary>
    /// Holds every list for one gateway export at once. Setting one list also fills or replaces
    /// others, so the order in which properties are assigned changes the result: for example, a
    /// value for "APIPolicies" read after "api" overwrites the rows the Api setter derived.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Runs most input setters with empty lists so the output lists start non-null. With an
        /// empty list no setter loop body runs, but the setters still assign their link lists, and
        /// the lines below then replace those again with fresh empty lists. Policy, ApplicationAPIs
        /// and PolicyAction are not set here and stay null.
        /// </summary>
        public Data()
        {
            // Works before APIOperations exists because, with an empty list, the loop that reads
            // APIOperations.Count never runs. This call is also the only place the constructor
            // gives APIGroups its empty list.
            Api = new List<GatewayAPI>();
            APIPolicy = new List<APIPolicy>();
            PublishedPortals = new List<APIPublishedPortals>();
            Application=new List<Application.Models.Application>();
            ApplicationConsumingAPIs=new List<ApplicationConsumingAPIs>();
            PolicyTT=new List<PolicyTT>();
            PolicyActionTT=new List<PolicyActionTT>();
            // Goes through the 'count' setter, so TransactionsTT returns this empty list until a
            // real value is assigned.
            TransactionCount = new List<Transaction.Models.Transaction>();
            // Goes through the 'transaction' setter, so TransactionDetailsTT starts as this empty
            // list.
            Transaction = new List<TransactionDetails>();
            PlanResponse = new List<PlanResponse>();
            PlanPolicies = new List<PlanPolicy>();
            PlanPackages = new List<PlanPackage>();
            PackageResponse = new List<PackageResponse>();
            PackageAPIs=new List<PackageAPI>();
            PackagePlans = new List<PackagePlan>();
            PackagePolicies = new List<PackagePolicy>();
            PackagePublishedPortals = new List<PackagePublishedPortal>();
            // These three lists must be non-null before a non-empty 'api' value is set, because
            // the Api setter reads their Count to number new rows and adds to them directly.
            APIOperations = new List<APIOperation>();
            APIOperationMethods = new List<APIOperationMethod>();
            APIOperationMethodParameters = new List<APIOperationMethodParameter>();

        }

        /// <summary>
        /// Backing list for the 'api' input. ApiTT returns this same list, whose elements the
        /// setter has already altered.
        /// </summary>
        private List<GatewayAPI> _Api;
        [JsonProperty(PropertyName = "api")]
        public List<GatewayAPI> Api
        {
            // Takes the whole incoming list of APIs and, for each API, derives link rows,
            // operations, methods and parameters before stripping the copied members. The loop
            // needs a non-null list. Every API needs a non-null ApiDefinition, because its Paths
            // is read directly.
            set
            {
                _Api = value;
                // Built fresh for this assignment. At the end of the setter they replace
                // APIPolicy, PublishedPortals and APIGroups, so a second assignment drops the rows
                // from the first.
                List<APIPolicy> apiPolicies =new List<APIPolicy>();
                List<APIGroup> apiGroups = new List<APIGroup>();
                List<APIPublishedPortals> apiPublishedPortals = new List<APIPublishedPortals>();
                foreach( var api in value )
                {
                    // Policies attached to the API and those under each of its scopes (next block)
                    // both become API-to-policy rows with the API's id. Nothing is deduplicated,
                    // so an id listed both on the API and in a scope, or in two scopes, yields two
                    // rows.
                    if (api.Policies!=null)
                    {
                        foreach (var Policyid in api.Policies)
                        {
                            APIPolicy aPIPolicy = new APIPolicy();
                            aPIPolicy.API_Id = api.Id;
                            aPIPolicy.Policy_Id = Policyid;
                            apiPolicies.Add(aPIPolicy);
                        }
                    }
                    if (api.Scopes != null)
                    {
                        foreach (var scope in api.Scopes)
                        {
                            if (scope.Policies != null)
                            {
                                foreach (var Policyid in scope.Policies)
                                {
                                    APIPolicy aPIPolicy = new APIPolicy();
                                    aPIPolicy.API_Id = api.Id;
                                    aPIPolicy.Policy_Id = Policyid;
                                    apiPolicies.Add(aPIPolicy);
                                }
                            }
                        }
                    }
                    // Each portal id becomes one API-to-portal row keyed by the API's id.
                    if (api.PublishedPortals != null)
                    {
                        foreach (var portalid in api.PublishedPortals)
                        {
                            APIPublishedPortals aPIPublishedPortals = new APIPublishedPortals();
                            aPIPublishedPortals.API_Id = api.Id;
                            aPIPublishedPortals.Portal_Id = portalid;
                            apiPublishedPortals.Add(aPIPublishedPortals);
                        }
                    }
                    // Group names are copied into API-to-group rows, but ApiGroups, like Scopes,
                    // is left on the API object, while Policies and PublishedPortals are cleared
                    // below.
                    if (api.ApiGroups != null)
                    {
                        foreach (var group in api.ApiGroups)
                        {
                            APIGroup aPIGroup = new APIGroup();
                            aPIGroup.API_Id = api.Id;
                            aPIGroup.Group = group;
                            apiGroups.Add(aPIGroup);
                        }
                    }
                    // Cleared after copying so these ids reach the output only through APIPolicies
                    // and APIPublishedPortals.
                    api.Policies=null;
                    api.PublishedPortals = null;
                    // Numbering for this API starts at the current list sizes, so ids run on
                    // across all APIs in this object. Example: with 3 operations and 5 methods
                    // already present, this API's first operation gets id "3" and its first method
                    // gets "5".
                    int apioperationcount = APIOperations.Count;
                    int apioperationmethodcount = APIOperationMethods.Count;
                    // An API with a path map is handled only as paths. The operation list is used
                    // only when Paths is null, and an API with neither gets no operations.
                    if (api.ApiDefinition.Paths != null)
                    {
                        // Operations are collected here and appended once after all paths. Methods
                        // and parameters go into the shared lists as soon as they are made.
                        List<APIOperation> apioperations = new List<APIOperation>();
                       
                        var paths = api.ApiDefinition.Paths;
                        // Within a path the verbs are checked in the fixed order GET, POST, PUT,
                        // DELETE, PATCH, so ids follow that order. Example: starting at count 0, a
                        // path with only GET and DELETE gives operation ids "0" and "1" and method
                        // ids "0" and "1". No verb besides these five is read.
                        foreach (string path in paths.Keys)
                        {
                            Path pth = paths[path];
                            // Each verb present yields one operation and exactly one method that
                            // shares its operation id, name and API id. The four blocks below
                            // repeat these steps with their own verb string.
                            if (pth.Get != null)
                            {
                                APIOperation aPIOperation = new APIOperation();
                                aPIOperation.Consumes = pth.Get.Consumes;
                                aPIOperation.Produces = pth.Get.Produces;
                                aPIOperation.Opeartion_Id = apioperationcount.ToString();
                                apioperationcount++;
                                aPIOperation.API_Id = api.Id;
                                aPIOperation.Path = path;
                                aPIOperation.HttpMethod = "GET";
                                // Without an OperationId, the name is the enum member's name, a
                                // space and the path, e.g. "GET /orders".
                                aPIOperation.Name = pth.Get.OperationId ?? RESTHTTPMethod.GET.ToString()+" "+path;
                                // Enabled comes from the path, not from the verb, so every
                                // operation on one path gets the same value.
                                aPIOperation.Enabled = pth.Enabled;
                                aPIOperation.Description = pth.Get.Description;
                                apioperations.Add(aPIOperation);
                                APIOperationMethod aPIOperationMethod = new APIOperationMethod();
                                aPIOperationMethod.Opeartion_Id = aPIOperation.Opeartion_Id;
                                aPIOperationMethod.OpeartionMathod_Id =apioperationmethodcount.ToString();
                                apioperationmethodcount++;
                                aPIOperationMethod.Name = aPIOperation.Name;
                                aPIOperationMethod.API_Id = aPIOperation.API_Id;
                                aPIOperationMethod.MethodType = "GET";
                                // Added to the shared list before its parameters exist, and the
                                // parameter lists are filled afterwards on the same method object.
                                APIOperationMethods.Add(aPIOperationMethod);
                                if (pth.Get.Parameters != null)
                                {
                                    // Request parameters come from the utility call keyed by the
                                    // new method id and API id. They are added both to the flat
                                    // list and to the method's own list.
                                    List<APIOperationMethodParameter> parameters = Common.Utility.GetAPIOperationMethodParameters(pth.Get, aPIOperationMethod.OpeartionMathod_Id, aPIOperation.API_Id);
                                    APIOperationMethodParameters.AddRange(parameters);
                                    aPIOperationMethod.APIOperationMethodPrameters.AddRange(parameters);
                                }
                                if (pth.Get.Responses != null)
                                {
                                    List<APIOperationMethodParameter> parameters = Common.Utility.GetAPIResponseParameters(pth.Get.Responses, aPIOperationMethod.OpeartionMathod_Id, aPIOperation.API_Id);
                                    // Response parameters are appended after the request ones, and
                                    // only when the call returns at least one.
                                    if(parameters.Count>0)
                                    {
                                        APIOperationMethodParameters.AddRange(parameters);
                                        aPIOperationMethod.APIOperationMethodPrameters.AddRange(parameters);
                                    }
                                }
                            }
                            // Same steps as GET with "POST". Here the method id is assigned after
                            // the name and API id, which leaves the numbering unchanged.
                            if(pth.Post != null)
                            {
                                APIOperation aPIOperation = new APIOperation();
                                aPIOperation.Consumes = pth.Post.Consumes;
                                aPIOperation.Produces = pth.Post.Produces;
                                aPIOperation.Opeartion_Id = apioperationcount.ToString();
                                apioperationcount++;
                                aPIOperation.API_Id = api.Id;
                                aPIOperation.Path = path;
                                aPIOperation.HttpMethod = "POST";
                                aPIOperation.Name = pth.Post.OperationId ?? RESTHTTPMethod.POST.ToString() + " " + path;
                                aPIOperation.Description = pth.Post.Description;
                                aPIOperation.Enabled = pth.Enabled;
                                apioperations.Add(aPIOperation);
                                APIOperationMethod aPIOperationMethod = new APIOperationMethod();
                                aPIOperationMethod.Opeartion_Id= aPIOperation.Opeartion_Id;
                                aPIOperationMethod.Name = aPIOperation.Name;
                                aPIOperationMethod.API_Id = aPIOperation.API_Id;
                                aPIOperationMethod.MethodType = "POST";
                                aPIOperationMethod.OpeartionMathod_Id = apioperationmethodcount.ToString();
                                apioperationmethodcount++;
                                APIOperationMethods.Add(aPIOperationMethod);
                                if(pth.Post.Parameters != null)
                                {
                                    List<APIOperationMethodParameter> parameters = Common.Utility.GetAPIOperationMethodParameters(pth.Post, aPIOperationMethod.OpeartionMathod_Id, aPIOperation.API_Id);
                                    APIOperationMethodParameters.AddRange(parameters);
                                    aPIOperationMethod.APIOperationMethodPrameters.AddRange(parameters);
                                }
                                if (pth.Post.Responses != null)
                                {
                                    List<APIOperationMethodParameter> parameters = Common.Utility.GetAPIResponseParameters(pth.Post.Responses, aPIOperationMethod.OpeartionMathod_Id, aPIOperation.API_Id);
                                    if (parameters.Count > 0)
                                 {
                                        APIOperationMethodParameters.AddRange(parameters);
                                        aPIOperationMethod.APIOperationMethodPrameters.AddRange(parameters);
                                    }
                                }
                            }
                            // Same steps as GET with "PUT". A path with GET, POST and PUT starting
                            // at 0 gives this operation id "2".
                            if (pth.Put != null)
                            {
                                APIOperation aPIOperation = new APIOperation();
                                aPIOperation.Consumes = pth.Put.Consumes;
                                aPIOperation.Produces = pth.Put.Produces;
                                aPIOperation.Opeartion_Id = apioperationcount.ToString();
                                apioperationcount++;
                                aPIOperation.API_Id = api.Id;
                                aPIOperation.Path = path;
                                aPIOperation.HttpMethod = "PUT";
                                aPIOperation.Name = pth.Put.OperationId?? RESTHTTPMethod.PUT.ToString() + " " + path;
                                aPIOperation.Description = pth.Put.Description;
                                aPIOperation.Enabled = pth.Enabled;
                                apioperations.Add(aPIOperation);
                                APIOperationMethod aPIOperationMethod = new APIOperationMethod();
                                aPIOperationMethod.Opeartion_Id = aPIOperation.Opeartion_Id;
                                aPIOperationMethod.Name = aPIOperation.Name;
                                aPIOperationMethod.API_Id = aPIOperation.API_Id;
                                aPIOperationMethod.MethodType = "PUT";
                                aPIOperationMethod.OpeartionMathod_Id = apioperationmethodcount.ToString();
                                apioperationmethodcount++;
                                APIOperationMethods.Add(aPIOperationMethod);
                                if (pth.Put.Parameters != null)
                                {
                                    List<APIOperationMethodParameter> parameters = Common.Utility.GetAPIOperationMethodParameters(pth.Put, aPIOperationMethod.OpeartionMathod_Id, aPIOperation.API_Id);
                                    APIOperationMethodParameters.AddRange(parameters);
                                    aPIOperationMethod.APIOperationMethodPrameters.AddRange(parameters);
                                }
                                if (pth.Put.Responses != null)
                                {
                                    List<APIOperationMethodParameter> parameters = Common.Utility.GetAPIResponseParameters(pth.Put.Responses, aPIOperationMethod.OpeartionMathod_Id, aPIOperation.API_Id);
                                    if (parameters.Count > 0)
                                    {
                                        APIOperationMethodParameters.AddRange(parameters);
                                        aPIOperationMethod.APIOperationMethodPrameters.AddRange(parameters);
                                    }
                                }
                            }
                            // Same steps as GET with "DELETE".
                            if (pth.Delete != null)
                            {
                                APIOperation aPIOperation = new APIOperation();
                                aPIOperation.Consumes = pth.Delete.Consumes;
                                aPIOperation.Produces = pth.Delete.Produces;
                                aPIOperation.Opeartion_Id = apioperationcount.ToString();
                                apioperationcount++;
                                aPIOperation.API_Id = api.Id;
                                aPIOperation.Path = path;
                                aPIOperation.HttpMethod = "DELETE";
                                aPIOperation.Name = pth.Delete.OperationId?? RESTHTTPMethod.DELETE.ToString() + " " + path;
                                aPIOperation.Description = pth.Delete.Description;
                                aPIOperation.Enabled = pth.Enabled;
                                apioperations.Add(aPIOperation);
                                APIOperationMethod aPIOperationMethod = new APIOperationMethod();
                                aPIOperationMethod.Opeartion_Id = aPIOperation.Opeartion_Id;
                                aPIOperationMethod.Name = aPIOperation.Name;
                                aPIOperationMethod.API_Id = aPIOperation.API_Id;
                                aPIOperationMethod.MethodType = "DELETE";
                                aPIOperationMethod.OpeartionMathod_Id =apioperationmethodcount.ToString();
                                apioperationmethodcount++;
                                APIOperationMethods.Add(aPIOperationMethod);
                                if(pth.Delete.Parameters != null)
                                {
                                    List<APIOperationMethodParameter> parameters = Common.Utility.GetAPIOperationMethodParameters(pth.Delete, aPIOperationMethod.OpeartionMathod_Id, aPIOperation.API_Id);
                                    APIOperationMethodParameters.AddRange(parameters);
                                    aPIOperationMethod.APIOperationMethodPrameters.AddRange(parameters);
                                }
                                if (pth.Delete.Responses != null)
                                {
                                    List<APIOperationMethodParameter> parameters = Common.Utility.GetAPIResponseParameters(pth.Delete.Responses, aPIOperationMethod.OpeartionMathod_Id, aPIOperation.API_Id);
                                    if (parameters.Count > 0)
                                    {
                                        APIOperationMethodParameters.AddRange(parameters);
                                        aPIOperationMethod.APIOperationMethodPrameters.AddRange(parameters);
                                    }
                                }
                            }
                            // Checked last, so on a path with all five verbs PATCH gets the
                            // highest operation and method ids of that path.
                            if (pth.Patch != null)
                            {
                                APIOperation aPIOperation = new APIOperation();
                                aPIOperation.Consumes = pth.Patch.Consumes;
                                aPIOperation.Produces = pth.Patch.Produces;
                                aPIOperation.Opeartion_Id = apioperationcount.ToString();
                                apioperationcount++;
                                aPIOperation.API_Id = api.Id;
                                aPIOperation.Path = path;
                                aPIOperation.HttpMethod = "PATCH";
                                aPIOperation.Name = pth.Patch.OperationId ?? RESTHTTPMethod.PATCH.ToString() + " " + path;
                                aPIOperation.Description = pth.Patch.Description;
                                aPIOperation.Enabled = pth.Enabled;
                                apioperations.Add(aPIOperation);
                                APIOperationMethod aPIOperationMethod = new APIOperationMethod();
                                aPIOperationMethod.Opeartion_Id = aPIOperation.Opeartion_Id;
                                aPIOperationMethod.Name = aPIOperation.Name;
                                aPIOperationMethod.API_Id = aPIOperation.API_Id;
                                aPIOperationMethod.MethodType = "PATCH";
                                aPIOperationMethod.OpeartionMathod_Id = apioperationmethodcount.ToString();
                                apioperationmethodcount++;
                                APIOperationMethods.Add(aPIOperationMethod);
                                if(pth.Patch.Parameters != null)
                                {
                                    List<APIOperationMethodParameter> parameters = Common.Utility.GetAPIOperationMethodParameters(pth.Patch, aPIOperationMethod.OpeartionMathod_Id, aPIOperation.API_Id);
                                    APIOperationMethodParameters.AddRange(parameters);
                                    aPIOperationMethod.APIOperationMethodPrameters.AddRange(parameters);
                                }
                                if (pth.Patch.Responses != null)
                                {
                                    List<APIOperationMethodParameter> parameters = Common.Utility.GetAPIResponseParameters(pth.Patch.Responses, aPIOperationMethod.OpeartionMathod_Id, aPIOperation.API_Id);
                                    if (parameters.Count > 0)
                                    {
                                        APIOperationMethodParameters.AddRange(parameters);
                                        aPIOperationMethod.APIOperationMethodPrameters.AddRange(parameters);
                                    }
                                }
                            }
                        }

                        // Appends this API's operations so that the count read at the top of the
                        // next loop pass includes them.
                        if(APIOperations == null)
                            APIOperations = apioperations;
                        else
                        APIOperations.AddRange(apioperations);
                    }
                    else if(api.ApiDefinition.OperationsInfo != null)
                    {
                        // Branch for APIs described by an operation list: one operation per entry
                        // and one method per binding of that entry.
                        List<APIOperation> apioperations = new List<APIOperation>();
                        foreach (var opInfo in api.ApiDefinition.OperationsInfo)
                        {
                            // Unlike path operations, these get no Path, HttpMethod, Consumes,
                            // Produces or Description here.
                            var apiOperation=new APIOperation();
                            apiOperation.Opeartion_Id = apioperationcount.ToString();
                            apioperationcount++;
                            apiOperation.API_Id = api.Id;
                            apiOperation.Name = opInfo.Name;
                            apiOperation.Enabled = opInfo.Enabled;
                            // Each binding adds one method under the same operation id. Example:
                            // starting at 0 and 0, two entries with two bindings each give
                            // operations "0" and "1" and methods "0" to "3", with "0" and "1"
                            // belonging to operation "0".
                            foreach (var binding in opInfo.bindings)
                            {
                                var operMethod = new APIOperationMethod();
                                operMethod.Opeartion_Id = apiOperation.Opeartion_Id;
                                operMethod.Name = opInfo.Name;
                                operMethod.BindingName = binding.name;
                                operMethod.API_Id = apiOperation.API_Id;
                                // The binding type decides MethodType, compared ignoring case.
                                // "http" with specifier GET gives HTTPGET, and "http" with any
                                // other specifier gives HTTPPOST. "soap12" gives SOAP12, and every
                                // other type, including "soap", gives SOAP.
                                if (binding.type.Equals("http", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (binding.specifier.Equals("GET", StringComparison.OrdinalIgnoreCase))
                                    {
                                        operMethod.MethodType = SOAPOperationType.HTTPGET.ToString();
                                    }
                                    else
                                    {
                                        operMethod.MethodType = SOAPOperationType.HTTPPOST.ToString();
                                    }
                                }
                                else if (binding.type.Equals("soap12", StringComparison.OrdinalIgnoreCase))
                                {
                                    operMethod.MethodType = SOAPOperationType.SOAP12.ToString();
                                }
                                else
                                {
                                    operMethod.MethodType = SOAPOperationType.SOAP.ToString();
                                }
                               

                                // The method id is taken before the parameters are read because
                                // each parameter is stamped with it.
                                operMethod.OpeartionMathod_Id = apioperationmethodcount.ToString();
                                apioperationmethodcount++;
                                // Input-message parameters come from APIExManager and are then
                                // marked as input and tagged with this API id and method id. A
                                // null or empty result adds nothing.
                                if (!string.IsNullOrWhiteSpace(binding.inputMessage))
                                {
                                    var apiInputParams = APIExManager.GetSOAPOperationParams(binding.inputMessage);
                                    if (apiInputParams != null && apiInputParams.Count > 0)
                                    {
                                        foreach (var param in apiInputParams)
                                        {
                                            param.Type = SOAPMethodParamType.input.ToString();
                                            param.API_Id = apiOperation.API_Id;
                                            param.OpeartionMathod_Id = operMethod.OpeartionMathod_Id;
                                        }
                                        APIOperationMethodParameters.AddRange(apiInputParams);
                                        operMethod.APIOperationMethodPrameters.AddRange(apiInputParams);
                                    }
                                }
                                // Output-message parameters are handled the same way and marked as
                                // output. They follow the input ones in both the flat list and the
                                // method's list.
                                if (!string.IsNullOrWhiteSpace(binding.outputMessage))
                                {
                                    var apiOutParams = APIExManager.GetSOAPOperationParams(binding.outputMessage);
                                    if (apiOutParams != null && apiOutParams.Count > 0)
                                    {
                                        foreach (var param in apiOutParams)
                                        {
                                            param.Type = SOAPMethodParamType.output.ToString();
                                            param.API_Id = apiOperation.API_Id;
                                            param.OpeartionMathod_Id = operMethod.OpeartionMathod_Id;
                                        }
                                        APIOperationMethodParameters.AddRange(apiOutParams);
                                        operMethod.APIOperationMethodPrameters.AddRange(apiOutParams);
                                    }
                                }
                                // Unlike the path branch, the method joins the shared list only
                                // after its parameters are attached.
                                APIOperationMethods.Add(operMethod);
                                
                            }
                            // The operation is added after all its methods, so APIOperations still
                            // follows the order of OperationsInfo.
                            apioperations.Add(apiOperation);
                        }
                        if (APIOperations == null)
                            APIOperations = apioperations;
                        else
                            APIOperations.AddRange(apioperations);
                    }
                    // Address data moves from the definition onto the API itself before the
                    // definition is cleared at the end of this pass.
                    api.BasePath=api.ApiDefinition.BasePath;
                    api.Host=api.ApiDefinition.Host;
                    api.Schemes=api.ApiDefinition?.Schemes;
                    if (api.ApiDefinition?.nativeUri != null)
                    {
                        api.Schemes = new List<string>();
                        foreach(var scm in api.ApiDefinition?.nativeUri)
                        {
                            // Split always returns at least one element, so a URI without ':'
                            // contributes its whole text.
                            api.Schemes.Add(scm.Split(':')?.First());
                        }
                        api.Schemes=api.Schemes.Distinct().ToList();
                    }
                    // Cleared so that the output API no longer carries the definition; its content
                    // now lives in the operation, method and parameter lists.
                    api.ApiDefinition=null;
                }
                // Replaces rather than appends, unlike the operation lists, which keep growing
                // across assignments of 'api'.
                APIPolicy=apiPolicies;
                PublishedPortals = apiPublishedPortals;
                APIGroups = apiGroups;
            }

        }

        /// <summary>
        /// Output side of 'api': returns the list the setter stored, with the per-API changes
        /// already applied. 'api' has no getter, so it is never written out itself.
        /// </summary>
        [JsonProperty(PropertyName = "APIs")]
        public List<GatewayAPI> ApiTT
        {
            get
            {
                return _Api;
            }
        }

        /// <summary>
        /// Filled by the Api setter. Assigning it directly after 'api' discards the derived rows.
        /// </summary>
        [JsonProperty(PropertyName = "APIPolicies")]
        public List<APIPolicy> APIPolicy { get; set; }

        /// <summary>
        /// Filled by the Api setter from each API's PublishedPortals and replaced on every
        /// assignment of 'api'.
        /// </summary>
        [JsonProperty(PropertyName = "APIPublishedPortals")]
        public List<APIPublishedPortals> PublishedPortals { get; set; }
        /// <summary>
        /// Set only by the Api setter, including the empty assignment made in the constructor.
        /// </summary>
        [JsonProperty(PropertyName = "APIGroups")]
        public List<APIGroup> APIGroups { get; set; }


        /// <summary>
        /// Grows across assignments of 'api'. Its Count is the first operation id given to the next
        /// API.
        /// </summary>
        [JsonProperty(PropertyName = "APIOperations")]
        public List<APIOperation> APIOperations { get; set; }

        /// <summary>
        /// Holds methods from both branches, each tied to its operation by Opeartion_Id. Its Count
        /// is the first method id given to the next API.
        /// </summary>
        [JsonProperty(PropertyName = "APIOperationMethods")]
        public List<APIOperationMethod> APIOperationMethods { get; set; }

        /// <summary>
        /// Holds every parameter in one list. Each one is also on its method's own list and tagged
        /// with the method id and API id.
        /// </summary>
        [JsonProperty(PropertyName = "APIOperationMethodParameters")]
        public List<APIOperationMethodParameter> APIOperationMethodParameters { get; set; }


        /// <summary>
        /// Plain pass-through list; no setter derives anything from it.
        /// </summary>
        [JsonProperty(PropertyName = "applications")]
        public List<ApplicationAPI> ApplicationAPIs
        {
            set;get;
        }
        /// <summary>
        /// Backing list for the 'application' input, returned by ApplicationTT.
        /// </summary>
        private List<Application.Models.Application> _Application;
        [JsonProperty(PropertyName = "application")]
        public List<Application.Models.Application> Application
        {
            // Each id in an application's ConsumingAPIs becomes one row linking that API id to the
            // application's idTT. Applications without the list add nothing, and the resulting
            // rows replace ApplicationConsumingAPIs on every assignment.
            set
            {
                _Application = value;
                List<ApplicationConsumingAPIs> consumingAPIs= new List<ApplicationConsumingAPIs>();
                foreach (var applRes in value)
                {
                    if (applRes.ConsumingAPIs != null)
                    {
                        foreach (var apiId in applRes.ConsumingAPIs)
                        {
                            ApplicationConsumingAPIs applConsumingAPI = new ApplicationConsumingAPIs();
                            applConsumingAPI.API_Id = apiId;
                            applConsumingAPI.Application_Id = applRes.idTT;
                            consumingAPIs.Add(applConsumingAPI);
                        }
                    }
                }
                ApplicationConsumingAPIs = consumingAPIs;
            }
        }

        /// <summary>
        /// Output name for the list received as 'application'. The setter does not change the
        /// application objects themselves.
        /// </summary>
        [JsonProperty(PropertyName = "Applications")]
        public List<Application.Models.Application> ApplicationTT
        {
            get
            {
                return _Application;
            }
        }

        /// <summary>
        /// Filled by the Application setter. Assigning it after 'application' discards the derived
        /// rows.
        /// </summary>
        [JsonProperty(PropertyName = "ApplicationConsumingAPIs")]
        public List<ApplicationConsumingAPIs> ApplicationConsumingAPIs {set;get;}

        
        /// <summary>
        /// Backing list for 'policy'. The constructor never sets it, so it stays null until a value
        /// is assigned.
        /// </summary>
        private IList<Policy.Models.Policy> _Policy;
        [JsonProperty(PropertyName = "policy")]
        public IList<Policy.Models.Policy> Policy
        {
            get{
                return _Policy;
            }
            // Unlike the other inputs, this property also has a getter, so the raw list is written
            // back out under 'policy' alongside the flattened Policies and PolicyActions. The loop
            // needs a non-null list, while null entries inside it are skipped.
            set{
                _Policy = value;
                List<PolicyTT> policies=new List<PolicyTT>();
                List<PolicyActionTT> policyactions=new List<PolicyActionTT>();
                foreach (var polRes in value)
                {
                    if (polRes != null)
                    {
                        // Copies the scalar fields one by one into a flat row.
                        PolicyTT policyTT = new PolicyTT();
                        policyTT.active = polRes.active;
                        policyTT.id = polRes.id;
                        policyTT.global = polRes.global;
                        policyTT.policyScope = polRes.policyScope;
                        policyTT.systemPolicy = polRes.systemPolicy;
                        policyTT.policyScope = polRes.policyScope;
                        // Only the first name and first description are kept. A null or empty
                        // array gives null.
                        policyTT.name = polRes.names?.FirstOrDefault()?.value;
                        policyTT.description = polRes.descriptions?.FirstOrDefault()?.value;
                        policies.Add(policyTT);
                        // Each enforcement in each stage becomes one action row carrying the
                        // enforcement object id, the owning policy id and the stage key. Example:
                        // a policy with one stage holding two enforcements gives two rows with the
                        // same stageKey and policy_id.
                        if (polRes.policyEnforcements != null)
                        {
                            foreach (var polenf in polRes.policyEnforcements)
                            {
                                foreach (var ench in polenf.enforcements)
                                {
                                    PolicyActionTT policyActionTT = new PolicyActionTT();
                                    policyActionTT.id = ench.enforcementObjectId;
                                    policyActionTT.policy_id = policyTT.id;
                                    policyActionTT.stageKey = polenf.stageKey;
                                    policyactions.Add(policyActionTT);
                                }
                            }
                            
                        }
                    }
                }
                // Both lists are replaced together, so a new 'policy' value drops earlier rows.
                PolicyTT = policies;
                PolicyActionTT= policyactions;
            }
        }

        [JsonProperty(PropertyName = "Policies")]
        public List<PolicyTT> PolicyTT { get; set; }
        [JsonProperty(PropertyName = "PolicyActions")]
        public List<PolicyActionTT> PolicyActionTT {  get; set; }


        /// <summary>
        /// Plain pass-through list, not derived from 'policy' and not set by the constructor.
        /// </summary>
        [JsonProperty(PropertyName = "policy_action")]
        public List<PolicyAction> PolicyAction { get; set; }


        /// <summary>
        /// Output name for the list received as 'count'. The two properties share one field, and
        /// nothing is converted between them.
        /// </summary>
        [JsonProperty(PropertyName = "Transactions")]
        public List<Transaction.Models.Transaction> TransactionsTT
        {
            get
            {
                return _Transactions;
            }
        }
        List<Transaction.Models.Transaction> _Transactions;
        /// <summary>
        /// Input only, with no getter; it just stores the list for TransactionsTT.
        /// </summary>
        [JsonProperty(PropertyName = "count")]
        public List<Transaction.Models.Transaction> TransactionCount
        {
            set
            {
                _Transactions = value;
            }
        }
        /// <summary>
        /// Shared by the 'transaction' input and the 'TransactionDetails' output.
        /// </summary>
        List<TransactionDetails> _TransactionDetails;

        /// <summary>
        /// Returns exactly what the 'transaction' setter stored.
        /// </summary>
        [JsonProperty(PropertyName = "TransactionDetails")]
        public List<TransactionDetails> TransactionDetailsTT
        {
            get
            {
                return _TransactionDetails;
            }
        }
        /// <summary>
        /// Input only; stores the list without changing it.
        /// </summary>
        [JsonProperty(PropertyName = "transaction")]
        public List<TransactionDetails> Transaction
        {
            set
            {
                _TransactionDetails = value;
            }
        }


        /// <summary>
        /// Output name for plans received as 'planResponse', returned after the setter has
        /// flattened them.
        /// </summary>
        [JsonProperty(PropertyName = "Plans")]
        public List<PlanResponse> PlanResponseTT
        {
            get
            {
                return _PlanResponse;
            }
        }

        List<PlanResponse> _PlanResponse;
        [JsonProperty(PropertyName = "planResponse")]
        public List<PlanResponse> PlanResponse
        {
            // For each plan, package ids and policy ids become link rows keyed by plan.id, and the
            // cost object is spread into flat fields. The loop needs a non-null list.
            set
            {
                _PlanResponse = value;
                List<PlanPolicy> planPolicies= new List<PlanPolicy>();
                List<PlanPackage> planPackages = new List<PlanPackage>();
                foreach (var plan in value)
                {
                    if (plan.packageIds != null)
                    {
                        foreach (var packageId in plan.packageIds)
                        {
                            PlanPackage planPackage = new PlanPackage();
                            planPackage.plan_id = plan.id;
                            planPackage.package_id = packageId;
                            planPackages.Add(planPackage);
                        }
                    }
                    if (plan.policies != null)
                    {
                        foreach (var policy in plan.policies)
                        {
                            PlanPolicy planPolicy = new PlanPolicy();
                            planPolicy.plan_id = plan.id;
                            planPolicy.policy_id = policy;
                            planPolicies.Add(planPolicy);
                        }
                    }
                    // When cost is null, cost_currency, cost_duration and cost_value are left with
                    // whatever values the plan already had.
                    if (plan.cost != null)
                    {
                        plan.cost_currency=plan.cost.currency;
                        plan.cost_duration=plan.cost.duration;
                        plan.cost_value=plan.cost.value;
                    }
                    // Cleared after copying so these values reach the output only through the flat
                    // cost fields, PlanPolicies and PlanPackages.
                    plan.cost=null;
                    plan.policies = null;
                    plan.packageIds = null;
                }
                // Both link lists are replaced on each assignment of 'planResponse'.
                PlanPolicies = planPolicies;
                PlanPackages = planPackages;
            }
        }

        [JsonProperty(PropertyName = "PlanPolicies")]
        public List<PlanPolicy> PlanPolicies { get; set; }
        [JsonProperty(PropertyName = "PlanPackages")]
        public List<PlanPackage> PlanPackages { get; set; }

        /// <summary>
        /// Output name for packages received as 'packageResponse', returned after the setter has
        /// stripped their id arrays.
        /// </summary>
        [JsonProperty(PropertyName = "Packages")]
        public List<PackageResponse> PackageResponseTT
        {
            get
            {
                return _PackageResponse;
            }
        }
        List<PackageResponse> _PackageResponse;
        [JsonProperty(PropertyName = "packageResponse")]
        public List<PackageResponse> PackageResponse
        {
            set
            {
                // Each of the four id arrays on a package becomes link rows keyed by package.id,
                // and the arrays are then cleared on the package. The loop needs a non-null list.
                // Example: a package with two API ids and one plan id gives two PackageAPI rows
                // and one PackagePlan row.
                _PackageResponse = value;
                List<PackagePublishedPortal> packagePublishedPortals = new List<PackagePublishedPortal>();
                List<PackagePlan> packagePlans = new List<PackagePlan>();
                List<PackageAPI> packageAPIs = new List<PackageAPI>();
                List<PackagePolicy> packagePolicies = new List<PackagePolicy>();
                foreach (var package in value)
                {
                    if (package.publishedPortals != null)
                    {
                        foreach (var portal in package.publishedPortals)
                        {
                            PackagePublishedPortal packagePublishedPortal = new PackagePublishedPortal();
                            packagePublishedPortal.package_id = package.id;
                            packagePublishedPortal.portal_id = portal;
                            packagePublishedPortals.Add(packagePublishedPortal);
                        }
                    }
                    if (package.planIds != null)
                    {
                        foreach (var planId in package.planIds)
                        {
                            PackagePlan packagePlan = new PackagePlan();
                            packagePlan.package_id = package.id;
                            packagePlan.plan_id = planId;
                            packagePlans.Add(packagePlan);
                        }
                    }
                    if (package.apiIds != null)
                    {
                        foreach (var apiId in package.apiIds)
                        {
                            PackageAPI packageAPI = new PackageAPI();
                            packageAPI.package_id = package.id;
                            packageAPI.api_id = apiId;
                            packageAPIs.Add(packageAPI);
                        }
                    }
                    if (package.policyIds != null)
                    {
                        foreach (var policyId in package.policyIds)
                        {
                            PackagePolicy packagePolicy = new PackagePolicy();
                            packagePolicy.package_id = package.id;
                            packagePolicy.policy_id = policyId;
                            packagePolicies.Add(packagePolicy);
                        }
                    }
                    package.apiIds=null;
                    package.planIds = null;
                    package.policyIds = null;
                    package.publishedPortals = null;
                }

                // All four link lists are replaced together on each assignment, so rows from an
                // earlier 'packageResponse' value are dropped.
                PackageAPIs = packageAPIs;
                PackagePlans = packagePlans;
                PackagePolicies = packagePolicies;
                PackagePublishedPortals = packagePublishedPortals;
            }
        }

        /// <summary>
        /// Filled by the PackageResponse setter. Assigning it afterwards discards the derived rows,
        /// as with the other three lists below.
        /// </summary>
        [JsonProperty(PropertyName = "PackagePublishedPortals")]
        public List<PackagePublishedPortal> PackagePublishedPortals { get; set; }
        [JsonProperty(PropertyName = "PackagePlans")]
        public List<PackagePlan> PackagePlans { get; set; }
        [JsonProperty(PropertyName = "PackageAPIs")]
        public List<PackageAPI> PackageAPIs { get; set; }
        [JsonProperty(PropertyName = "PackagePolicies")]
        public List<PackagePolicy> PackagePolicies { get; set; }
    }
}
