/*
 * Converts Apigee management data into flat record lists on a shared Data object, and writes proxy
 * details back into Briritor service, operation and method instances. The Map* methods each read
 * one kind of Apigee response (proxies, deployments, apps, products, companies, developers) and
 * append rows to Data lists. Records are cross-linked by name, or by the numeric ApiId that
 * MapApiProxyInfo hands out. MapApiProxyDeployments looks proxies up in Data.APIProxies, so it
 * only finds them once MapApiProxyInfo has filled that list. UpdateServiceInBriritor then groups
 * proxy revisions, chooses one revision per linked service and updates its operations inside a
 * single transaction. The other helpers parse execution instructions, build an OpenAPI 2 proxy
 * endpoint, and pull {placeholders} out of templates.
 */
using System.Text.RegularExpressions;
using QuanoLix;
using AlfaCore;
using ITPlanSolution.API;
using ITPlanSolution.OpenAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.Helpers;
using ITPlanSolution;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// Has only static members and no fields, so the only state carried between calls is what
    /// callers pass in, such as the CustomApiId counter on ApigeeContext and the Data object being
    /// filled.
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// Returns the connection settings stored as JSON in the ExecutionInstructions of the first
        /// scheme item whose Assistant equals the scheme's own Assistant. Returns null if no item
        /// matches or the matched text is blank.
        /// </summary>
        public static ApigeeDataConnectionWrraper GetExecIns(ADIF_Scheme scheme)
        {
            string executionInstructions = null;
            foreach (ADIF_BaseObject item in scheme.Items)
            {
                // Only the first matching item counts; later items with the same Assistant are
                // never read.
                if (item.Assistant.Equals(scheme.Assistant))
                {
                    executionInstructions = item.ExecutionInstructions;
                    break;
                }
            }
            // Checking for blank text here keeps JsonConvert from being handed null or whitespace
            // when no instructions are set.
            if (string.IsNullOrWhiteSpace(executionInstructions)) { return null; }
            return JsonConvert.DeserializeObject<ApigeeDataConnectionWrraper>(executionInstructions);
        }

        /// <summary>
        /// Appends one ApigeeAPIProxy per entry in proxyInfos, plus one operation and one
        /// operation-method row for each proxy flow that has a condition. Proxy ids count up from
        /// apigeeContext.CustomApiId. Example: a counter of 10 and three proxies gives ids 10, 11
        /// and 12, and the counter is left at 13.
        /// </summary>
        public static void MapApiProxyInfo(ApigeeContext apigeeContext, List<APIProxy> proxyInfos, Data data)
        {
            int apiId = apigeeContext.CustomApiId;
            // Operation ids start at 1 on every call and keep rising across all proxies in that
            // call, so within one call they are unique even across different APIs.
            int count = 1;
            foreach (var proxyInfo in proxyInfos)
            {
                var apiProxy = new ApigeeAPIProxy();
                apiProxy.ApiId = apiId.ToString();
                apiProxy.ApiName = proxyInfo.Name;
                apiProxy.ApiRevision = proxyInfo.Revision;
                apiProxy.ApiDescription = proxyInfo.Description;
                // CreatedAt is converted to a long and read as Unix time. Convert.ToInt64 throws
                // if the value cannot be read as a number.
                apiProxy.CreationDate = Convert.ToInt64(proxyInfo.CreatedAt).UnixTimeToString("yyyy-MM-dd HH:mm:ss Z");
                apiProxy.CreatedBy = proxyInfo.CreatedBy;
                apiProxy.LastModifiedDate = Convert.ToInt64(proxyInfo.LastModifiedAt).UnixTimeToString("yyyy-MM-dd HH:mm:ss Z");
                apiProxy.LastModifiedBy = proxyInfo.LastModifiedBy;
                apiProxy.ApiRevision = proxyInfo.Revision;
                data.APIProxies.Add(apiProxy);

                foreach (var proxyEndPointDetail in proxyInfo.proxyEndPointDetails)
                {
                    foreach (var flow in proxyEndPointDetail.Flows)
                    {
                        var apiOperation = new Helpers.APIOperation();
                        var apiOperationMethod = new Helpers.APIOperationMethod();
                        // A flow without a condition is skipped completely. It adds no rows and
                        // uses up no operation id.
                        if (!string.IsNullOrWhiteSpace(flow.Condition))
                        {
                            // Collects the quoted values found in the parenthesised parts of the
                            // condition, in the order they appear. For example, if those parts
                            // yield "/pets" and "GET", the first becomes the operation path and
                            // the second the HTTP method.
                            var conditions = flow.Condition.ExtractFromString("(", ")");
                            List<string> apiConditions = new List<string>();
                            foreach (var conditon in conditions)
                            {
                                apiConditions.AddRange(conditon.ExtractString('"'));
                            }
                            // If fewer than two quoted values are found, Path and MethodType stay
                            // unset, but the operation and its method are still added.
                            if (apiConditions != null && apiConditions.Count >= 2)
                            {
                                apiOperation.Path = apiConditions[0];
                                apiOperationMethod.MethodType = apiConditions[1];
                            }
                            apiOperation.Name = flow.Name;
                            apiOperation.Opeartion_Id = count.ToString();
                            apiOperation.API_Id = apiProxy.ApiId;
                            data.APIProxyOperations.Add(apiOperation);
                            apiOperationMethod.API_Id = apiProxy.ApiId;
                            apiOperationMethod.Opeartion_Id = apiOperation.Opeartion_Id;
                            // Each operation gets exactly one method, and the method's own id is
                            // copied from the operation id.
                            apiOperationMethod.OpeartionMathod_Id = apiOperationMethod.Opeartion_Id;
                            apiOperationMethod.Description = flow.Description;
                            apiOperationMethod.Name = flow.Name;
                            data.APIProxyOperationMethods.Add(apiOperationMethod);
                            count += 1;
                        }
                    }
                }
                // The counter rises once per proxy, even when the proxy adds no operations.
                apiId += 1;
            }
            // The advanced counter is written back so that a later call continues numbering
            // instead of reusing ids.
            apigeeContext.CustomApiId = apiId;
        }

        /// <summary>
        /// For each proxy name and revision, records which environments that revision is deployed
        /// to. It updates the matching ApigeeAPIProxy and adds one ApigeeDeployment row per
        /// environment.
        /// </summary>
        public static void MapApiProxyDeployments(List<ProxyInfo> proxyRevisionInfo, ref Data data)
        {
            foreach (var proxyInfo in proxyRevisionInfo)
            {
                foreach (var revisionInfo in proxyInfo.revisionInfo)
                {
                    // Matches on both proxy name and revision text. If MapApiProxyInfo has not yet
                    // added that revision, nothing is updated here and the deployment rows get no
                    // ApiId.
                    var proxy = data.APIProxies.FirstOrDefault(s => s.ApiName.Equals(proxyInfo.name)
                    && s.ApiRevision.Equals(revisionInfo.name));
                    if (proxy != null)
                    {
                        proxy.DeployedEnvironments = revisionInfo.deployedEnvironments;
                    }
                    // Rows are still added when no proxy matched, so a deployment can exist
                    // without an ApiId.
                    foreach (var environment in revisionInfo.deployedEnvironments)
                    {
                        var deployment = new ApigeeDeployment();
                        deployment.ApiName = proxyInfo.name;
                        deployment.Environment = environment;
                        deployment.Revision = revisionInfo.name;
                        if (proxy != null) { deployment.ApiId = proxy.ApiId; }
                        data.ApigeeDeployments.Add(deployment);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one ApigeeApp per app, plus the app's product links and attributes, all keyed by
        /// AppId.
        /// </summary>
        public static void MapAppInfo(ManagementAPIApps apps, ref Data data)
        {
            foreach (var app in apps.App)
            {
                var apigeeapp = new ApigeeApp();
                apigeeapp.AppFamily = app.AppFamily;
                apigeeapp.AppId = app.AppId;
                apigeeapp.CallbackUrl = app.CallbackUrl;
                apigeeapp.CreatedBy = app.CreatedBy;
                apigeeapp.CreationDate = app.CreatedAt.UnixTimeToString("yyyy-MM-dd HH:mm:ss Z");
                apigeeapp.DeveloperId = app.DeveloperId;
                apigeeapp.CompanyName = app.CompanyName;
                apigeeapp.LastModifiedBy = app.LastModifiedBy;
                apigeeapp.LastModifiedDate = app.LastModifiedAt.UnixTimeToString("yyyy-MM-dd HH:mm:ss Z");
                apigeeapp.Name = app.Name;
                apigeeapp.Status = app.Status;
                data.ApigeeApps.Add(apigeeapp);
                // The name list is created fresh for each app, so a product named by several
                // credentials of the same app is linked only once. Two different apps can each
                // link to the same product.
                List<string> apiProducts = new List<string>();
                foreach (var credentia in app.Credentials)
                {
                    foreach (var prod in credentia.ApiProducts)
                    {
                        if (!apiProducts.Contains(prod.Apiproduct))
                        {
                            var appApiProduct = new ApigeeAppAPIProduct();
                            appApiProduct.ApiProductName = prod.Apiproduct;
                            appApiProduct.AppId = app.AppId;
                            // The link takes the app's status, not the credential's or the
                            // product's.
                            appApiProduct.Status = app.Status;
                            data.ApigeeAppAPIProducts.Add(appApiProduct);
                            apiProducts.Add(prod.Apiproduct);
                        }
                    }
                }

                // One attribute row is added per attribute, and duplicates are kept.
                foreach (MAAttribute attribute in app.Attributes)
                {
                    var apigeAppAttribute = new ApigeeAppAttribute();
                    apigeAppAttribute.appId = app.AppId;
                    apigeAppAttribute.AttributeName = attribute.Name;

                    apigeAppAttribute.AttributeValue = attribute.Value;
                    data.AppAttributes.Add(apigeAppAttribute);
                }
            }
        }

        /// <summary>
        /// Appends one ApigeeProduct per API product, plus product-to-proxy links and product
        /// attributes. Both are keyed by product name, not by an id.
        /// </summary>
        public static void MapProductInfo(ManagementAPIsProduct apps, ref Data data)
        {
            foreach (var product in apps.ApiProduct)
            {
                var apigeeProduct = new ApigeeProduct();
                apigeeProduct.ApprovalType = product.ApprovalType;
                apigeeProduct.CreatedBy = product.CreatedBy;
                apigeeProduct.CreationDate = product.CreatedAt.UnixTimeToString("yyyy-MM-dd HH:mm:ss Z");
                apigeeProduct.Description = product.Description;
                apigeeProduct.DisplayName = product.DisplayName;
                apigeeProduct.LastModifiedDate = product.LastModifiedAt.UnixTimeToString("yyyy-MM-dd HH:mm:ss Z");
                apigeeProduct.LastModifiedBy = product.LastModifiedBy;
                apigeeProduct.Name = product.Name;
                apigeeProduct.Quota = product.Quota;
                apigeeProduct.QuotaInterval = product.QuotaInterval;
                apigeeProduct.QuotaTimeUnit = product.QuotaTimeUnit;
                data.Products.Add(apigeeProduct);
                // Each entry in Proxies is a proxy name, which is stored as ApiName so the link
                // can be joined to ApigeeAPIProxy.ApiName.
                foreach (var proxy in product.Proxies)
                {
                    var apigeProductProxy = new ApigeeProductAPIProxy();
                    apigeProductProxy.ApiName = proxy;
                    apigeProductProxy.ProductName = product.Name;
                    data.ProductAPIProxies.Add(apigeProductProxy);
                }

                foreach (MAAttribute attribute in product.Attributes)
                {
                    var apigeProductAttribute = new ApigeeProductAttribute();
                    apigeProductAttribute.ProductName = product.Name;
                    apigeProductAttribute.AttributeName = attribute.Name;
                    apigeProductAttribute.AttributeValue = attribute.Value;
                    data.ProductAttributes.Add(apigeProductAttribute);
                }
            }
        }

        /// <summary>
        /// Appends one ApigeeCompany per company, and its attributes keyed by company name.
        /// </summary>
        public static void MapCompany(ManagementAPIsCompany companies, ref Data data)
        {
            foreach (var company in companies.Company)
            {
                var apigeecompany = new ApigeeCompany();
                apigeecompany.CreatedBy = company.CreatedBy;
                apigeecompany.CreationDate = company.CreatedAt.UnixTimeToString("yyyy-MM-dd HH:mm:ss Z");
                apigeecompany.LastModifiedDate = company.LastModifiedAt.UnixTimeToString("yyyy-MM-dd HH:mm:ss Z");
                apigeecompany.LastModifiedBy = company.LastModifiedBy;
                apigeecompany.DisplayName = company.DisplayName;
                apigeecompany.Name = company.Name;
                apigeecompany.Organization = company.Organization;
                apigeecompany.Status = company.Status;
                data.Companies.Add(apigeecompany);
                foreach (var attribute in company.Attributes)
                {
                    var apigeCompanyAttribute = new ApigeeCompanyAttribute();
                    apigeCompanyAttribute.CompanyName = company.Name;
                    apigeCompanyAttribute.AttributeName = attribute.Name;
                    apigeCompanyAttribute.AttributeValue = attribute.Value;
                    data.CompanyAttributes.Add(apigeCompanyAttribute);
                }
            }
        }

        /// <summary>
        /// Copies company apps into CompanyApps. Unlike MapAppInfo, it adds no product or attribute
        /// rows.
        /// </summary>
        public static void MapCompanyApp(ManagementAPIsCompanyApp apps, ref Data data)
        {
            foreach (var app in apps.App)
            {
                var apigeeapp = new ApigeeCompanyApp();
                apigeeapp.AppFamily = app.AppFamily;
                apigeeapp.AppId = app.AppId;
                apigeeapp.CallbackUrl = app.CallbackUrl;
                apigeeapp.CreatedBy = app.CreatedBy;
                apigeeapp.CreationDate = app.CreatedAt.UnixTimeToString("yyyy-MM-dd HH:mm:ss Z");
                apigeeapp.DeveloperId = app.DeveloperId;
                apigeeapp.CompanyName = app.CompanyName;
                apigeeapp.LastModifiedBy = app.LastModifiedBy;
                apigeeapp.LastModifiedDate = app.LastModifiedAt.UnixTimeToString("yyyy-MM-dd HH:mm:ss Z");
                apigeeapp.Name = app.Name;
                apigeeapp.Status = app.Status;
                data.CompanyApps.Add(apigeeapp);
            }
        }

        /// <summary>
        /// Turns each company's developer list into company-name and developer-email pairs. A
        /// developer listed under two companies yields two rows.
        /// </summary>
        public static void MapCompanyDeveloper(List<ManagementAPIsCompanyDeveloper> developers, ref Data data)
        {
            foreach (var companyDeve in developers)
            {
                foreach (var developer in companyDeve.Developer)
                {
                    var compDevelop = new ApigeeCompanyDeveloper();
                    compDevelop.CompanyName = companyDeve.company;
                    compDevelop.DeveloperEmail = developer.Email;
                    data.CompanyDevelopers.Add(compDevelop);
                }
            }
        }

        /// <summary>
        /// Appends one ApigeeDeveloper per developer, plus attribute rows and developer-to-app rows
        /// keyed by DeveloperId.
        /// </summary>
        public static void MapDevelopers(ManagementAPIsDeveloper developers, ref Data data)
        {
            foreach (var developer in developers.Developer)
            {
                var apigeDeveloper = new ApigeeDeveloper();
                apigeDeveloper.CreatedBy = developer.CreatedBy;
                apigeDeveloper.CreationDate = developer.CreatedAt.UnixTimeToString("yyyy-MM-dd HH:mm:ss Z");
                apigeDeveloper.LastModifiedDate = developer.LastModifiedAt.UnixTimeToString("yyyy-MM-dd HH:mm:ss Z");
                apigeDeveloper.LastModifiedBy = developer.LastModifiedBy;
                apigeDeveloper.Email = developer.Email;
                apigeDeveloper.FirstName = developer.FirstName;
                apigeDeveloper.Organization = developer.OrganizationName;
                apigeDeveloper.Status = developer.Status;
                apigeDeveloper.UserName = developer.UserName;
                apigeDeveloper.LastName = developer.LastName;
                apigeDeveloper.DeveloperId = developer.DeveloperId;
                apigeDeveloper.Status = developer.Status;
                data.Developers.Add(apigeDeveloper);
                foreach (var attribute in developer.Attributes)
                {
                    var develAttribute = new ApigeeDeveloperAttribute();
                    develAttribute.DeveloperId = developer.DeveloperId;
                    develAttribute.AttributeName = attribute.Name;
                    develAttribute.AttributeValue = attribute.Value;
                    data.DeveloperAttributes.Add(develAttribute);
                }

                // Each entry in Apps is an app name, stored as AppName and not as an AppId.
                foreach (var app in developer.Apps)
                {
                    var apigeAPath = new ApigeeDevelopersApp();
                    apigeAPath.DeveloperId = developer.DeveloperId;
                    apigeAPath.AppName = app;
                    data.DevelopersApp.Add(apigeAPath);
                }
            }
        }

        /// <summary>
        /// Builds a proxy endpoint named "default" with base path "/" from an OpenAPI 2 document.
        /// It adds one flow for each HTTP operation defined on each path.
        /// </summary>
        public static ProxyEndpoint MapOASToApigee(OpenAPI2 api)
        {
            var proxyEndpoint = new ProxyEndpoint();
            proxyEndpoint.Type = "proxy";
            proxyEndpoint.Name = "default";
            proxyEndpoint.HTTPProxyConnection.BasePath = "/";
            // If the document lists https among its schemes, both the default and secure virtual
            // hosts are set. Otherwise VirtualHost is not assigned here.
            if (api.schemes.Contains("https"))
            {
                proxyEndpoint.HTTPProxyConnection.VirtualHost = new List<string>() { "default", "secure" };
            }
            // For each path, flows are added in the fixed order DELETE, HEAD, OPTIONS, PATCH,
            // POST, PUT, GET, so their order in Flows follows that sequence and not the order in
            // the document.
            foreach (string path in api.paths.Keys)
            {
                PathItem pathItem = api.paths[path];
                if (pathItem.delete != null)
                {
                    var apiFlow = new Flow();
                    // The flow condition is made from the shared template by replacing $path with
                    // the path key and $method with the method name. The flow is named after the
                    // operationId, which MapApiProxyInfo later reads back as the operation name.
                    apiFlow.Condition = ManagementAPIInfo.flowCondition.Replace("$path", path).Replace("$method", RESTHTTPMethod.DELETE.ToString());
                    apiFlow.Description = pathItem.delete.description;
                    apiFlow.Name = pathItem.delete.operationId;
                    proxyEndpoint.Flows.Add(apiFlow);
                }
                if (pathItem.head != null)
                {
                    var apiFlow = new Flow();
                    apiFlow.Condition = ManagementAPIInfo.flowCondition.Replace("$path", path).Replace("$method", RESTHTTPMethod.HEAD.ToString());
                    apiFlow.Description = pathItem.head.description;
                    apiFlow.Name = pathItem.head.operationId;
                    proxyEndpoint.Flows.Add(apiFlow);
                }
                if (pathItem.options != null)
                {
                    var apiFlow = new Flow();
                    apiFlow.Condition = ManagementAPIInfo.flowCondition.Replace("$path", path).Replace("$method", RESTHTTPMethod.OPTIONS.ToString());
                    apiFlow.Description = pathItem.options.description;
                    apiFlow.Name = pathItem.options.operationId;
                    proxyEndpoint.Flows.Add(apiFlow);
                }
                if (pathItem.patch != null)
                {
                    var apiFlow = new Flow();
                    apiFlow.Condition = ManagementAPIInfo.flowCondition.Replace("$path", path).Replace("$method", RESTHTTPMethod.PATCH.ToString());
                    apiFlow.Description = pathItem.patch.description;
                    apiFlow.Name = pathItem.patch.operationId;
                    proxyEndpoint.Flows.Add(apiFlow);
                }
                if (pathItem.post != null)
                {
                    var apiFlow = new Flow();
                    apiFlow.Condition = ManagementAPIInfo.flowCondition.Replace("$path", path).Replace("$method", RESTHTTPMethod.POST.ToString());
                    apiFlow.Description = pathItem.post.description;
                    apiFlow.Name = pathItem.post.operationId;
                    proxyEndpoint.Flows.Add(apiFlow);
                }
                if (pathItem.put != null)
                {
                    var apiFlow = new Flow();
                    apiFlow.Condition = ManagementAPIInfo.flowCondition.Replace("$path", path).Replace("$method", RESTHTTPMethod.PUT.ToString());
                    apiFlow.Description = pathItem.put.description;
                    apiFlow.Name = pathItem.put.operationId;
                    proxyEndpoint.Flows.Add(apiFlow);
                }
                if (pathItem.get != null)
                {
                    var apiFlow = new Flow();
                    apiFlow.Condition = ManagementAPIInfo.flowCondition.Replace("$path", path)
                        .Replace("$method", RESTHTTPMethod.GET.ToString());
                    apiFlow.Description = pathItem.get.description;
                    apiFlow.Name = pathItem.get.operationId;
                    proxyEndpoint.Flows.Add(apiFlow);
                }
            }
            return proxyEndpoint;
        }

        /// <summary>
        /// Renames proxy operations to match the service's existing operations by method name. A
        /// proxy operation whose name is not an existing operation name gets the name of the first
        /// existing operation that owns a method with the same name as one of its methods.
        /// </summary>
        public static void MapOperationByMethod(AlfaService alfaService, Data _apis)
        {
            // A service with no operations leaves every proxy operation unchanged.
            if (alfaService.Operation == null) { return; }
            foreach (var apiOpr in _apis.APIProxyOperations)
            {
                // Operations whose name already matches an existing operation are left as they
                // are.
                if (alfaService.Operation.Any(s => s.Name.Equals(apiOpr.Name)))
                {
                    continue;
                }

                // Methods are linked to their operation by the string Opeartion_Id that
                // MapApiProxyInfo assigned.
                var methods = _apis.APIProxyOperationMethods.Where(opm => opm.Opeartion_Id == apiOpr.Opeartion_Id).ToList();
                foreach (var opMethod in methods)
                {
                    bool isexist = true;
                    foreach (var operation in alfaService.Operation)
                    {
                        // On a match, the operation takes the existing name and gets the
                        // description "$". UpdateOperations later writes that description into the
                        // matched operation instance.
                        if (operation.OperationMethod.Any(m => m.Name.Equals(opMethod.Name)))
                        {
                            apiOpr.Name = operation.Name;
                            apiOpr.Description = "$";
                            isexist = false;
                            break;
                        }
                    }
                    // Stops after the first renaming, so later methods of the same operation are
                    // not checked.
                    if (!isexist) { break; }
                }
            }
        }

        /// <summary>
        /// Updates each Briritor service linked to an Apigee proxy, along with its operations and
        /// methods. Returns the number of services handled. All writes share one transaction, which
        /// is committed only if every service succeeds.
        /// </summary>
        public static int UpdateServiceInBriritor(ApigeeContext apigeeContext, Data _apis)
        {
            int count = 0;
            // The transaction has to start before any GetInstanceForUpdate call, because the catch
            // block below ends it with false and rethrows.
            apigeeContext.aCntx.StartTransaction();
            try
            {
            // Revision grouping is done once over all proxies, before the loop, because
            // GetServiceToUpdate needs the full set of revisions for each name.
            var serviceRevisions = GroupServiceByRevision(apigeeContext, _apis.APIProxies);
            foreach (var api in _apis.APIProxies)
            {
                // Proxies not yet linked to a Briritor object are skipped, so new services are not
                // created here.
                if (AlfaReference.IsNullOrEmpty(api.AlfaRef))
                {
                    continue;
                }
                // The revision chosen can differ from the one in the loop. When it is null, for
                // example because no revision is deployed to a configured environment, the service
                // is skipped and not counted.
                var api1 = GetServiceToUpdate(apigeeContext, _apis, serviceRevisions, api);
                if (api1 == null) { continue; }
                var serviceInst = apigeeContext.aCntx.GetInstanceForUpdate(api1.AlfaRef);
                var serviceOwner = apigeeContext.aCntx.GetRefValue(serviceInst, "Owner");
                // The repository connection is found by the chosen revision's connectionName, and
                // its asset type mapping turns the proxy Type into a Briritor stereotype name.
                var connection = apigeeContext.config.RepositoryConnections.RepositoryConnection.FirstOrDefault(con => con.Name.Equals(api1.connectionName));
                serviceInst.PutValue("Description", api1.ApiDescription);
                var _alfaStereotype = connection.AssetTypeMappings.GetBriritorStereotype(api1.Type);
                // The TechServiceManager view definition is read from the model as XML. Its
                // stereotype tree supplies the operation stereotype and the method stereotypes for
                // this service stereotype.
                var techServXml = XmlHelper.XmlDeserialize<ITPlanSolution.TechServiceManagerXML>(apigeeContext.aCntx.ModelSource.ViewManager.GetXmlObjectDef("TechServiceManager").XmlDef);
                var stereotype = techServXml.Stereotypes?.FirstOrDefault(s => s.Name.Equals(_alfaStereotype));
                var resouceMapping = apigeeContext.config.ServiceResourceMapping;
                var dataTypeMapping = resouceMapping?.DataTypeMappings?.DataTypeMapping?.FirstOrDefault(s => s.BriritorStereotype.Equals(_alfaStereotype));
                var exCntx = new APIContext();
                exCntx.DataTypeMapping = dataTypeMapping;
                exCntx.ServiceInst = serviceInst;
                exCntx.aCntx = apigeeContext.aCntx;
                string operationStereotype = null;
                // The first child stereotype of the service stereotype becomes the stereotype for
                // operations inserted later. With no children, null is passed on.
                if (stereotype != null && stereotype.Stereotypes != null)
                {
                    operationStereotype = stereotype.Stereotypes[0].Name;
                }
                if (_apis.APIProxyOperations != null && _apis.APIProxyOperations.Count > 0)
                {
                    // Method stereotypes are set on the whole method list, before it is filtered
                    // down to this service's ApiId.
                    APIExManager.MapServiceOperationMethodStereotype(techServXml, _alfaStereotype, _apis.APIProxyOperationMethods);
                    // Only operations and methods that MapApiProxyInfo tagged with the chosen
                    // revision's ApiId are passed on.
                    var apiOperations = _apis.APIProxyOperations.Where(s => s.API_Id.Equals(api1.ApiId)).ToList();
                    var apiOperationMethods = _apis.APIProxyOperationMethods.Where(s => s.API_Id.Equals(api1.ApiId)).ToList();
                    UpdateOperations(apigeeContext, exCntx, api1, apiOperations, apiOperationMethods, operationStereotype);
                }
                count++;
            }
            }
            catch
            {
                // Any failure rolls back the whole transaction, including services updated earlier
                // in the loop, and the exception is rethrown to the caller.
                apigeeContext.aCntx.EndTransaction(false);
                throw;
            }
            apigeeContext.aCntx.EndTransaction(true);
            return count;
        }

        /// <summary>
        /// Chooses which proxy revision should be written to the linked service. With
        /// ConsiderRevision set, it returns the proxy with the same name and revision. Otherwise,
        /// it prefers the last sub-revision deployed to one of the connection's environments.
        /// Example: base revision 1 with sub-revisions [2, 3], connection environments {prod},
        /// revision 2 in prod and revision 3 only in test; revision 2 is returned.
        /// </summary>
        public static ApigeeAPIProxy GetServiceToUpdate(ApigeeContext apigeeContext, Data lsApis, List<ServiceRevision> serviceRevisions, ApigeeAPIProxy api)
        {
            // First looks for the group that holds this exact revision, as base or sub-revision.
            // If none does, it falls back to the first group with the same service name.
            var serviceRevision = serviceRevisions.FirstOrDefault(s => s.ServiceName.Equals(api.ApiName)
                && (s.Revision.ToString() == api.ApiRevision || s.SubRevisions.Any(r => r.ToString() == api.ApiRevision)))
                ?? serviceRevisions.FirstOrDefault(s => s.ServiceName.Equals(api.ApiName));
            ApigeeAPIProxy latestServ = null;
            var connection = apigeeContext.config.RepositoryConnections.RepositoryConnection.FirstOrDefault(s => s.Name.Equals(api.connectionName));

            // With ConsiderRevision set, every revision is handled on its own, and no deployment
            // or sub-revision checks are made.
            if (connection.IntegrationConnection.ConsiderRevision)
            {
                return lsApis.APIProxies.FirstOrDefault(s => s.ApiName.Equals(api.ApiName) && s.ApiRevision == api.ApiRevision);
            }

            bool dataFound = false;

            // DisplayEnvironments is set to the overlap between where this revision is deployed
            // and the connection's DeployedEnvironments, so only configured environments are
            // shown.
            if (api.DeployedEnvironments != null)
            {
                var intersect = api.DeployedEnvironments.Select(x => x).Intersect(connection.IntegrationConnection.DeployedEnvironments);
                dataFound = intersect.Any();
                api.DisplayEnvironments = intersect;
            }
            // The current proxy is kept as the fallback if it is deployed to a configured
            // environment, or if its group came from an existing link that carries an ExternalId.
            if (dataFound) { latestServ = api; }
            else if (!string.IsNullOrWhiteSpace(serviceRevision.ExternalId))
            {
                latestServ = api;
            }

            // Each later sub-revision that is deployed to a configured environment replaces the
            // result, so the last one in SubRevisions order wins.
            foreach (var subRevision in serviceRevision.SubRevisions)
            {
                dataFound = false;
                // Revision text is compared as an integer. A non-numeric ApiRevision on a proxy
                // with this name makes int.Parse throw.
                var ver = lsApis.APIProxies.FirstOrDefault(s => s.ApiName.Equals(serviceRevision.ServiceName)
                     && int.Parse(s.ApiRevision) == subRevision);
                if (ver != null && ver.DeployedEnvironments != null)
                {
                    var intersect = ver.DeployedEnvironments.Select(x => x).Intersect(connection.IntegrationConnection.DeployedEnvironments);
                    dataFound = intersect.Any();
                    ver.DisplayEnvironments = intersect;
                }
                if (dataFound)
                {
                    latestServ = ver;
                }
            }
            // Null when nothing qualifies. The caller reads that as "do not update".
            return latestServ;
        }

        /// <summary>
        /// Groups proxy revisions by proxy name into ServiceRevision entries. It starts from the
        /// revisions already linked in Briritor, and then adds a group for each name that has no
        /// link.
        /// </summary>
        public static List<ServiceRevision> GroupServiceByRevision(ApigeeContext apigeeContext, List<ApigeeAPIProxy> APIProxies)
        {
            var serviceClassId = apigeeContext.aCntx.GetClassId("Service");
            List<ServiceRevision> serviceRevisions = new List<ServiceRevision>();
            List<string> existingRefs = new List<string>();
            foreach (var api in APIProxies)
            {
                if (!AlfaReference.IsNullOrEmpty(api.AlfaRef))
                {
                    existingRefs.Add(api.AlfaRef.ToString());
                }
            }
            // Existing links are read for the "Apigee_DBConnection" usage, limited to the AlfaRefs
            // found on the proxies.
            var existingDep = APIExManager.GetExistingUsageInfo(apigeeContext.aCntx, "Apigee_DBConnection", existingRefs);
            foreach (var i in existingDep)
            {
                // An ExternalID is expected in the form name|revision. For example, "Orders|3"
                // gives service Orders at revision 3. A value without '|' or with a non-numeric
                // revision makes the next line throw.
                var ext = i.ExternalID.Split('|');
                if (ext != null)
                {
                    var rev = Int32.Parse(ext[1]);
                    serviceRevisions.Add(new ServiceRevision() { ServiceName = ext[0], Revision = rev, ExternalId = i.ExternalID });
                }
            }

            // A name that already has linked revisions is spread across them. Newer proxy
            // revisions are given to the nearest linked revision below them.
            foreach (var api in APIProxies.GroupBy(s => s.ApiName))
            {
                var resServ = serviceRevisions.Where(s => s.ServiceName.Equals(api.Key));

                if (resServ != null && resServ.Count() > 0)
                {
                    // Linked revisions are handled from highest to lowest, so each one only takes
                    // the revisions left over by those above it.
                    resServ = resServ.OrderByDescending(s => s.Revision);
                    var subRevs = api.Select(s => int.Parse(s.ApiRevision)).ToList();
                    foreach (var item in resServ)
                    {
                        // Example: linked revisions 5 and 2 with proxy revisions 1 to 7. Revision
                        // 5 takes [6, 7] and revision 2 takes [3, 4]. Revision 1 is given to no
                        // group.
                        subRevs.Remove(item.Revision);
                        item.SubRevisions.AddRange(subRevs.Where(s => s > item.Revision));
                        subRevs.RemoveAll(s => item.SubRevisions.Contains(s));
                    }
                    continue;
                }
                // A name with no link gets a single group. Its lowest revision is the base and the
                // rest are sub-revisions in ascending order. For example, revisions 3, 1, 2 give
                // base 1 with sub-revisions [2, 3].
                var servRev = new ServiceRevision();
                servRev.ServiceName = api.Key;
                var subRev = api.Select(s => int.Parse(s.ApiRevision)).ToList();
                subRev = subRev.OrderBy(s => s).ToList();
                servRev.Revision = subRev[0];
                subRev.Remove(servRev.Revision);
                servRev.SubRevisions.AddRange(subRev);
                serviceRevisions.Add(servRev);
            }
            return serviceRevisions;
        }
        /// <summary>
        /// Reads existing links the same way as GroupServiceByRevision, but it does not share proxy
        /// revisions out among the linked entries. It only builds new groups for proxies without an
        /// AlfaRef.
        /// </summary>
        public static List<ServiceRevision> GroupServiceByRevision2(ApigeeContext apigeeContext, List<ApigeeAPIProxy> APIProxies)
        {
            var serviceClassId = apigeeContext.aCntx.GetClassId("Service");
            List<ServiceRevision> serviceRevisions = new List<ServiceRevision>();
            List<string> existingRefs = new List<string>();
            foreach (var api in APIProxies)
            {
                if (!AlfaReference.IsNullOrEmpty(api.AlfaRef))
                {
                    existingRefs.Add(api.AlfaRef.ToString());
                }
            }
            var existingDep = APIExManager.GetExistingUsageInfo(apigeeContext.aCntx, "Apigee_DBConnection", existingRefs);
            foreach (var i in existingDep)
            {
                var ext = i.ExternalID.Split('|');
                if (ext != null)
                {
                    var rev = Int32.Parse(ext[1]); serviceRevisions.Add(new ServiceRevision() { ServiceName = ext[0], Revision = rev, ExternalId = i.ExternalID });
                }
            }
            // Only unlinked proxies are grouped here, so a name that has both linked and unlinked
            // revisions appears in both parts of the result.
            foreach (var api in APIProxies.Where(s => AlfaReference.IsNullOrEmpty(s.AlfaRef)).GroupBy(s => s.ApiName))
            {
                var servRev = new ServiceRevision();
                servRev.ServiceName = api.Key;
                var subRev = api.Select(s => int.Parse(s.ApiRevision)).ToList();
                // Unlike the first variant, the highest revision becomes the base. For example,
                // revisions 1, 3, 2 give base 3 with sub-revisions [2, 1].
                subRev = subRev.OrderByDescending(s => s).ToList();
                servRev.Revision = subRev[0];
                subRev.Remove(servRev.Revision);
                servRev.SubRevisions.AddRange(subRev);
                serviceRevisions.Add(servRev);
            }
            return serviceRevisions;
        }

        /// <summary>
        /// Brings the operations and methods of one service up to date with the chosen proxy
        /// revision. It updates operations that match existing ones and inserts the rest.
        /// </summary>
        private static void UpdateOperations(ApigeeContext apigeeContext, APIContext exCntx, ApigeeAPIProxy api, List<Helpers.APIOperation> lsOperations, List<Helpers.APIOperationMethod> methods, string operationStereotype)
        {
            // Shared by every operation in this call, so each per-API business data name is looked
            // up or created once and then reused.
            Dictionary<string, AlfaReference> newBusinessData = new Dictionary<string, AlfaReference>();
            var businessDataClassId = apigeeContext.aCntx.GetClassId("BusinessObject");
            // Nothing is read or written when the revision has no operations.
            if (lsOperations == null || !lsOperations.Any()) { return; }
            var service = APIManager.GetServiceInfo(apigeeContext.aCntx, exCntx.ServiceInst.Reference);
            var data = new Data() { APIProxyOperationMethods = methods, APIProxyOperations = lsOperations };
            // The current operations are read from the repository first, so that renamed proxy
            // operations can be matched to existing operations by method name.
            MapOperationByMethod(service, data);
            var dd = data.APIProxyOperations.Select(s => s.Name).ToList();
            var alfaOperations = service.Operation;
            foreach (var apiOperation in data.APIProxyOperations)
            {
                AlfaOperation alfaOperation = null;
                var operation = alfaOperations?.Where(s => s.Name.Equals(apiOperation.Name))?.ToList();
                // When several existing operations share the name, the resource path decides. If
                // none has an equal path, the operation counts as unmatched and is inserted as
                // new.
                if (operation != null && operation.Count > 1)
                {
                    alfaOperation = alfaOperations.FirstOrDefault(s => s.Name.Equals(apiOperation.Name) && s.ResourcePath.Equals(apiOperation.Path));
                }
                else if (operation != null && operation.Count > 0)
                {
                    alfaOperation = operation[0];
                }
                if (alfaOperation != null)
                {
                    var operationInst = apigeeContext.aCntx.GetInstanceForUpdate(alfaOperation.REFSTR);
                    operationInst.PutValue("Description", apiOperation.Description);
                    operationInst.PutValue("ResourcePath", apiOperation.Path);
                    // The business data reference is resolved from the operation path. It is
                    // linked only if the operation has no usage pointing to that same business
                    // data yet, which keeps repeated runs from adding duplicate links.
                    var alfaResourceRef = GetBusinessDataRef(apigeeContext, exCntx, apiOperation, api.ApiName, newBusinessData);
                    if (!AlfaReference.IsNullOrEmpty(alfaResourceRef))
                    {
                        var usage = APIExManager.FindBusinessDataUsageByObject(apigeeContext.aCntx, new AlfaRefArray(operationInst.Reference));
                        if (usage == null || !usage.Any(s => s.DataRef.Equals(alfaResourceRef.ToString())))
                        {
                            APIExManager.CreateBusinessDataUsage(apigeeContext.aCntx, operationInst.Reference, alfaResourceRef);
                        }
                    }
                    // Methods are matched under the operation that was found. Proxy methods are
                    // picked by the proxy operation id.
                    var opertionMethods = alfaOperation.OperationMethod;
                    var apiOperationMethods = data.APIProxyOperationMethods.Where(m => m.Opeartion_Id == apiOperation.Opeartion_Id).ToList();
                    UpdateExistingItems(exCntx, operationInst, apiOperationMethods, opertionMethods);
                }
                else
                {
                    // An unmatched operation is inserted together with its business data and the
                    // operation stereotype, if any was found.
                    var businessData = GetBusinessDataRef(apigeeContext, exCntx, apiOperation, api.ApiName, newBusinessData);
                    APIExManager.InsertOperations(exCntx, new List<Helpers.APIOperation> { apiOperation }, data.APIProxyOperationMethods, operationStereotype, businessData);
                }
            }
        }

        /// <summary>
        /// Finds the business data for an operation path under the service owner. If it is a
        /// BusinessObject, returns a copy specific to this API instead: one named "resource
        /// apiName" that is found or created. For example, a cleaned name "orders" and API "Shop"
        /// give "orders Shop".
        /// </summary>
        private static AlfaReference GetBusinessDataRef(ApigeeContext apigeeContext, APIContext exCntx, Helpers.APIOperation apiOperation, string apiName, Dictionary<string, AlfaReference> newBusinessData)
        {
            var owner = apigeeContext.aCntx.GetRefValue(exCntx.ServiceInst.Reference, "Owner");
            var businessDataClassId = apigeeContext.aCntx.GetClassId("BusinessObject");

            // Configured prefixes and path parameters are removed from the path, and the result is
            // made into a valid resource name before the lookup.
            var resourceName = APIManager.RemoveResourcePrefixesAndPathParams(apigeeContext.config.ServiceResourceMapping?.PrefixesToIgnoreOnResouceMapping, apiOperation.Path);
            resourceName = APIManager.GetValidResourceName(resourceName);
            var alfaResourceRef = APIManager.FindBusinessData(apigeeContext.aCntx, apigeeContext.config.ServiceResourceMapping, resourceName, owner);
            // A reference of any other class, or an empty one, is returned unchanged.
            if (!AlfaReference.IsNullOrEmpty(alfaResourceRef) && businessDataClassId == alfaResourceRef.ClassId)
            {
                var newName = resourceName + " " + apiName;
                // The cache is checked first, so a second operation on the same resource in the
                // same call reuses the reference it got before.
                if (newBusinessData.Keys.Contains(newName))
                {
                    alfaResourceRef = newBusinessData[newName];
                }
                else
                {
                    var newBD = APIExManager.FindBusinessData(apigeeContext.aCntx, newName);
                    if (AlfaReference.IsNullOrEmpty(newBD))
                    {
                        alfaResourceRef = APIExManager.CreateBusinessData(apigeeContext.aCntx, alfaResourceRef, newName);
                    }
                    else
                    {
                        alfaResourceRef = newBD;
                    }
                    // Both found and newly created references are cached, so the name is not
                    // looked up again in this call.
                    newBusinessData.Add(newName, alfaResourceRef);
                }
            }
            return alfaResourceRef;
        }

        /// <summary>
        /// Updates existing operation methods matched by name and stereotype, and their parameters
        /// matched by name and type. Incoming methods and parameters that have no match are
        /// inserted.
        /// </summary>
        private static void UpdateExistingItems(APIContext exCntx, AlfaInstance opInst, List<Helpers.APIOperationMethod> apiOperationMethods, List<AlfaOperationMethod> existMethods)
        {
            if (apiOperationMethods == null) { return; }
            foreach (var apiOperationMethod in apiOperationMethods)
            {
                // Both Name and Stereotype must be equal. A method whose stereotype changed is
                // therefore inserted again and the old one is left in place.
                var method = existMethods != null ? existMethods.FirstOrDefault(s => s.Name.Equals(apiOperationMethod.Name)
                          && s.Stereotype.Equals(apiOperationMethod.Stereotype)) : null;
                if (method != null)
                {
                    var methInst = exCntx.aCntx.GetInstanceForUpdate(method.REFSTR);
                    methInst.PutValue("Description", apiOperationMethod.Description);
                    // A blank binding name leaves the stored Binding as it is.
                    if (!string.IsNullOrWhiteSpace(apiOperationMethod.BindingName))
                    {
                        methInst.PutValue("Binding", apiOperationMethod.BindingName);
                    }
                    var methodParams = method.OperationMethodParam;
                    var paramlst = apiOperationMethod.APIOperationMethodPrameters;
                    if (paramlst != null)
                    {
                        foreach (var apiOperationMethodParameter in paramlst)
                        {
                            // A parameter whose name or type changed finds no match and is
                            // inserted as a new parameter.
                            var param = methodParams != null ? methodParams.FirstOrDefault(s => s.Name.Equals(apiOperationMethodParameter.Name)
                                         && s.Type.Equals(apiOperationMethodParameter.Type)) : null;
                            if (param != null)
                            {
                                var paramInst = exCntx.aCntx.GetInstanceForUpdate(param.REFSTR);
                                paramInst.PutValue("Description", apiOperationMethodParameter.Description);
                                paramInst.PutValue("Mandatory", apiOperationMethodParameter.Mandatory);
                                paramInst.PutValue("DataType", apiOperationMethodParameter.BriritorDataType);
                                // DataType is written from BriritorDataType before this mapping
                                // call. BusinessDataRef is checked only after the call has run on
                                // the parameter.
                                APIExManager.MapAlfaDataTypeAndBusinessData(exCntx, new List<Helpers.APIOperationMethodParameter> { apiOperationMethodParameter });
                                if (!AlfaReference.IsNullOrEmpty(apiOperationMethodParameter.BusinessDataRef))
                                {
                                    paramInst.PutValue("BusinessData", apiOperationMethodParameter.BusinessDataRef);
                                }
                            }
                            else if (apiOperationMethodParameter != null)
                            {
                                // Unmatched parameters go through the same data type and business
                                // data mapping before being inserted under the method instance.
                                APIExManager.MapAlfaDataTypeAndBusinessData(exCntx, new List<Helpers.APIOperationMethodParameter> { apiOperationMethodParameter });
                                APIExManager.InsertOperationMethodParams(exCntx, methInst, new List<Helpers.APIOperationMethodParameter> { apiOperationMethodParameter });
                            }
                        }
                    }
                }
                else
                {
                    // An unmatched method is inserted under the operation instance, with its
                    // parameters left to InsertOperationMethods.
                    APIExManager.InsertOperationMethods(exCntx, opInst, new List<Helpers.APIOperationMethod> { apiOperationMethod });
                }
            }
        }

        /// <summary>
        /// Returns the text inside each pair of braces, in order and with duplicates kept. Returns
        /// null for blank input. For example, "Hi {name}, id {id}" gives ["name", "id"].
        /// </summary>
        public static List<string> GetProperties(string template)
        {
            if (string.IsNullOrWhiteSpace(template)) { return null; }
            // [^}]* stops at the first closing brace, so "{}" yields an empty string and "{a{b}}"
            // yields "a{b".
            var properties = Regex.Matches(template, @"\{([^}]*)\}")
.Cast<Match>()
.Select(match => match.Groups[1].Value)
.ToList();
            return properties;
        }
    }
}
