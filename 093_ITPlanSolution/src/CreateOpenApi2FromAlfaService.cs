/*
 * Turns an AlfaService model into an OpenAPI2 (Swagger 2.0) object. ConvertAlfaServiceToOpenApi2
 * fills the header fields, then GetResourcesAndMethods loads mapping configuration into _aPiCntx
 * and picks one of three path builders: one for a service without operations, one for operations
 * without methods, and one for operations with methods. Each builder turns business data usages or
 * method parameters into OpenAPI operations, parameters and single "200" responses. Business data
 * used as a body, parameter or response schema is registered once in the shared _dataSchemas
 * dictionary. Paths must be built before definitions are copied onto the result, and missing XML
 * configuration aborts with AlfaSolutionException while unmappable operations become text appended
 * to the service description.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ITPlanSolution.API;
using ITPlanSolution.OpenAPI;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace ITPlanSolution
{
    /// <summary>
    /// Holds the context plus two pieces of state filled during a conversion: the API context read
    /// from configuration and the collected definition schemas.
    /// </summary>
    public class CreateOpenApi2FromAlfaService
    {
        /// <summary>
        /// Resolves AlfaReference values to instances and gives access to the XML object
        /// definitions that drive the mapping.
        /// </summary>
        private readonly IAlfaContext _aCntx;

        /// <summary>
        /// Set by PopulateApiCntx at the start of every path build; MapParam, GetOpenApiParamModel
        /// and GetBusinessDataProperties read it without a null check, so they work only after that
        /// call.
        /// </summary>
        private APIContext? _aPiCntx = null;
        /// <summary>
        /// Collects definition schemas keyed by business data name; it is created once per instance
        /// and never cleared, so a second conversion on the same instance starts with the
        /// definitions of the first.
        /// </summary>
        private readonly Dictionary<string, Schema>? _dataSchemas = new Dictionary<string, Schema>();
        public CreateOpenApi2FromAlfaService(IAlfaContext aCntx)
        {
            // Only the context is stored here; the rest of the state is built inside
            // ConvertAlfaServiceToOpenApi2.
            _aCntx = aCntx;
        }

        /// <summary>
        /// Converts Alpha technical service (API design) to OpenApi2 based response
        /// </summary>
        /// <param name="alfaService">Alpha service representation of the API</param>
        /// <returns>OpenAPI2 object which is a serializeable and deserializeable object</returns>
        public OpenAPI2 ConvertAlfaServiceToOpenApi2(AlfaService alfaService)
        {
            // Base path and Swagger version are fixed and do not depend on the service.
            OpenAPI2 openapi2 = new()
            {
                basePath = "/",
                swagger = "2.0",
            };
            openapi2.info = new()
            {
                title = alfaService.Name,
                version = alfaService.Version,
                description = alfaService.Description,
            };
            // The host is a fixed value and is not taken from the service model.
            openapi2.host = "example.com";
            openapi2.definitions = new Dictionary<string, Schema>();
            // When the service lists no media types, the defaults that a freshly constructed
            // Operation carries are used; consumes follows the same rule on the next line.
            openapi2.produces = alfaService.Produces.Count > 0 ? alfaService.Produces : new Operation().produces;
            openapi2.consumes = alfaService.Consumes.Count > 0 ? alfaService.Consumes : new Operation().consumes;
            // Must run before the definitions check below, because building the paths is what sets
            // _aPiCntx and fills _dataSchemas.
            openapi2.paths = GetResourcesAndMethods(alfaService);
            openapi2.schemes = alfaService.Protocols;
            // When no schema was registered, definitions keeps the empty dictionary assigned
            // above; otherwise the field's dictionary object itself is assigned, so later
            // additions on this instance show up in it too.
            if (this._dataSchemas?.Count > 0)
            {
                openapi2.definitions = this._dataSchemas;
            } 
            return openapi2;
        }

        #region get resources and methods
        /// <summary>
        /// Maps for Alpha standard REST API 
        /// </summary>
        /// <param name="alfaService">Technical service in Briritor</param>
        /// <returns>getPaths object instance want to populate</returns>
        private Dictionary<string, PathItem>? GetResourcesAndMethods(AlfaService alfaService)
        {
            // Stays empty and is returned as is when the service has neither operations nor
            // business data usage.
            Dictionary<String, PathItem>? paths = new Dictionary<string, PathItem>();
            // populating the API context
            PopulateApiCntx(alfaService);
            // if there is no operation defined
            if (alfaService.Operation is null || alfaService.Operation.Count <= 0)
            {
                // if no operation defined, then it will be based on Bus Data usage of the service
                if (alfaService.BusinessDataUsage is null || alfaService.BusinessDataUsage.Count <= 0) 
                {
                    // With no operations and no usage there is nothing to map, so explanatory text
                    // goes into the service description instead of a path.
                    alfaService.Description += GetBusinessUsageDescriptions(alfaService);
                    return paths;
                }
                // Service without operations: one path per business data usage, with verbs chosen
                // from its CRUD flags.
                paths = CreatePathsBasedOnSvcUsage(alfaService);
                return paths;
            }
            
            // if service has no methods
            if (!ServiceHasMethods(alfaService))
            {
                // it will be assuming that service is defined based on operation
                Dictionary<String, PathItem> TempPaths = CreatePathsBasedOnOperations(alfaService);
                // CreatePathsBasedOnOperations stores error messages as keys with null values;
                // only real path items are kept, and each message is appended to the description
                // on a new line.
                foreach (KeyValuePair<String, PathItem> path in TempPaths)
                {
                    if(path.Value != null)
                        paths.Add(path.Key, path.Value);
                    else alfaService.Description = alfaService.Description + "\n" + path.Key;   
                }
                
                // Operations exist but none has a method, so each operation is mapped through its
                // highest priority business data usage.
                return paths;
            }

            // SOAP or REST with methods service are handled similarly
            paths = CreatePathsBasedOnMethods(alfaService);
            // Reached only when at least one operation has a method; operations without methods
            // are then reported as text by CreatePathsBasedOnMethods instead of being mapped
            // through their business data.
            return paths;
        }

        /// <summary>
        /// Loads the ServiceResourceMapping XML definition and keeps the parts later steps need in
        /// _aPiCntx; it runs once per GetResourcesAndMethods call, before any path builder.
        /// </summary>
        private void PopulateApiCntx(AlfaService alfaService)
        {
            AlfaObjectDef? xmlObjDef = (AlfaObjectDef?)_aCntx.ModelSource.ViewManager.GetXmlObjectDef("ServiceResourceMapping");
            if (xmlObjDef == null)
            {
                // A missing definition and a definition that fails to deserialize raise the same
                // message, and both stop the whole conversion.
                throw new AlfaSolutionException(SolTr.Translate("Please specify a valid definition for the XML object ServiceResourceMapping."));
            }

            ServiceResourceMapping? servicesResourceMapping = APIManager.XmlDeserialize<ServiceResourceMapping>(xmlObjDef.XmlDef);
            if (servicesResourceMapping == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Please specify a valid definition for the XML object ServiceResourceMapping."));
            }
            
            // Picks the data type mapping whose BriritorStereotype equals the service stereotype;
            // it is null when no entry matches or the list is absent, and type lookups then fall
            // back to "string" or to the raw type name.
            DataTypeMapping? DataTypeMapping = servicesResourceMapping.DataTypeMappings?.DataTypeMapping.FirstOrDefault(s => s.BriritorStereotype.Equals(alfaService.Stereotype));
            // The context is stored again here so helpers that read _aPiCntx.aCntx use the same
            // context as _aCntx.
            _aPiCntx = new API.APIContext()
            {
                ServiceInst = _aCntx.GetInstance(alfaService.REFSTR),
                DataTypeMapping = DataTypeMapping,
                BusinessData = new(),
                ServiceResourceMapping = servicesResourceMapping,
                aCntx = _aCntx,
            };
        }

        /// <summary>
        /// Returns true once any non-null operation has a non-empty method list; ForEach still
        /// visits every operation, and a null operation list gives false.
        /// </summary>
        private bool ServiceHasMethods(AlfaService alfaService)
        {
            bool bRetVal = false;
            if (alfaService is not null)
            {
                alfaService.Operation?.ForEach(iOperation =>
                {
                    if (iOperation is not null)
                    {
                        if (iOperation.OperationMethod?.Count > 0)
                        {
                            bRetVal = true; // atleast one operation have methods define
                        }
                    }

                });
            }
            return bRetVal;
        }

        /// <summary>
        /// Creates one path per usage, "/" plus the business data name, with one operation per set
        /// CRUD flag. Example: a usage of "Customer" with Create and Read gives "/Customer" with a
        /// post whose operationId is "createCustomer" and a get with "readCustomer". A usage with
        /// no flags still adds an empty path item, and two usages resolving to the same name make
        /// Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, PathItem>? CreatePathsBasedOnSvcUsage(AlfaService alfaService)
        {
            Dictionary<string, PathItem>? dtSvcOperations = new Dictionary<string, PathItem>();
            if (alfaService is not null)
            {
                alfaService.BusinessDataUsage.ForEach(item =>
                {
                    string sBusName = _aCntx.GetInstance(item.DataReference).GetStrValue("Name").ToString();
                    PathItem oPathItem = new PathItem();
                    if (item.Create)
                    {
                        Operation oPost = new Operation() { operationId = "Create".ToLower() + sBusName };
                        oPathItem.post = oPost;
                        // Each verb sees only this one usage, so the POST/PUT body and GET/DELETE
                        // query parameters come from its IsInput flag and the response from its
                        // IsOutput flag.
                        oPathItem.post.parameters = GetInParameters(RESTHTTPMethod.POST, new List<BusinessDataUsage> { item });
                        oPost.responses = GetResponseSchema(new List<BusinessDataUsage> { item }); 
                    }

                    if (item.Update)
                    {
                        Operation oPut = new Operation() { operationId = "Update".ToLower() + sBusName };
                        oPathItem.put = oPut;
                        oPathItem.put.parameters = GetInParameters(RESTHTTPMethod.PUT, new List<BusinessDataUsage> { item });
                        oPut.responses = GetResponseSchema(new List<BusinessDataUsage> { item }); 
                    }

                    if (item.Delete)
                    {
                        Operation oDelete = new Operation() { operationId = "Delete".ToLower() + sBusName };
                        oPathItem.delete = oDelete;
                        oPathItem.delete.parameters = GetInParameters(RESTHTTPMethod.DELETE, new List<BusinessDataUsage> { item });
                        oDelete.responses = GetResponseSchema(new List<BusinessDataUsage> { item }); 
                    }

                    if (item.Read)
                    {
                        Operation oGet = new Operation() { operationId = "Read".ToLower() + sBusName };
                        oPathItem.get = oGet;
                        oPathItem.get.parameters = GetInParameters(RESTHTTPMethod.GET, new List<BusinessDataUsage> { item });
                        oGet.responses = GetResponseSchema(new List<BusinessDataUsage> { item }); 
                    }


                    dtSvcOperations.Add("/"+sBusName, oPathItem);
                });
            }
            return dtSvcOperations;
        }

        /// <summary>
        /// Create paths in the OpenApi2 response for a service defined by operations
        /// </summary>
        /// <param name="alfaService">Service defined by operations</param>
        /// <returns>Populated paths</returns>
        private Dictionary<String, PathItem> CreatePathsBasedOnOperations(AlfaService alfaService)
        {
            // Keys are paths, except for entries with a null value, whose key is an error message
            // that the caller moves into the service description.
            Dictionary<String, PathItem> paths = new Dictionary<string, PathItem>();
            alfaService.Operation.ForEach(iOperation =>
            {
                // retrieving the business data usage with highest priority
                BusinessDataUsage? businessDataUsage = GetPriorityBusDataUsage(alfaService.BusinessDataUsage, iOperation);

                // if there is no business usage defined then operation will not be mapped
                if (businessDataUsage == null) 
                {
                    string? sErrDescription = "\n"+string.Format(SolTr.Translate("Operation {0} not executed because no business data usage (CRUD) has been defined."), iOperation.Name);
                    // The message key already starts with a line break; returning from the lambda
                    // skips only this operation, and the loop goes on with the next one.
                    paths.Add(sErrDescription, null); // explaining the exception not executing the operation
                    return;
                }

                AlfaInstance? businessData = _aCntx.GetInstance(businessDataUsage.DataReference);
                // Default path is business data name then operation name, for example
                // "/Customer/Find".
                string sPathOrResource = $"/{businessData.GetStrValue("Name")}/{iOperation.Name}";
                if (!string.IsNullOrWhiteSpace(iOperation.ResourcePath))
                {
                    sPathOrResource = iOperation.ResourcePath;
                }
                // Checked after ResourcePath, so it turns the path into "/Find" even when a
                // resource path is configured.
                if (businessDataUsage.RemoveBusinessDataFromPath)
                {
                    sPathOrResource = $"/{iOperation.Name}";
                }

                // Parameters and responses use the operation's usage list when it has one,
                // otherwise the service's list, while the verb comes from the priority usage
                // chosen above.
                List<BusinessDataUsage> lstSvcbusDataUsage = iOperation.BusinessDataUsage ?? alfaService.BusinessDataUsage;
                PathItem oPathItem = GetPathItem(iOperation, businessDataUsage, lstSvcbusDataUsage);
                // The raw ResourcePath is passed as well, so when it is set, AddUpdatePaths stores
                // the item under that resource path rather than under sPathOrResource.
                AddUpdatePaths(iOperation.ResourcePath, sPathOrResource, oPathItem, paths);
            });
            return paths;
        }

        /// <summary>
        /// Create paths in the OpenApi2 response for a service defined by operation methods
        /// </summary>
        /// <param name="alfaService">Service defined by method </param>
        /// <returns>Populated paths</returns>
        private Dictionary<String, PathItem> CreatePathsBasedOnMethods(AlfaService alfaService)
        {
            Dictionary<String, PathItem> paths = new Dictionary<string, PathItem>();
            // The TechServiceManager definition supplies, per service stereotype, the method
            // stereotypes and the HTTP method type each one stands for.
            AlfaObjectDef? techObjDef = (AlfaObjectDef?)this._aCntx.ModelSource.ViewManager.GetXmlObjectDef("TechServiceManager");
            if (techObjDef == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Please specify a valid definition for the XML object TechServiceManager."));
            }
            TechServiceManagerXML? techServiceManagerXml = APIManager.XmlDeserialize<TechServiceManagerXML>(techObjDef.XmlDef);
            TechServiceStereotype? serviceStereotype = techServiceManagerXml.Stereotypes?.FirstOrDefault(s => s.Name.Equals(alfaService.Stereotype));
            List<TechServiceStereotype> stereotypes = null;
            if (serviceStereotype?.Stereotypes is not null)
            {
                // Only the first nested stereotype group is consulted; its Stereotypes list maps
                // method stereotype names to a MethodType.
                stereotypes = serviceStereotype.Stereotypes[0].Stereotypes;
            }

            foreach (AlfaOperation iOperation in alfaService.Operation)
            {
                if (iOperation is not null)
                {
                    List<AlfaOperationMethod>? oprMtds = iOperation.OperationMethod;
                    // An operation without methods yields no path, only a translated note appended
                    // to the service description.
                    if (oprMtds is null || oprMtds.Count <= 0) // no operation method defined so nothing should be mapped
                        alfaService.Description += "\n" +
                            string.Format(SolTr.Translate("Technical service operation {0} has no method defined."), iOperation.Name);

                    else
                    {
                        string operPath = string.Empty; // populate optional referable entity
                        if (iOperation.BusinessDataUsage is not null)
                        {
                            // Exactly one usage on the operation means every method path gets the
                            // prefix "/" plus that business data name; zero or several usages give
                            // no prefix.
                            if (iOperation.BusinessDataUsage?.Count == 1) // it means only one business data is referred to all methods
                            {
                                AlfaInstance businessData = this._aCntx.GetInstance(iOperation?.BusinessDataUsage?.FirstOrDefault().DataReference);
                                operPath = $"/{businessData?.GetStrValue("Name")}";
                            }
                        }
                        foreach (AlfaOperationMethod method in oprMtds)
                        {
                            PathItem pathItem = new PathItem();
                            // A MethodType from the stereotype mapping wins; otherwise the
                            // method's own stereotype is used as the type and compared with the
                            // REST verbs and SOAP types below.
                            string? type = stereotypes?.FirstOrDefault(m => m.Name.Equals(method?.Stereotype))?.MethodType;
                            if (string.IsNullOrWhiteSpace(type))
                                type = method.Stereotype; // REST method type may not defined in case of GET

                            AlfaInstance? oprMethodInstance = this._aCntx.GetInstance(new(method?.REFSTR));

                            // populate request parameter
                            List<Parameter> inparams = GetOpenApiParamModel(method?.OperationMethodParam);
                            // Null when the method has no parameters, and the default responses of
                            // a new Operation are then used.
                            IDictionary<string, Response>? responseSchema = GetResponseSchema(method?.OperationMethodParam);
                            Operation oOperation = new Operation()
                            {
                                operationId = oprMethodInstance.GetStrValue("Name")?.ToString(),
                                description = oprMethodInstance.GetStrValue("Description")?.ToString(),
                            };

                            // Operation-level media types replace the Operation defaults only when
                            // the operation lists at least one.
                            if (iOperation is not null && iOperation.Produces.Count > 0)
                                oOperation.produces = iOperation.Produces;

                            if (iOperation is not null && iOperation.Consumes.Count > 0)
                                oOperation.consumes = iOperation.Consumes;
                            oOperation.responses = responseSchema ?? new Operation().responses;

                            // populating the specific path item
                            if (type.Equals(RESTHTTPMethod.GET.ToString()))
                            {
                                // The type is compared with the enum member names; on a REST match
                                // the same Operation is stored under that verb together with the
                                // parameters built above.
                                pathItem.get = oOperation;
                                pathItem.get.parameters = inparams;
                            }

                            if (type.Equals(RESTHTTPMethod.DELETE.ToString()))
                            {
                                pathItem.delete = oOperation;
                                pathItem.delete.parameters = inparams;
                            }

                            if (type.Equals(RESTHTTPMethod.POST.ToString()))
                            {
                                pathItem.post = oOperation;
                                pathItem.post.parameters = inparams;
                            }

                            if (type.Equals(RESTHTTPMethod.PUT.ToString()))
                            {
                                pathItem.put = oOperation;
                                pathItem.put.parameters = inparams;
                            }

                            if (type.Equals(RESTHTTPMethod.PATCH.ToString()))
                            {
                                pathItem.patch = oOperation;
                                pathItem.patch.parameters = inparams;
                            }

                            // SOAP, SOAP12 and HTTPGET store the operation as get and HTTPPOST as
                            // post, without assigning the built parameters; a type matching
                            // nothing leaves the path item empty, and it is still added.
                            if (type.Equals(SOAPOperationType.HTTPGET.ToString()) 
                                || type.Equals(SOAPOperationType.SOAP.ToString())
                                || type.Equals(SOAPOperationType.SOAP12.ToString()))
                            {
                                // Rare but Yes, http verb GET can be used with SOAP 
                                pathItem.get = oOperation; 
                            }

                            if (type.Equals(SOAPOperationType.HTTPPOST.ToString()))
                            {
                                pathItem.post = oOperation;
                            }

                            // Example: method "GetById" on an operation with the single usage
                            // "Customer" gives "/Customer/GetById"; without that prefix it is
                            // "/GetById".
                            string operationPath = "/" + method?.Name;
                            if (!string.IsNullOrWhiteSpace(operPath))
                                operationPath = operPath + operationPath;
                            // Every method gets its own PathItem; methods sharing the operation's
                            // ResourcePath are merged into one entry when their verbs differ.
                            AddUpdatePaths(iOperation.ResourcePath, operationPath, pathItem, paths);
                        }
                    }
                }
            }
            return paths;
        }

        /// <summary>
        /// Chooses the key under which a path item is stored, depending on whether the operation
        /// has a resource path and whether that key is already taken.
        /// </summary>
        private void AddUpdatePaths(string? sOperationResPath, string? sCurPath, PathItem oCurPathItem, Dictionary<string, PathItem> paths)
        {
            // Without a resource path the item goes under the current path; if that path is
            // already present, the new item is dropped without an error.
            if (string.IsNullOrWhiteSpace(sOperationResPath) && !paths.ContainsKey(sCurPath) )
            {
                paths.Add(sCurPath, oCurPathItem); // path will be formed as /{Bus Data Name}/{Operation}
            }
            else if (!string.IsNullOrWhiteSpace(sOperationResPath) && !paths.ContainsKey(sOperationResPath)) // add resource path to the path
            {
                // The first item for a resource path is stored under it and sCurPath is not used.
                paths.Add(sOperationResPath, oCurPathItem);
                
            }
            else if(!string.IsNullOrWhiteSpace(sOperationResPath) && paths.ContainsKey(sOperationResPath)) 
            {
                /*
                 * The resource path is already in use: merge the operations when their HTTP verbs differ,
                 * otherwise add the current path below the resource path.
                 */
                PathItem? mergedOperation = MergePathItems(paths[sOperationResPath], oCurPathItem);
                // The merged item replaces the existing entry and keeps the operations of both.
                if (mergedOperation != null) {
                    paths[sOperationResPath] = mergedOperation;
                }
                else 
                {
                    // When the verbs clash the item is nested under the resource path, for example
                    // "/orders" plus "/Customer/Find" gives "/orders/Customer/Find"; Add throws if
                    // that combined key exists too.
                    string opPath = sOperationResPath + sCurPath;
                    paths.Add(opPath, oCurPathItem);
                }
                
            }
        }

        /// <summary>
        /// Returns null when both items define the same verb among the seven checked; otherwise it
        /// returns a new item that takes each verb from src when set, else from dst. Example: src
        /// with get and dst with post gives one item with get and post.
        /// </summary>
        private static PathItem? MergePathItems(PathItem src, PathItem dst)
        {
            PathItem oPathItem = new PathItem();

            if (src.HasGet() && dst.HasGet()) 
                return null;

            if (src.HasPost() && dst.HasPost())
                return null;

            if (src.HasDelete() && dst.HasDelete())
                return null;

            if (src.HasPut() && dst.HasPut())
                return null;

            if (src.HasOptions() && dst.HasOptions())
                return null;

            if (src.HasPatch() && dst.HasPatch())
                return null;

            if (src.HasHead() && dst.HasHead())
                return null;

            // Only these seven verbs are copied into the new item.
            oPathItem.get = src.get ?? dst.get;
            oPathItem.post = src.post ?? dst.post;
            oPathItem.delete = src.delete ?? dst.delete;
            oPathItem.put = src.put ?? dst.put;
            oPathItem.options = src.options ?? dst.options;
            oPathItem.patch = src.patch ?? dst.patch;
            oPathItem.head = src.head ?? dst.head;

            return oPathItem;
        }

        /// <summary>
        /// Builds the response map for business data usages; it always holds exactly one entry,
        /// under "200".
        /// </summary>
        private IDictionary<string, Response> GetResponseSchema(List<BusinessDataUsage> lstbusDataUsageParams)
        {

            // Only usages flagged IsOutput decide the response schema.
            List<BusinessDataUsage> lstOut = lstbusDataUsageParams.FindAll(item => item.IsOutput);

            // prepare response for 200
            Response response = new Response();
            if (lstOut.Count== 0) // no business data usage defined as output
            {
                response.Description = SolTr.Translate("There is no business data usage defined as output.");
            }
            else if (lstOut.Count > 1) // more than one out param defined as output
            {
                // With several outputs no schema is set; the description lists their names, for
                // example "Customer,Order".
                string sBusDataName = GetAllBusDataName(lstOut);
                response.Description = String.Format(SolTr.Translate("More than one business data ({0}) usage is defined as output."), sBusDataName);
            }

            else
            {
                // With exactly one output, the response refers to "#/definitions/" plus its name,
                // and the definition is registered so that reference resolves.
                AlfaInstance? busDataInst = _aCntx.GetInstance(lstOut?.FirstOrDefault()?.DataReference);
                string sBusName = busDataInst.GetStrValue("Name")?.ToString();
                response.Description = busDataInst.GetStrValue("Description")?.ToString();
                response.schema = new Schema()
                {
                    // OpenApi schema
                    @ref = "#/definitions/" + sBusName
                };
                AddBusinessDataDefinition(sBusName, busDataInst.Reference);
            }

            // Used whenever the chosen branch left the description blank, including an output
            // whose business data has no description.
            if (string.IsNullOrWhiteSpace(response.Description))
                response.Description = SolTr.Translate("successful operation");
            Dictionary<string, Response> dtReponses = new Dictionary<string, Response>(); // => added for the HTTP code 200
            dtReponses.Add("200", response);   
            return dtReponses;
        }

        /// <summary>
        /// POST and PUT get one body parameter, GET and DELETE get query parameters, and any other
        /// verb such as PATCH gets an empty list, never null.
        /// </summary>
        private IList<Parameter>? GetInParameters(RESTHTTPMethod oHttpVerb, List<BusinessDataUsage> lstbusDataUsageParams)
        {
            // there could be two cases
            // 1. POST and PUT verb the (input,inout) datausage has to mapped to the "body" type
            // 2. GET and DELETE verb the (input,inout) datases has to mapped to the "query" type
            List<Parameter> inParams = new List<Parameter>();
            
            switch (oHttpVerb)
            {
                case RESTHTTPMethod.POST:
                case RESTHTTPMethod.PUT:
                    Parameter param = PreparParam(lstbusDataUsageParams);
                    inParams.Add(param);
                    break;

                case RESTHTTPMethod.GET:
                case RESTHTTPMethod.DELETE:
                    List<Parameter> parameters = PreparParams(lstbusDataUsageParams);
                    inParams.AddRange(parameters);
                    break;
            }
            return inParams;
        }

        /// <summary>
        /// Reduces each usage to a copy that keeps only its first set flag in the order Create,
        /// Update, Delete, Read, with the verb POST, PUT, DELETE or GET, and drops usages without
        /// flags. It then picks by the same order, so position in the list matters only among equal
        /// flags. Example: A with Read and B with Update and Read become A Read/GET and B
        /// Update/PUT, and B is returned.
        /// </summary>
        private BusinessDataUsage? GetPriorityBusDataUsage(List<BusinessDataUsage> lstBusDataUsage) // alternate could be operation one
        {
            // there can be multiple bus data usage for one operation
            // the service usage can be identified any of the CRUD operation defines on the bus data usage
            // but what would happen if services uses more than one Bus data usage
            List<BusinessDataUsage> lstBusWithCurd = new List<BusinessDataUsage>();

            lstBusDataUsage?.ForEach(iBusDataUsage =>
            {
                BusinessDataUsage? oCurrentBusDataUsage = null;

                if (iBusDataUsage.Create)
                    oCurrentBusDataUsage = new BusinessDataUsage() { Create = iBusDataUsage.Create, oHttpVerb = RESTHTTPMethod.POST };
                else if(iBusDataUsage.Update)
                    oCurrentBusDataUsage = new BusinessDataUsage() { Update = iBusDataUsage.Update, oHttpVerb = RESTHTTPMethod.PUT};
                else if(iBusDataUsage.Delete)
                    oCurrentBusDataUsage = new BusinessDataUsage() { Delete = iBusDataUsage.Delete, oHttpVerb = RESTHTTPMethod.DELETE };
                else if(iBusDataUsage.Read)
                    oCurrentBusDataUsage = new BusinessDataUsage() { Read = iBusDataUsage.Read, oHttpVerb = RESTHTTPMethod.GET};

                // this need to be done outside otherwise will overridge erlier assignment i.e. oCurrentBusDataUsages will be null
                if(oCurrentBusDataUsage != null)
                {
                    // Only DataReference is carried over; IsInput, IsOutput and the other flags
                    // are not, so the copy is used only for its verb and its data.
                    oCurrentBusDataUsage.DataReference = iBusDataUsage.DataReference;
                    lstBusWithCurd.Add(oCurrentBusDataUsage);
                }
            });

            // A null list or a list without any flagged usage gives null, which makes the caller
            // report the operation as not mapped.
            if (lstBusWithCurd.Count <= 0)
                return null;

            if (lstBusWithCurd.Count == 1)
            {
                // if there is only one Bus data usage defined for the operation then should prepared with path name as /BusDataName/Operation
                BusinessDataUsage? oRetBusDataUsage = lstBusWithCurd.FirstOrDefault();
                if(oRetBusDataUsage != null)
                {
                    // A single candidate explicitly keeps the business data name in the path.
                    oRetBusDataUsage.RemoveBusinessDataFromPath = false;
                    return oRetBusDataUsage;
                }
                
            }

            // Every copy has exactly one flag set, so with two or more candidates one of the four
            // lookups always finds a match.
            BusinessDataUsage? oBusDataUsage = lstBusWithCurd.FirstOrDefault(item => item.Create);
            if (oBusDataUsage != null)// check wheteher any CRUD operation has create set to yes
            {
                return oBusDataUsage;
            } 

            oBusDataUsage = lstBusWithCurd.FirstOrDefault(item => item.Update);
            if (oBusDataUsage != null) // check wheteher any CRUD operation has update set to yes
            {
                return oBusDataUsage;
            }

            oBusDataUsage = lstBusWithCurd.FirstOrDefault(item => item.Delete);
            if (oBusDataUsage != null)// check whteher any CRUD operation has delete set to yes
                return oBusDataUsage;

            return lstBusWithCurd.FirstOrDefault(item => item.Read);
        }

        /// <summary>
        /// Produces an item with exactly one verb, chosen by the single flag on the priority usage;
        /// operationId and description come from the operation.
        /// </summary>
        private PathItem GetPathItem(AlfaOperation iOperation, BusinessDataUsage businessDataUsage, List<BusinessDataUsage> lstbusDataUsageParams)
        {
            PathItem oPathItem = new PathItem();

            Operation oOperation = new Operation() { operationId = iOperation.Name, description = iOperation.Description};
            if (businessDataUsage == null)
            {
                // A null usage gives an empty item; CreatePathsBasedOnOperations returns before
                // reaching this call with null.
                return oPathItem; // operation will not be mapped as there is no transaction bus usage defined
            }
            else
            {
                if (iOperation.Produces.Count > 0)
                    oOperation.produces = iOperation.Produces;

                if (iOperation.Consumes.Count > 0)
                    oOperation.consumes = iOperation.Consumes;

                // The copy's oHttpVerb matches its flag (POST for Create, PUT for Update, DELETE
                // for Delete, GET for Read), so the body or query choice in GetInParameters agrees
                // with the verb used here.
                if(businessDataUsage.Create)
                {
                    oPathItem.post = oOperation;
                    oPathItem.post.parameters = GetInParameters(businessDataUsage.oHttpVerb, lstbusDataUsageParams);
                    oOperation.responses = GetResponseSchema(lstbusDataUsageParams);
                }
                else if(businessDataUsage.Update)
                {
                    oPathItem.put = oOperation;
                    oPathItem.put.parameters = GetInParameters(businessDataUsage.oHttpVerb, lstbusDataUsageParams);
                    oOperation.responses = GetResponseSchema(lstbusDataUsageParams);
                }
                else if (businessDataUsage.Delete)
                {
                    oPathItem.delete = oOperation;
                    oPathItem.delete.parameters = GetInParameters(businessDataUsage.oHttpVerb, lstbusDataUsageParams);
                    oOperation.responses = GetResponseSchema(lstbusDataUsageParams);
                }
                else if (businessDataUsage.Read)
                {
                    oPathItem.get = oOperation;
                    oPathItem.get.parameters = GetInParameters(businessDataUsage.oHttpVerb, lstbusDataUsageParams);
                    oOperation.responses = GetResponseSchema(lstbusDataUsageParams);
                }
                
            }

            return oPathItem;
        }

        /// <summary>
        /// Builds the single parameter located in and named "body"; it is not required in any
        /// branch.
        /// </summary>
        private Parameter PreparParam(List<BusinessDataUsage> lstbusDataUsageParams)
        {
            List<BusinessDataUsage>? lstInParams = lstbusDataUsageParams?.FindAll(
                item => item.IsInput);

            Parameter oParam = new Parameter()
            {
                _in = "body",
                name = "body",
                required = false
            };

            if (lstInParams?.Count == 0)
            {
                // No input usage: the parameter has no schema and its description says why.
                oParam.description = SolTr.Translate("There is no business data usage defined as input.");
                oParam.required = false;
            }
            
            else if(lstInParams?.Count > 1)
            {
                // Several input usages: no schema is set and the description lists the business
                // data names.
                string sBusDataName = GetAllBusDataName(lstInParams);
                oParam.description = String.Format(SolTr.Translate("More than one business data ({0}) usage is defined as input."), sBusDataName);
                oParam.required = false;
            }

            else
            {
                // Exactly one input usage: its business data becomes the schema reference and is
                // registered as a definition.
                AlfaInstance? busDataInst = _aCntx.GetInstance(
                    lstInParams?.FirstOrDefault()?.DataReference);
                string sBusName = busDataInst.GetStrValue("Name")?.ToString();
                oParam.description = busDataInst.GetStrValue("Description")?.ToString();
                oParam.schema = new Schema()
                {
                    // OpenApi schema
                    @ref = "#/definitions/" + sBusName
                };
                oParam.required = false;
                AddBusinessDataDefinition(sBusName, busDataInst.Reference);
            }
            return oParam;
        }

        /// <summary>
        /// Returns an empty list, not null, when no usage is an input; otherwise the query
        /// parameters come from MapParam.
        /// </summary>
        private List<Parameter>? PreparParams(List<BusinessDataUsage> lstbusDataUsageParams)
        {
            // With a POST or PUT there will be one parameter to map, with GET so many to map.
            // However, in theory one parameter can be mapped for any HTTP verb.
            List<BusinessDataUsage>? lstInParams = lstbusDataUsageParams?.FindAll(
                item => item.IsInput);
            List<Parameter> parameters = new List<Parameter>();

            if (lstInParams is null || lstInParams.Count == 0) 
                return parameters; // there is no in bus data usage defined, no parameter required

            MapParam(lstInParams, parameters);
            return parameters;
        }

        /// <summary>
        /// For every input usage adds one query parameter per attribute marked as an identifier;
        /// the first parameter with a given name is kept and later ones, such as the same attribute
        /// reached through another usage, are skipped.
        /// </summary>
        private void MapParam(List<BusinessDataUsage> lstInBusDataUsage, List<Parameter> lstPrams)
        {
            lstInBusDataUsage.ForEach(iInBus =>
            {
                Parameter oParam = new Parameter()
                {
                    _in = "query",
                    name = "query",
                    required = false
                };

                AlfaInstance? busDataInst = _aCntx.GetInstance(iInBus?.DataReference);
                // Names the attribute property that marks identifier attributes; when it is not
                // configured no query parameters are produced.
                string? sName = _aPiCntx.ServiceResourceMapping?.BusinessDataAttributeParameterIdentifier?.Name;
                if (sName != null)
                {
                    // Values is a comma-separated list compared as split, without trimming, and
                    // case-insensitively, so "Key,Search" matches a property value of "key".
                    List<string>? lstBusDataValue = _aPiCntx?.ServiceResourceMapping?.BusinessDataAttributeParameterIdentifier?.Values?.Split(',')?.ToList();
                    // Loop through business attributes
                    _aCntx.GetRefArrayValue(busDataInst, "Attributes").ToArray().ToList().ForEach(item =>
                    {
                        AlfaInstance? busDataAttrInst = _aCntx.GetInstance((AlfaReference)item);
                        string sBusAttrVal = busDataAttrInst.GetValue(sName)?.ToString();
                        if (lstBusDataValue != null && lstBusDataValue.Contains(sBusAttrVal, StringComparer.OrdinalIgnoreCase))
                        {
                            string? alfaAttrType = busDataAttrInst.GetStrValue("Type")?.ToString();
                            // The parameter type comes from the attribute type mapping matching
                            // the attribute's Type; a missing or blank mapping gives "string".
                            AttributeDataType? attrDataType = _aPiCntx.DataTypeMapping?.AttributeDataType?.FirstOrDefault(s => s.BriritorAttributeType.Equals(alfaAttrType));
                            oParam = new Parameter()
                            {
                                _in = "query",
                                name = busDataAttrInst.GetStrValue("Name")?.ToString(),
                                type = string.IsNullOrWhiteSpace(attrDataType?.ExternalPropertyType) ? "string" : attrDataType?.ExternalPropertyType,
                                description = busDataAttrInst.GetStrValue("Description")?.ToString(),
                                required = false
                            };
                            if(oParam.type == null)
                            {
                                oParam.type = "string";
                                oParam.description += " As there is no data type mapping defined, assigned default value string";
                            }

                            // The duplicate check compares names with case-sensitive Equals.
                            if(!lstPrams.Any(s => s.name.Equals(oParam.name)))
                            {
                                lstPrams.Add(oParam);
                            }
                            
                        }
                    });
                }
            });
        }

        /// <summary>
        /// The operation's own usages decide first; the service-level usages are consulted only
        /// when none of the operation's usages has a CRUD flag.
        /// </summary>
        private BusinessDataUsage? GetPriorityBusDataUsage(List<BusinessDataUsage> lstSvcbusDataUsage, AlfaOperation iOperation)
        {
            BusinessDataUsage? oBusDataUsage = GetPriorityBusDataUsage(iOperation.BusinessDataUsage);
            if (oBusDataUsage != null)
                return oBusDataUsage;

            oBusDataUsage = GetPriorityBusDataUsage(lstSvcbusDataUsage);
            return oBusDataUsage;
        }

        /// <summary>
        /// Builds the text appended to the service description when it has neither operations nor
        /// business data usage, starting from a translated notice.
        /// </summary>
        private string GetBusinessUsageDescriptions(AlfaService alfaService)
        {
            string sDescription = SolTr.Translate("Service has no operations defined.");
            if (alfaService?.BusinessDataUsage is not null)
                return sDescription;

            alfaService?.BusinessDataUsage?.ForEach(item => sDescription += GetDescription(item));
            return sDescription;
        }

        /// <summary>
        /// For one usage, builds the business data name followed by the business data description
        /// and the usage description, each on its own line.
        /// </summary>
        private string GetDescription(BusinessDataUsage oBusDataUsage)
        {
            string sDescription = string.Empty;
            if(oBusDataUsage is not null)
            {
                AlfaInstance oBusData = _aCntx.GetInstance(oBusDataUsage.DataReference);
                sDescription += $"\n {oBusData.GetStrValue("Name")}";
                string? sBusDesc = oBusData.GetStrValue("Description")?.ToString();
                if (!string.IsNullOrWhiteSpace(sBusDesc))
                    sDescription += "\n" + string.Format(SolTr.Translate("Description : {0}"), sBusDesc);

                sBusDesc = "\n " + oBusDataUsage.Description;
                if (!string.IsNullOrWhiteSpace(sBusDesc))
                    sDescription += "\n" + string.Format(SolTr.Translate("Description : {0}"), sBusDesc);
            }
            return sDescription;
        }

        /// <summary>
        /// The first registration for a name wins; later calls with the same name return at once
        /// even with a different reference, and a null reference gives an object schema with no
        /// properties.
        /// </summary>
        private void AddBusinessDataDefinition(string sBusDataName, AlfaReference oBusinessDataRef)
        {
            if (_dataSchemas.ContainsKey(sBusDataName)) return;
            var oSchema = new Schema()
            {
                type = "object",
                properties = GetBusinessDataProperties(oBusinessDataRef)
            };
            this._dataSchemas.Add(sBusDataName, oSchema);
        }

        /// <summary>
        /// Joins the resolved business data names with commas, for example "Customer,Order".
        /// </summary>
        private string GetAllBusDataName(List<BusinessDataUsage> lstInBusDataUsage)
        {
            List<string> lstBusDataName = new List<string>();
            lstInBusDataUsage.ForEach(item =>
            {
                var busDataInst = _aCntx.GetInstance(item.DataReference);
                lstBusDataName.Add(busDataInst.GetStrValue("Name").ToString());
            });
            return string.Join(",", lstBusDataName);
        }

        /// <summary>
        /// Turns method parameters into OpenAPI parameters; output parameters are left to the
        /// response built from the same list.
        /// </summary>
        private List<Parameter> GetOpenApiParamModel(List<AlfaOperationMethodParam>? alfaParams)
        {
            List<Parameter> lstOaParams = new List<Parameter>();
            if (alfaParams is null) return lstOaParams;

            foreach(AlfaOperationMethodParam oAlfaOprMtparam in alfaParams)
            {
                if (string.Equals(oAlfaOprMtparam.Type, "output", StringComparison.OrdinalIgnoreCase))
                    continue; // output params are written as response instead of parameters
                var oParam = new Parameter()
                {
                    name = oAlfaOprMtparam.Name,
                    description = oAlfaOprMtparam.Description
                };

                // The mapped external type is used when there is one. Otherwise the Briritor data
                // type name is written as it is.
                DataType? alfaType = _aPiCntx.DataTypeMapping?.
                    DataType?.FirstOrDefault(s => s.BriritorPropertyType.Equals(oAlfaOprMtparam.DataType));
                // With a mapping the external type is used, and the StringArray and IntegerArray
                // mappings also set the item type; without one the raw DataType is written.
                if (alfaType != null)
                {
                    switch (alfaType.BriritorPropertyType) {
                        case "StringArray":
                            oParam.items = new Items();
                            oParam.items.type = "string";
                            break;
                        case "IntegerArray":
                            oParam.items = new Items();
                            oParam.items.type = "integer";
                            break;
                    }
                    oParam.type = alfaType.ExternalPropertyType;
                }
                else oParam.type = oAlfaOprMtparam.DataType;

                //map the type e.g swagger type 'formdata' map to query
               
                
                oParam._in = "path";
                // Location defaults to "path"; input parameters keep it, other kinds are looked up
                // in TypeMapping, and a kind without an entry also stays "path".
                if (!string.Equals(oAlfaOprMtparam.Type, "input", StringComparison.OrdinalIgnoreCase))
                {
                    if (AlfaOperationMethodParam.TypeMapping.ContainsKey(oAlfaOprMtparam.Type))
                        oParam._in = AlfaOperationMethodParam.TypeMapping[oAlfaOprMtparam.Type];
                }

                // The Mandatory flag of the method parameter becomes the required flag.
                oParam.required = oAlfaOprMtparam.Mandatory;
                // A parameter bound to a whole business data gets a schema reference and a
                // registered definition; one bound to an attribute is only renamed to the
                // attribute's name.
                if (!oAlfaOprMtparam.BusinessData.IsEmpty)
                {
                    if(oAlfaOprMtparam.BusinessDataAttribute.IsEmpty)
                    {
                        var busSchema = new Schema();
                        string businessDataName = _aPiCntx.aCntx.GetInstance(oAlfaOprMtparam.BusinessData).GetStrValue("Name")?.ToString();
                        busSchema.@ref = "#/definitions/" + businessDataName;
                        oParam.schema = busSchema;
                        AddBusinessDataDefinition(businessDataName, oAlfaOprMtparam.BusinessData);
                    }
                    else
                    {
                        AlfaInstance? attrInst = _aPiCntx.aCntx.GetInstance(oAlfaOprMtparam.BusinessDataAttribute);
                        oParam.name = attrInst.GetStrValue("Name")?.ToString();
                    }
                }
  
                // In Swagger 2.0 a body parameter carries a schema and no type while other
                // locations carry a type and no schema, so conflicts are resolved here with a
                // note. Example: an input bound to "Customer" sits in "path", so its schema is
                // removed and the note appended.
                if(oParam._in.Equals("body", StringComparison.OrdinalIgnoreCase))
                {
                    if (oParam.schema == null)
                    {
                        oParam.schema = new Schema();
                    }
                    if (!string.IsNullOrWhiteSpace(oParam.type))
                    {
                        oParam.type = null;
                        oParam.description += SolTr.Translate("A simple parameter type is not allowed for a parameter of the type 'body' and will not be mapped.");
                    }
                    
                }
                else
                {
                    if (oParam.schema != null)
                    {
                        oParam.schema = null;
                        oParam.description += string.Format(SolTr.Translate("A complex parameter type is not allowed for a parameter of the type {0} and will not be mapped."), oParam._in);
                    }
                    if (string.IsNullOrWhiteSpace(oParam.type))
                    {
                        // A non-body parameter is never left without a type.
                        oParam.type = "string";
                    }
                }
                lstOaParams.Add(oParam);
            }
            return lstOaParams;
        }

        /// <summary>
        /// Returns null when there are no parameters, so the caller uses default responses;
        /// otherwise the map holds one entry under "200".
        /// </summary>
        private IDictionary<string, Response>? GetResponseSchema(List<AlfaOperationMethodParam>? alfaMethodParams)
        {
            if ((alfaMethodParams is null) || (alfaMethodParams.Count <= 0)) 
                return null;

            // The case-insensitive "Output" filter matches the one in GetOpenApiParamModel, so
            // each output parameter appears here and not as a request parameter.
            List<AlfaOperationMethodParam>? lstOut = alfaMethodParams.FindAll(
                item => string.Equals(item.Type, "Output", StringComparison.OrdinalIgnoreCase));

            // prepare response for 200
            Response response = new Response();
            if (lstOut.Count == 0)
            {
                response.Description = SolTr.Translate("There is no method parameter defined as output.");
            }
            else if (lstOut.Count > 1)
            {
                List<string> lstBusDataName = new List<string>();
                // The listed names come from each output parameter's business data.
                lstOut.ForEach(item =>
                {
                    var busDataInst = _aCntx.GetInstance(item.BusinessData);
                    lstBusDataName.Add($"{busDataInst.GetStrValue("Name")}");
                });
                string sBusDataName = string.Join(",", lstBusDataName);
                response.Description = String.Format(SolTr.Translate("More than one method parameters ({0}) is defined as output."), sBusDataName);
            }
            else
            {
                AlfaOperationMethodParam? busDataInst = lstOut?.FirstOrDefault();
                // Starts from the parameter's BusinessDataName, which is replaced when the
                // parameter is bound to business data.
                string sBusName =  busDataInst?.BusinessDataName;
                if (busDataInst != null && !busDataInst.BusinessData.IsEmpty)
                {
                    if (busDataInst.BusinessDataAttribute.IsEmpty)
                    {
                        AlfaInstance? BusinessData = _aCntx.GetInstance(busDataInst.BusinessData);
                        sBusName = BusinessData.GetStrValue("Name")?.ToString();
                        response.Description = BusinessData.GetStrValue("Description")?.ToString();
                        response.schema = new Schema()
                        {
                            // OpenApi schema
                            @ref = "#/definitions/" + sBusName
                        };
                        AddBusinessDataDefinition(sBusName, BusinessData.Reference);
                    } else
                    {
                        // An output bound to an attribute gets no schema, only a description
                        // naming the attribute.
                        AlfaInstance? BusinessDataAttr = _aCntx.GetInstance(busDataInst.BusinessDataAttribute);
                        sBusName = BusinessDataAttr.GetStrValue("Name")?.ToString();
                        response.Description = string.Format(SolTr.Translate("Valid output for {0} will be returned."), sBusName);
                    }
                }
                else if(busDataInst != null)
                {
                    // Without business data the description comes from the parameter and the
                    // reference uses the parameter's name; the definition registered with a null
                    // reference becomes an empty object schema.
                    response.Description = busDataInst.Description; // for the time being this is the only option to use the description
                    response.schema = new Schema()
                    {
                        // OpenApi schema
                        @ref = "#/definitions/" + busDataInst.Name
                    };
                    AddBusinessDataDefinition(busDataInst.Name, null);
                }
                
                // Fallback for a blank description, naming the output, for example "Valid output
                // for Customer will be returned."
                if (string.IsNullOrWhiteSpace(response.Description))
                    response.Description = string.Format(SolTr.Translate("Valid output for {0} will be returned."), sBusName);
            }
            Dictionary<string, Response> dtReponses = new Dictionary<string, Response>(); // => added for the HTTP code 200
            dtReponses.Add("200", response);
            return dtReponses;
        }

        /// <summary>
        /// Builds the property schemas of one business data from its attributes, read in one data
        /// set query.
        /// </summary>
        private Dictionary<string, Schema> GetBusinessDataProperties(AlfaReference businessData)
        {
            Dictionary<string, Schema> dtBDProps = new Dictionary<string, Schema>();
            if (businessData == null || businessData.IsEmpty)
                return dtBDProps;

            // _aPiCntx.aCntx is the same context as _aCntx and is set in PopulateApiCntx, which
            // therefore must have run first.
            AlfaRefArray lstBDAttributes = _aPiCntx.aCntx.GetRefArrayValue(businessData, "Attributes");
            if (lstBDAttributes == null || lstBDAttributes.Count == 0)
                return dtBDProps;

            // Selects these columns for every attribute reference in the array.
            AlfaSelectSql oSql = new("BusinessDataAttribute", lstBDAttributes,
                  "ColNum,Name,Type,Size,Index,Reference");
            AlfaDataSet ds = _aPiCntx.aCntx.GetDataSet(oSql);

            for (int ii = 0; ii < ds.Count; ii++)
            {
                Schema oBDPropSchema = new Schema();
                string attrName = ds.GetString(ii, "Name");
                AlfaReference refBDObj = ds.GetReference(ii, "Reference");
                // An attribute that refers to another business data becomes a reference to
                // "#/definitions/" plus that business data's name.
                if (refBDObj != null && !refBDObj.IsEmpty)
                {
                    string refBDName= _aPiCntx.aCntx.GetInstance(refBDObj).GetStrValue("Name")?.ToString();
                    oBDPropSchema.@ref = "#/definitions/" + refBDName;
                }
                else
                {
                    AttributeDataType alfaType = _aPiCntx.DataTypeMapping?.
                    AttributeDataType?.FirstOrDefault(s => s.BriritorAttributeType.Equals(ds.GetString(ii, "Type")));
                    // Other attributes take the mapped external type for their Type, or "string"
                    // when no mapping matches.
                    oBDPropSchema.type = alfaType != null ? alfaType.ExternalPropertyType : "string";
                }
                // Properties are keyed by attribute name, so two attributes with the same name
                // make Add throw.
                dtBDProps.Add(attrName, oBDPropSchema);
            }

            return dtBDProps;
        }
        #endregion
    }
}
