/*
 * Imports a Swagger 2.0 JSON document into model instances, and exports a stored service back to
 * Swagger JSON. On import, CreateServiceFromOpenAPI checks the first result file, deserializes it
 * into OpenAPI2 and opens a transaction. CreateServiceInBriritor then fills a Service instance,
 * and InsertOperations walks every path and HTTP verb to create a ServiceOperation for each.
 * InsertOperationMethods and InsertOperationMethodParams add the method and its parameters. The
 * fields BaseReference and ComponentReference are set at the start of CreateServiceFromOpenAPI and
 * read by the later steps, so those steps only work after it has run. On export, GenerateOpenApi
 * serializes the converted service with the same settings, and GenerateOpenAPISpecification2
 * writes that text to a temporary file.
 */
using System;
using Newtonsoft.Json;
using PrideRen;
using AlfaCore;
using QuanoLix;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using ITPlanSolution.API;

namespace ITPlanSolution.OpenAPI
{
    /// <summary>
    /// Keeps per-import state in two fields, so one instance should not run two imports at the same
    /// time.
    /// </summary>
    public class OpenAPIManager : OpenApiManagerBase
    {
        /// <summary>
        /// Shared by import deserialization and export serialization, so any change here affects
        /// both directions.
        /// </summary>
        readonly JsonSerializerSettings settings = new JsonSerializerSettings();

        /// <summary>
        /// When not empty, the first service written reuses this existing instance instead of
        /// creating a new one. It is cleared after that single use.
        /// </summary>
        AlfaReference BaseReference = AlfaReference.Empty;
        /// <summary>
        /// Component the new service is attached to, and the scope used when searching for existing
        /// business data.
        /// </summary>
        AlfaReference ComponentReference = AlfaReference.Empty;

        public OpenAPIManager()
        {
            // Makes Json.NET read "$ref" as an ordinary property, so it lands in Schema.@ref and
            // Items.@ref instead of being treated as a reference to another object.
            settings.MetadataPropertyHandling = MetadataPropertyHandling.Ignore;
            // Null JSON values are skipped when reading, and null members are left out of the
            // exported JSON.
            settings.NullValueHandling = NullValueHandling.Ignore;
        }

        /// <summary>
        /// Validates the input file and imports it inside one transaction. It returns the number of
        /// files processed, and throws AlfaSolutionException when there is no file, the extension
        /// is not .json, or the version is not Swagger 2.0.
        /// </summary>
        public override int CreateServiceFromOpenAPI(AlfaActionInfo anInfo, IAlfaContext Cntx, AlfaReference compRef)
        {
            // Stored in fields before any work starts, because CreateServiceInBriritor and the
            // business data lookups read these fields rather than taking parameters.
            BaseReference = anInfo.Reference;
            ComponentReference = compRef;

            // Checked before ResultFiles[0] is read, so an empty list gives a translated error
            // instead of an index exception.
            if (anInfo.ResultFiles.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("No valid JSON file(s) have been found."));

            string stereotype = "";
            // ParseClassName writes the stereotype part of the class name into the ref argument.
            // That stereotype later selects the TechServiceManager mapping and the data type
            // mapping, and is set on the Service instance.
            AlfaClass.ParseClassName(anInfo.ClassName, ref stereotype);

            //first we look for JSON file
            string yamlFile = anInfo.ResultFiles[0];
            List<string> JsonFiles = new List<string>();

            FileInfo fInfo = new FileInfo(yamlFile);

            // The extension check ignores case, so "API.JSON" is accepted while ".yaml" or ".yml"
            // fails. Only the first result file is considered.
            if (string.Equals(fInfo.Extension, ".json", StringComparison.OrdinalIgnoreCase))
                JsonFiles.Add(yamlFile);
            else
                throw new AlfaSolutionException(SolTr.Translate("No valid JSON file(s) have been found."));


            if (JsonFiles.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("No valid JSON file(s) have been found."));

            //if we have at least a JSON file we use it.
            foreach (string file in JsonFiles)
            {
                using (StreamReader reader = new StreamReader(file))
                {
                    // Read object from the JSON file
                    string json = reader.ReadToEnd();
                    // Public fields and JsonProperty names on OpenAPI2 and its nested classes
                    // decide which JSON members are read; unknown members are ignored.
                    OpenAPI2 api = JsonConvert.DeserializeObject<OpenAPI2>(json, settings);

                    // An OpenAPI 3 document has "openapi" instead of "swagger", so swagger stays
                    // null and the file is rejected here. So is any swagger value other than
                    // exactly "2.0".
                    if (api.swagger == null || !api.swagger.Equals(OpenAPI2.version))
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Supported only swagger 2.0 JSON format."));
                    }

                    // Every instance and relation for one file is created inside this transaction.
                    // An exception while creating the service ends it with EndTransaction(false)
                    // and is passed on.
                    Cntx.StartTransaction();

                    try
                    {
                        CreateServiceInBriritor(Cntx, api, compRef, stereotype);
                    }
                    catch
                    {
                        Cntx.EndTransaction(false);
                        throw;
                    }

                    // Commits only after the whole service, its operations and parameters were
                    // created without an exception.
                    Cntx.EndTransaction(true);

                }
            }

            // Only the first result file is ever added, so a normal return gives 1.
            return JsonFiles.Count;
        }

        /// <summary>
        /// Writes the service values first, then its operations, and adds the relation to the
        /// component last. That relation therefore only exists once every operation has been
        /// created.
        /// </summary>
        private void CreateServiceInBriritor(IAlfaContext Cntx, OpenAPI2 api, AlfaReference compRef, string stereotype)
        {
            // First we gonna create the briritor service and its properties
            AlfaInstance alfaService;


            // With no base reference a new Service is created. Otherwise the existing instance is
            // loaded and its Version, Name, stereotype, Protocols and Description are overwritten
            // below.
            if (BaseReference.IsEmpty)
            {
                alfaService = Cntx.CreateInstance("Service");
            }
            else
            {
                alfaService = Cntx.GetInstance(BaseReference);

                // Properties should be saved only first time.
                BaseReference = AlfaReference.Empty;

            }



            // Reads api.info without a null check, so the document must contain an "info" object.
            alfaService.PutValue("Version", api.info.version);
            alfaService.PutValue("Name", api.info.title);
            alfaService.SetStereotypeAndID(stereotype);

            // Because nulls are ignored on deserialization, a missing or null "schemes" never
            // reaches the setter. It stays null, and Protocols keeps whatever value the instance
            // already had.
            if (api.schemes != null)
            {
                // Each scheme string, for example "https", becomes one entry of the Protocols
                // string array.
                AlfaStrArray aProtocols = new AlfaStrArray(api.schemes.ToArray());
                alfaService.PutValue("Protocols", aProtocols);
            }
            
            alfaService.PutValue("Description", api.info.description);


            // We gonna insert operations and operation params
            InsertOperations(Cntx, alfaService, api.paths, stereotype);

            //Add service to solution
            Cntx.AddRelation(compRef, "Services", alfaService.Reference);
        }


        /// <summary>
        /// Loads two XML configuration objects and picks the stereotype mapping for this service.
        /// For each path it then resolves business data and creates one operation per HTTP verb
        /// present. Returns without creating anything when the document has no paths.
        /// </summary>
        private void InsertOperations(IAlfaContext Cntx, AlfaInstance serInst, IDictionary<string, PathItem> paths, string alfaServiceStereotype)
        {
            if (paths == null)
                return;

            // The result of GetXmlObjectDef("TechServiceManager") is checked for null, like
            // ServiceResourceMapping below.
            AlfaObjectDef objTech = Cntx.ModelSource.ViewManager.GetXmlObjectDef("TechServiceManager");
            // Both configuration objects are required; a missing definition stops the import and
            // the caller's transaction is rolled back.
            if (objTech == null)
                throw new AlfaSolutionException(SolTr.Translate("Please specify a valid definition for the XML object TechServiceManager."));
            // Loads the TechServiceManager configuration from its XML definition; the object's
            // Stereotypes list is read next with a null-conditional.
            TechServiceManagerXML techXml = API.APIManager.XmlDeserialize<TechServiceManagerXML>(objTech.XmlDef);

            AlfaObjectDef objMapping = Cntx.ModelSource.ViewManager.GetXmlObjectDef("ServiceResourceMapping");
            if (objMapping == null)
                throw new AlfaSolutionException(SolTr.Translate("Please specify a valid definition for the XML object ServiceResourceMapping."));

            API.ServiceResourceMapping mappingStruct = API.APIManager.XmlDeserialize<API.ServiceResourceMapping>(objMapping.XmlDef);
            if (mappingStruct == null)
                throw new AlfaSolutionException(SolTr.Translate("Please specify a valid definition for the XML object ServiceResourceMapping."));

            // The match on Name is exact and case-sensitive. If Stereotypes is null or nothing
            // matches, the import stops with the error below.
            TechServiceStereotype? techServStereotype = techXml.Stereotypes?.FirstOrDefault(s => s.Name.Equals(alfaServiceStereotype));
            if (techServStereotype == null)
                throw new AlfaSolutionException(SolTr.Translate("Please specify a valid stereotype mapping in the XML object TechServiceManager."));

            List<TechServiceStereotype>? techStereotypes = null;
            string? techServiceOpStereotype = null;
            // Only the first child entry is used. Its Name becomes the stereotype of every
            // operation, and its own Stereotypes list supplies the method stereotypes by
            // MethodType. Without children, both values stay null.
            if (techServStereotype.Stereotypes?.Count > 0)
            {
                techStereotypes = techServStereotype.Stereotypes[0].Stereotypes;
                techServiceOpStereotype = techServStereotype.Stereotypes[0].Name;
            }


            // May be null. In that case every parameter keeps its raw Swagger "type" as DataType.
            var dataTypeMapping = mappingStruct.DataTypeMappings?.DataTypeMapping?.FirstOrDefault(s => s.BriritorStereotype.Equals(alfaServiceStereotype));

            // One context per service. BusinessData caches references by name across all paths, so
            // the same per-service business data is created only once.
            APIContext apiContext = new APIContext
            {
                ServiceInst = serInst,
                DataTypeMapping = dataTypeMapping,
                BusinessData = new Dictionary<string, AlfaReference>()
            };

            foreach (string path in paths.Keys)
            {
                // If we have a match with Business Data, really just for performance reasons,
                // we tried find this object, because we made this search in any operation.
                PathItem pathItem = paths[path];

                // Strips the configured prefixes and the path parameters to get the resource name
                // to match against business objects.
                string resourcePath = API.APIManager.RemoveResourcePrefixesAndPathParams(mappingStruct?.PrefixesToIgnoreOnResouceMapping, path);


                int boClassId = Cntx.GetClassId("BusinessObject");
                string validResource = APIManager.GetValidResourceName(resourcePath);
                // The lookup uses the resource mapping structure and is limited to the current
                // component.
                AlfaReference businessData = APIManager.FindBusinessData(Cntx, mappingStruct, validResource, ComponentReference);

                // Applies only when the match is a BusinessObject. Then a per-service business
                // data named resource plus service name is used; for example resource "Customer"
                // in service "Sales" gives "Customer Sales". Any other non-empty match is used as
                // it is.
                if (!AlfaReference.IsNullOrEmpty(businessData) && boClassId == businessData.ClassId)
                {
                    string businessDataName = validResource + " " + serInst.GetStrValue("Name")?.ToString();
                    // Cached names skip the lookup. A name not cached is searched within the
                    // component and created from the business object when absent.
                    if (apiContext.BusinessData.Keys.Contains(businessDataName))
                        businessData = apiContext.BusinessData[businessDataName];
                    else
                    {
                        AlfaReference tmpBusinessData = APIManager.FindBusinessData(Cntx, businessDataName, ComponentReference);
                        if (tmpBusinessData == null || tmpBusinessData.IsEmpty)
                            businessData = APIManager.CreateBusinessData(Cntx, businessData, businessDataName);
                        else
                            businessData = tmpBusinessData;
                        // Cached whether it was found or created, so later paths for the same
                        // resource reuse it.
                        apiContext.BusinessData.Add(businessDataName, businessData);
                    }
                }



                //Create operations


                if (pathItem.get != null)
                {
                    // The verb blocks run in a fixed order: GET, DELETE, HEAD, PATCH, POST, PUT,
                    // OPTIONS. They are identical apart from the verb, so a change to one block
                    // must be repeated in the other six.
                    AlfaInstance operInst = Cntx.CreateInstance("ServiceOperation");
                    // Can be null when the matched stereotype has no child entries.
                    operInst.SetStereotypeAndID(techServiceOpStereotype);

                    if (pathItem.get.produces != null)
                        operInst.PutValue("ProducedContent", API.APIManager.MapContentType(pathItem.get.produces));
                    if (pathItem.get.consumes != null)
                        operInst.PutValue("ConsumedContent", API.APIManager.MapContentType(pathItem.get.consumes));

                    // Stores the full Swagger path, including path parameters such as "{id}", not
                    // the stripped resource name.
                    operInst.PutValue("ResourcePath", path);
                    if (pathItem.get.operationId != null)
                    {
                        operInst.PutValue("Name", pathItem.get.operationId);
                        operInst.PutValue("Description", pathItem.get.description);
                        Cntx.AddRelation(serInst.Reference, "Operations", operInst.Reference);
                    }
                    else
                    {
                        // Without an operationId the name is the verb plus the path, for example
                        // "GET /pets/{id}".
                        operInst.PutValue("Name", RESTHTTPMethod.GET.ToString() + " " + path);
                        operInst.PutValue("Description", pathItem.get.description);
                        Cntx.AddRelation(serInst.Reference, "Operations", operInst.Reference);
                    }

                    string operationMethodType = RESTHTTPMethod.GET.ToString();
                    // Uses the first method stereotype whose MethodType is "GET". If there is
                    // none, or no list, the literal "GET" becomes the stereotype name.
                    string? operMethodStereotypeName = techStereotypes?.FirstOrDefault(s => s.MethodType == operationMethodType)?.Name ?? operationMethodType;

                    if (!AlfaReference.IsNullOrEmpty(businessData))
                    {
                        // Records that this operation uses the business data resolved for its
                        // path.
                        CreateBusinessDataUsage(Cntx, operInst.Reference, businessData);
                    }

                    // Passes the deserialized Operation, whose parameters list may gain a response
                    // entry inside the call.
                    InsertOperationMethods(Cntx, apiContext, operInst, operMethodStereotypeName, pathItem.get);
                }

                if (pathItem.delete != null)
                {
                    // DELETE: same steps as GET, with "DELETE" as the fallback name prefix and as
                    // the method type.
                    AlfaInstance operInst = Cntx.CreateInstance("ServiceOperation");
                    operInst.SetStereotypeAndID(techServiceOpStereotype);

                    if (pathItem.delete.produces != null)
                        operInst.PutValue("ProducedContent", API.APIManager.MapContentType(pathItem.delete.produces));
                    if (pathItem.delete.consumes != null)
                        operInst.PutValue("ConsumedContent", API.APIManager.MapContentType(pathItem.delete.consumes));

                    operInst.PutValue("ResourcePath", path);
                    if (pathItem.delete.operationId != null)
                    {
                        operInst.PutValue("Name", pathItem.delete.operationId);
                        operInst.PutValue("Description", pathItem.delete.description);
                        Cntx.AddRelation(serInst.Reference, "Operations", operInst.Reference);
                    }
                    else
                    {
                        operInst.PutValue("Name", RESTHTTPMethod.DELETE.ToString() + " " + path);
                        operInst.PutValue("Description", pathItem.delete.description);
                        Cntx.AddRelation(serInst.Reference, "Operations", operInst.Reference);
                    }

                    string operationMethodType = RESTHTTPMethod.DELETE.ToString();
                    string? operMethodStereotypeName = techStereotypes?.FirstOrDefault(s => s.MethodType == operationMethodType)?.Name ?? operationMethodType;

                    if (!AlfaReference.IsNullOrEmpty(businessData))
                    {

                        CreateBusinessDataUsage(Cntx, operInst.Reference, businessData);
                    }

                    InsertOperationMethods(Cntx, apiContext, operInst, operMethodStereotypeName, pathItem.delete);
                }

                if (pathItem.head != null)
                {
                    // HEAD: same steps as GET, with "HEAD" in the fallback name and in the
                    // stereotype lookup.
                    AlfaInstance operInst = Cntx.CreateInstance("ServiceOperation");
                    operInst.SetStereotypeAndID(techServiceOpStereotype);

                    if (pathItem.head.produces != null)
                        operInst.PutValue("ProducedContent", API.APIManager.MapContentType(pathItem.head.produces));
                    if (pathItem.head.consumes != null)
                        operInst.PutValue("ConsumedContent", API.APIManager.MapContentType(pathItem.head.consumes));

                    operInst.PutValue("ResourcePath", path);
                    if (pathItem.head.operationId != null)
                    {
                        operInst.PutValue("Name", pathItem.head.operationId);
                        operInst.PutValue("Description", pathItem.head.description);
                        Cntx.AddRelation(serInst.Reference, "Operations", operInst.Reference);
                    }
                    else
                    {
                        operInst.PutValue("Name", RESTHTTPMethod.HEAD.ToString() + " " + path);
                        operInst.PutValue("Description", pathItem.head.description);
                        Cntx.AddRelation(serInst.Reference, "Operations", operInst.Reference);
                    }

                    string operationMethodType = RESTHTTPMethod.HEAD.ToString();
                    string? operMethodStereotypeName = techStereotypes?.FirstOrDefault(s => s.MethodType == operationMethodType)?.Name ?? operationMethodType;

                    if (!AlfaReference.IsNullOrEmpty(businessData))
                    {

                        CreateBusinessDataUsage(Cntx, operInst.Reference, businessData);
                    }

                    InsertOperationMethods(Cntx, apiContext, operInst, operMethodStereotypeName, pathItem.head);
                }

                if (pathItem.patch != null)
                {
                    // PATCH: same steps as GET, with "PATCH" in the fallback name and in the
                    // stereotype lookup.
                    AlfaInstance operInst = Cntx.CreateInstance("ServiceOperation");
                    operInst.SetStereotypeAndID(techServiceOpStereotype);

                    if (pathItem.patch.produces != null)
                        operInst.PutValue("ProducedContent", API.APIManager.MapContentType(pathItem.patch.produces));
                    if (pathItem.patch.consumes != null)
                        operInst.PutValue("ConsumedContent", API.APIManager.MapContentType(pathItem.patch.consumes));

                    operInst.PutValue("ResourcePath", path);
                    if (pathItem.patch.operationId != null)
                    {
                        operInst.PutValue("Name", pathItem.patch.operationId);
                        operInst.PutValue("Description", pathItem.patch.description);
                        Cntx.AddRelation(serInst.Reference, "Operations", operInst.Reference);
                    }
                    else
                    {
                        operInst.PutValue("Name", RESTHTTPMethod.PATCH.ToString() + " " + path);
                        operInst.PutValue("Description", pathItem.patch.description);
                        Cntx.AddRelation(serInst.Reference, "Operations", operInst.Reference);
                    }

                    string operationMethodType = RESTHTTPMethod.PATCH.ToString();
                    string? operMethodStereotypeName = techStereotypes?.FirstOrDefault(s => s.MethodType == operationMethodType)?.Name ?? operationMethodType;

                    if (!AlfaReference.IsNullOrEmpty(businessData))
                    {
                        CreateBusinessDataUsage(Cntx, operInst.Reference, businessData);
                    }
                    InsertOperationMethods(Cntx, apiContext, operInst, operMethodStereotypeName, pathItem.patch);
                }

                if (pathItem.post != null)
                {
                    // POST: same steps as GET, with "POST" in the fallback name and in the
                    // stereotype lookup.
                    AlfaInstance operInst = Cntx.CreateInstance("ServiceOperation");
                    operInst.SetStereotypeAndID(techServiceOpStereotype);

                    if (pathItem.post.produces != null)
                        operInst.PutValue("ProducedContent", API.APIManager.MapContentType(pathItem.post.produces));
                    if (pathItem.post.consumes != null)
                        operInst.PutValue("ConsumedContent", API.APIManager.MapContentType(pathItem.post.consumes));

                    operInst.PutValue("ResourcePath", path);
                    if (pathItem.post.operationId != null)
                    {
                        operInst.PutValue("Name", pathItem.post.operationId);
                        operInst.PutValue("Description", pathItem.post.description);
                        Cntx.AddRelation(serInst.Reference, "Operations", operInst.Reference);
                    }
                    else
                    {
                        operInst.PutValue("Name", RESTHTTPMethod.POST.ToString() + " " + path);
                        operInst.PutValue("Description", pathItem.post.description);
                        Cntx.AddRelation(serInst.Reference, "Operations", operInst.Reference);
                    }

                    string operationMethodType = RESTHTTPMethod.POST.ToString();
                    string? operMethodStereotypeName = techStereotypes?.FirstOrDefault(s => s.MethodType == operationMethodType)?.Name ?? operationMethodType;

                    if (!AlfaReference.IsNullOrEmpty(businessData))
                    {
                        CreateBusinessDataUsage(Cntx, operInst.Reference, businessData);
                    }
                    InsertOperationMethods(Cntx, apiContext, operInst, operMethodStereotypeName, pathItem.post);
                }

                if (pathItem.put != null)
                {
                    // PUT: same steps as GET, with "PUT" in the fallback name and in the
                    // stereotype lookup.
                    AlfaInstance operInst = Cntx.CreateInstance("ServiceOperation");
                    operInst.SetStereotypeAndID(techServiceOpStereotype);

                    if (pathItem.put.produces != null)
                        operInst.PutValue("ProducedContent", API.APIManager.MapContentType(pathItem.put.produces));
                    if (pathItem.put.consumes != null)
                        operInst.PutValue("ConsumedContent", API.APIManager.MapContentType(pathItem.put.consumes));

                    operInst.PutValue("ResourcePath", path);
                    if (pathItem.put.operationId != null)
                    {
                        operInst.PutValue("Name", pathItem.put.operationId);
                        operInst.PutValue("Description", pathItem.put.description);
                        Cntx.AddRelation(serInst.Reference, "Operations", operInst.Reference);
                    }
                    else
                    {
                        operInst.PutValue("Name", RESTHTTPMethod.PUT.ToString() + " " + path);
                        operInst.PutValue("Description", pathItem.put.description);
                        Cntx.AddRelation(serInst.Reference, "Operations", operInst.Reference);
                    }

                    string operationMethodType = RESTHTTPMethod.PUT.ToString();
                    string? operMethodStereotypeName = techStereotypes?.FirstOrDefault(s => s.MethodType == operationMethodType)?.Name ?? operationMethodType;

                    if (!AlfaReference.IsNullOrEmpty(businessData))
                    {
                        CreateBusinessDataUsage(Cntx, operInst.Reference, businessData);
                    }
                    InsertOperationMethods(Cntx, apiContext, operInst, operMethodStereotypeName, pathItem.put);
                }

                if (pathItem.options != null)
                {
                    // OPTIONS: same steps as GET, with "OPTIONS" in the fallback name and in the
                    // stereotype lookup.
                    AlfaInstance operInst = Cntx.CreateInstance("ServiceOperation");
                    operInst.SetStereotypeAndID(techServiceOpStereotype);

                    if (pathItem.options.produces != null)
                        operInst.PutValue("ProducedContent", API.APIManager.MapContentType(pathItem.options.produces));
                    if (pathItem.options.consumes != null)
                        operInst.PutValue("ConsumedContent", API.APIManager.MapContentType(pathItem.options.consumes));

                    operInst.PutValue("ResourcePath", path);
                    if (pathItem.options.operationId != null)
                    {
                        operInst.PutValue("Name", pathItem.options.operationId);
                        operInst.PutValue("Description", pathItem.options.description);
                        Cntx.AddRelation(serInst.Reference, "Operations", operInst.Reference);
                    }
                    else
                    {
                        operInst.PutValue("Name", RESTHTTPMethod.OPTIONS.ToString() + " " + path);
                        operInst.PutValue("Description", pathItem.options.description);
                        Cntx.AddRelation(serInst.Reference, "Operations", operInst.Reference);
                    }

                    string operationMethodType = RESTHTTPMethod.OPTIONS.ToString();
                    string? operMethodStereotypeName = techStereotypes?.FirstOrDefault(s => s.MethodType == operationMethodType)?.Name ?? operationMethodType;

                    if (!AlfaReference.IsNullOrEmpty(businessData))
                    {
                        CreateBusinessDataUsage(Cntx, operInst.Reference, businessData);
                    }
                    InsertOperationMethods(Cntx, apiContext, operInst, operMethodStereotypeName, pathItem.options);

                }
            }
        }

        /// <summary>
        /// Creates exactly one ServiceOperationMethod per operation and copies its Name and
        /// Description. It turns a "200" response schema into an output parameter, then creates all
        /// parameters.
        /// </summary>
        private void InsertOperationMethods(IAlfaContext Cntx, APIContext apiCntx, AlfaInstance opInst, string stereotype, Operation operation)
        {
            AlfaInstance methodInst = Cntx.CreateInstance("ServiceOperationMethod");

            // Reads the values just written on the operation, so this must run after the
            // operation's Name and Description are set.
            methodInst.PutValue("Name", opInst.GetStrValue("Name")?.ToString());
            methodInst.PutValue("Description", opInst.GetTextValue("Description")?.ToString());
            methodInst.SetStereotypeAndID(stereotype);
            methodInst.PutValue("Operation", opInst.Reference);
            // The method is linked to the service directly, and to the operation through its
            // Operation value.
            Cntx.AddRelation(methodInst.Reference, "Service", apiCntx.ServiceInst.Reference);

            // We need to move this to the parameters list.
            Parameter? responseParam = null;
            // Only the "200" response is turned into a parameter; other status codes are ignored.
            if (operation.responses != null && operation.responses.Keys.Contains("200"))
            {
                Response response = operation.responses["200"];
                // A direct "$ref" schema is reused as it is. An array whose items carry "$ref"
                // gets a new Schema holding only those items. Other responses, such as plain
                // types, add no parameter.
                if (response.schema?.@ref != null)
                    responseParam = new Parameter() { name = "response", _in = "output", description = response.Description, schema = response.schema };
                else if (response.schema?.items?.@ref != null)
                {
                    responseParam = new Parameter() { name = "response", _in = "output", schema = new Schema()};
                    responseParam.schema.items = new Items();
                    responseParam.schema.items = response.schema.items;
                }
            }

            // The response parameter is appended to the operation's own list, so it is created
            // last, after all input parameters.
            if (responseParam != null)
            {
                if (operation.parameters == null)
                    operation.parameters = new List<Parameter>() { responseParam };
                else
                    operation.parameters.Add(responseParam);
            }


            if (operation.parameters != null)
            {
                InsertOperationMethodParams(Cntx, apiCntx, methodInst, operation.parameters);
            }
        }

        /// <summary>
        /// For each parameter, creates an instance with name, description, mandatory flag, type and
        /// data type, and links any referenced business data. Every parameter is related to the
        /// service.
        /// </summary>
        private void InsertOperationMethodParams(IAlfaContext Cntx, APIContext apiCntx, AlfaInstance methodInst, IList<Parameter> parameters)
        {
            foreach (var param in parameters)
            {
                // Finds the data type entry whose ExternalPropertyType equals the Swagger "type",
                // such as "string". Body parameters usually have no type and find no entry.
                var dataType = apiCntx.DataTypeMapping?.DataType?.FirstOrDefault(s => s.ExternalPropertyType.Equals(param.type));

                AlfaInstance paramInst = Cntx.CreateInstance("ServiceOperationMethodParameter");
                paramInst.PutValue("Name", param.name);
                paramInst.PutValue("Description", param.description);
                paramInst.PutValue("Method", methodInst.Reference);
                // required is a bool and is false when the JSON omits it.
                paramInst.PutValue("Mandatory", param.required);

                // Reverse lookup: finds the key whose value equals the Swagger "in" value.
                string? typeValue = API.AlfaOperationMethodParam.TypeMapping.FirstOrDefault(s => s.Value.Equals(param._in)).Key;
                // When a key is found it is stored; otherwise the raw "in" text, for example
                // "output" for the response parameter, is stored.
                paramInst.PutValue("Type", typeValue ?? param._in);
                paramInst.PutValue("DataType", dataType != null ? dataType.BriritorPropertyType : param.type);

                if (param.schema != null)
                {
                    string? refBO = null;
                    // Takes the last segment of the reference, so "#/definitions/Pet" gives "Pet".
                    // For arrays the items reference is used.
                    if (param.schema.@ref != null)
                        refBO = param.schema.@ref.Split('/').Last();
                    else if (param.schema.items != null)
                        refBO = param.schema.items.@ref?.Split('/').Last();

                    if (refBO != null)
                    {
                        AlfaReference? businessData;
                        // Checks the shared cache first; references found or created in this
                        // branch are not added to it.
                        if (apiCntx.BusinessData.Keys.Contains(refBO))
                            businessData = apiCntx.BusinessData[refBO];
                        else
                        {
                            // Order of fallbacks: existing business data with that name in the
                            // component, then new business data built from a business object of
                            // that name. If neither exists, the parameter gets no BusinessData.
                            businessData = APIManager.FindBusinessData(Cntx, refBO, ComponentReference);
                            if (businessData == null || businessData.IsEmpty)
                            {
                                AlfaReference businessObj = APIManager.FindBusinessObject(Cntx, refBO);
                                if (businessObj != null && !businessObj.IsEmpty)
                                    businessData = APIManager.CreateBusinessData(Cntx, businessObj, refBO);
                            }
                        }

                        if (!AlfaReference.IsNullOrEmpty(businessData))
                            paramInst.PutValue("BusinessData", businessData);
                    }
                }


                // Runs for every parameter, whether or not a schema or business data was resolved.
                Cntx.AddRelation(paramInst.Reference, "Service", apiCntx.ServiceInst.Reference);
            }
        }

        /// <summary>
        /// Creates a BusinessDataUsage whose Object is the given reference (callers here pass the
        /// operation) and whose Data is the business data. Callers in this class ignore the
        /// returned reference.
        /// </summary>
        private static AlfaReference CreateBusinessDataUsage(IAlfaContext aCntx, AlfaReference businessObject, AlfaReference data)
        {
            AlfaInstance iUsage = aCntx.CreateInstance("BusinessDataUsage");
            iUsage.PutValue("Object", businessObject);
            iUsage.PutValue("Data", data);
            return iUsage.Reference;
        }



        /// <summary>
        /// Generates the JSON text and writes it to the runtime temporary folder, then returns the
        /// full path. The file name is the service Name plus ".json", so two services with the same
        /// name share one file.
        /// </summary>
        public override string GenerateOpenAPISpecification2(IAlfaContext aCntx, AlfaReference serRef)
        {
            AlfaInstance instService = aCntx.GetInstance(serRef);

            string jsonStr = this.GenerateOpenApi(aCntx, serRef);
            string jsonFile = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, instService.GetStrValue("Name")?.ToString()+".json");


            FileInfo fileInfo = new FileInfo(jsonFile);

            // FileInfo.Create creates or truncates the file, so an earlier export with the same
            // name is overwritten.
            FileStream fileStream = fileInfo.Create();

            // Encoding.UTF8.GetBytes writes no byte order mark, so the file holds the plain UTF-8
            // JSON text.
            byte[] docB = Encoding.UTF8.GetBytes(jsonStr);
            fileStream.Write(docB, 0, docB.Length);
            fileStream.Close();

            return jsonFile;
        }

        /// <summary>
        /// Reads the stored service through APIManager and converts it to the Swagger 2.0 model. It
        /// is serialized with the shared settings, so null members do not appear in the output.
        /// </summary>
        public override string GenerateOpenApi(IAlfaContext aCntx, AlfaReference serRef)
        {
            AlfaService? service = API.APIManager.GetServiceInfo(aCntx, serRef);
            CreateOpenApi2FromAlfaService toOpenApiCreator = new CreateOpenApi2FromAlfaService(aCntx);

            return JsonConvert.SerializeObject(toOpenApiCreator.ConvertAlfaServiceToOpenApi2(service), settings);
        }
    }


    /// <summary>
    /// Deserialization target for a Swagger 2.0 document; public fields are matched to JSON members
    /// by their exact names.
    /// </summary>
    public class OpenAPI2
    {
        public string swagger;

        public IList<IDictionary<string, IEnumerable<string>>> security;
        public IDictionary<string, Schema> definitions;
        public IList<string> produces;
        public IList<string> consumes;

        /// <summary>
        /// A const is static, so it is not serialized; it is only compared against swagger during
        /// import.
        /// </summary>
        public const string version = "2.0";

        private IList<string> Schemes;
        /// <summary>
        /// A null assignment is replaced by a list holding "http". Json.NET with the shared
        /// settings never assigns null here, so only other callers get that default.
        /// </summary>
        public IList<string> schemes
        {
            get { return Schemes; }
            set { Schemes = value ?? new List<string>() { "http" }; }
        }

        public string basePath;
        public string host;
        public Info info;
        public IDictionary<string, PathItem> paths;
    }

    /// <summary>
    /// Holds one optional Operation per HTTP verb on a path; each null field means that verb is
    /// absent. InsertOperations tests the fields directly.
    /// </summary>
    public class PathItem
    {
        public Operation get;
        public Operation put;
        public Operation post;
        public Operation delete;
        public Operation options;
        public Operation head;
        public Operation patch;


        /// <summary>
        /// Each Has method reports whether the matching verb field is non-null.
        /// </summary>
        public bool HasGet()
        {
            return get != null;
        }

        public bool HasPut()
        {
            return put != null;
        }

        public bool HasPost()
        {
            return post != null;
        }

        public bool HasDelete()
        {
            return delete != null;
        }
        public bool HasOptions()
        {
            return options != null;
        }

        public bool HasHead()
        {
            return head != null;
        }

        public bool HasPatch()
        {
            return patch != null;
        }
    }

    /// <summary>
    /// Maps a Swagger parameter. The response entry built in InsertOperationMethods also uses this
    /// type, with "output" as its location.
    /// </summary>
    public class Parameter
    {
        [JsonProperty("name")]
        public string name { get; set; }

        /// <summary>
        /// "in" is a C# keyword, so the property is named _in and mapped by the attribute.
        /// </summary>
        [JsonProperty("in")]
        public string _in { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        [JsonProperty("required")]
        public bool required { get; set; }

        [JsonProperty("type")]
        public string type { get; set; }

        [JsonProperty("collectionFormat")]
        public string collectionFormat { get; set; }

        [JsonProperty("format")]
        public string format { get; set; }

        [JsonProperty("items")]
        public Items items { get; set; }

        [JsonProperty("schema")]
        public Schema schema { get; set; }
    }

    /// <summary>
    /// Either "$ref" or "items" may carry the reference to a definition, and
    /// InsertOperationMethodParams checks them in that order. properties nests further Schema
    /// objects by property name.
    /// </summary>
    public class Schema
    {
        [JsonProperty("type")]
        public string type { get; set; }

        /// <summary>
        /// Filled from "$ref" only because the shared settings ignore Json.NET metadata handling.
        /// </summary>
        [JsonProperty("$ref")]
        public string @ref;

        [JsonProperty("items")]
        public Items items { get; set; }

        public IDictionary<string, Schema> properties;
    }

    /// <summary>
    /// Element description of an array schema; its "$ref" names the element definition, for example
    /// "#/definitions/Pet".
    /// </summary>
    public class Items
    {
        [JsonProperty("type")]
        public string type { get; set; }

        [JsonProperty("$ref")]
        public string @ref;
    }
}
