/*
 * Moves service, organization and user data between Briritor and one or more CentraSite registries
 * through the REST resources api/assets, api/organizations and api/users. Every request is built
 * from csMgr._csConfig, and its aConnection decides which registry is addressed. Several methods
 * reassign aConnection for each registry, so later calls on the same manager run against whichever
 * connection was set last. Reads deserialize JSON pages into cs* objects and either fill an
 * AlfaDataSet or change Briritor instances inside a csMgr.Cntx transaction that commits only when
 * its loop finishes. Writes turn Briritor instances into cs* objects, POST or PUT them, and store
 * the returned CentraSite keys as ExternalID on integration connection usage instances. Init must
 * run first, and failedServices, synRes and comLangs carry state from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
// Alfalib components
using QuanoLix;
using AlfaCore;
using ITPlanSolution;
using System.Collections.Specialized;
using System.Net.Http.Headers;
using System.Net.Http;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.CentraSiteInterface.Data;
using Briritor.Extensions.CentraSiteInterface.Common;
using System.Linq.Expressions;

namespace Briritor.Extensions.CentraSiteInterface
{
    /// <summary>
    /// One client object serves one CentraSiteManager. Its public fields are read by callers after
    /// a call returns, including after a call has thrown.
    /// </summary>
    public class CentraSiteRESTApiClient
    {
        /// <summary>
        /// Set only by Init. Every member reads configuration, the Briritor context Cntx and the
        /// language settings through it, so any call made before Init fails on a null reference.
        /// </summary>
        CentraSiteManager csMgr = null;
        /// <summary>
        /// Cultures supported by both Briritor and CentraSite. CreateMissingServicesInCS and
        /// SyncAndPushUsersFromAlfaToCS fill it on first use, and it is not recomputed while it
        /// still holds entries.
        /// </summary>
        List<System.Globalization.CultureInfo> comLangs = new List<System.Globalization.CultureInfo>();

        /// <summary>
        /// Request objects that CentraSite rejected, each carrying the returned error.
        /// UpdateService and SynchronizeServices clear it at the start, so after a throw it lists
        /// only the failures of that call.
        /// </summary>
        public List<csService> failedServices = new List<csService>();
        /// <summary>
        /// Counters for synchronized and created users and organizations. Nothing in this class
        /// resets them, so the same client keeps adding to them across sync calls, and the
        /// SyncAndPush methods return this same object.
        /// </summary>
        public SynRes synRes = new SynRes();

        /// <summary>
        /// Stores the manager that every other member depends on. Calling it again swaps the
        /// manager but keeps failedServices, synRes and the cached comLangs.
        /// </summary>
        public void Init(CentraSiteManager icsMgr)
        {
            csMgr = icsMgr;
        }

        /// <summary>
        /// Get All Services 
        /// </summary>
        /// <returns></returns>
        public List<csService> GetAllServices(List<string> orgaIDs, List<string> userIDs)
        {
            // The client is built from the configuration as it stands, so the query targets the
            // registry that aConnection points at now.
            csHTTPClient csClient = new csHTTPClient(csMgr._csConfig);

            // NameValueCollection keeps every value added under a repeated key. Repeated
            // assetType, orgKey, userKey and excludeState entries therefore accumulate instead of
            // replacing each other.
            csClient.queryString = new NameValueCollection();

            // attributeName=* asks for every attribute, so Briritor-mapped attributes come back
            // whatever the current mapping holds.
            csClient.queryString.Add("attributeName", "*");//To fetch all Briritor attributes irrespective of the mapping

            // Every CentraSite stereotype in the current connection's asset type mappings becomes
            // one assetType filter. A null list sends no assetType filter at all.
            List<string> allStereotypes = csMgr._csConfig.aConnection.AssetTypeMappings.getAllCentraSiteStereotype();
            if (allStereotypes != null)
            {
                foreach (string stereotype in allStereotypes)
                {
                    csClient.queryString.Add("assetType", stereotype);
                }
            }
            // A null orgaIDs list adds no organization filter. Each key is sent unchanged as its
            // own orgKey value.
            if (orgaIDs != null)
            {
                foreach (string key in orgaIDs)
                    // if i wanted to write a to a provider organization. then it would be "prvOrgKey"
                    csClient.queryString.Add("orgKey", key);
            }
            // User keys come in three forms. With a current connection named RegA, the key
            // "RegA|k1,RegB|k2" splits on commas and sends only k1. A single "RegB|k2" with no
            // comma sends k2 whatever its registry name is. A plain "k3" is sent as it is.
            if (userIDs != null)
            {
                foreach (string key in userIDs)
                {
                    //if i wanted to write a to a provider user, then it would be "prvUserKey"
                    List<string> lstkeys = key.Split(',').ToList();
                    //here if the userIDS are involved with different repository connections , then we need to send the relevant current 
                    //CS to userKey mapping for that search request
                    if (lstkeys.Count > 1)
                    {
                        foreach (string regkeys in lstkeys)
                        {
                            if (regkeys.Split('|')[0].Equals(csMgr._csConfig.aConnection.Name))
                                csClient.queryString.Add("userKey", regkeys.Split('|')[1]);
                        }
                    }
                    else
                    {
                        // tells what the cs key should be for keys like '|s:s000520e' in this demo env
                        if (key.Contains("|"))
                        {
                            string csuserkey = key.Split('|')[1];
                            csClient.queryString.Add("userKey", csuserkey);
                        }
                        else
                            csClient.queryString.Add("userKey", key);
                    }
                }
            }
            // The comma-separated ExcludedLifecycles setting becomes one excludeState parameter
            // per entry. When the setting is blank, no lifecycle filter is sent.
            if (!string.IsNullOrWhiteSpace(csMgr._csConfig.aConnection.ExcludedLifecycles))
            {
                string[] lifecycles = csMgr._csConfig.aConnection.ExcludedLifecycles.Split(',');
                foreach (string lifecycle in lifecycles)
                {
                    csClient.queryString.Add("excludeState", lifecycle);
                }
            }
            // These two flags are added to every asset query in this class, alongside the
            // attributeName wildcard.
            csClient.queryString.Add("association", "true");
            csClient.queryString.Add("operation", "true");

            csClient.method = "GET";
            // The page size comes from the current connection. GetHttpClientResponses returns a
            // list of responses, and they are handled in order.
            csClient.pageSize = csMgr._csConfig.aConnection.DefaultPageSize;
            csClient.resourceURL = string.Format("api/assets?");

            List<HttpResponseMessage> responses = Utility.GetHttpClientResponses(csClient);

            List<csService> lstServices = new List<csService>();
            foreach (HttpResponseMessage response in responses)
            {
                // The body is read synchronously through .Result, and characters invalid in XML
                // are stripped before the JSON is deserialized.
                string result = response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars();
                // The first failed response logs and throws. Services already collected from
                // earlier responses are dropped with the exception.
                if (response.IsSuccessStatusCode)
                {
                    List<csService> results0 = JsonUtils.DeserializeObject<List<csService>>(result);

                    if (results0 != null)
                    {
                        lstServices.AddRange(results0);
                    }
                }
                else
                {
                    Utility.LogError(CommonUtils.GetCurrentMethodName() + Utility.GetErrorMessage(result), "","");
                    throw new AlfaSolutionException(response.ReasonPhrase + ":" + AlfaCSConstants.EMSG_NOSERVICESFETCH.Tr());
                }
            }
            // An empty result gives null, not an empty list, so callers have to check for null.
            // UpdateAllServiceDetailsfromCS returns an empty list in the same situation.
            if (lstServices == null || lstServices?.Count <= 0)
            {
                return null;
            }
            var connection = csMgr._csConfig.aConnection.csDBCon;

            // Each service is tagged with the current connection's database connection reference
            // string, name and connection value. ReadService and FillDataSet later build row
            // references and colors from this data.
            Utility.AddDBConnectionInfo(lstServices, connection.REFSTR, connection.Name, connection.Connection);
            return lstServices;
        }

        /// <summary>
        /// Update Services based on the AlfaRefArray
        /// </summary>
        /// <param name="refs"></param>
        /// <returns></returns>
        public int UpdateService(AlfaRefArray refs)
        {
            // Clearing first means that after a throw, failedServices describes only this update
            // run.
            failedServices.Clear();
            // WriteUpdateRequest turns each reference into a csService that has a key and a
            // ServiceRegistry. It throws if a service cannot be terminated or mapped.
            csServices oCsSrvcs = WriteUpdateRequest(refs);

            //Group the services based on the registry connection.The service is going to be updated on the serviceregistry
            //where it was fetched
            Dictionary<string, List<csService>> regServicesHsh = new Dictionary<string, List<csService>>();
            // Distinct registry names give one empty bucket each, so the Add calls below cannot
            // collide on a duplicate key.
            foreach (string servRegistry in oCsSrvcs.service.Select(s => s.ServiceRegistry).ToList().Distinct())
            {
                regServicesHsh.Add(servRegistry, new List<csService>());
            }
            foreach (csService service in oCsSrvcs.service)
            {
                regServicesHsh[service.ServiceRegistry].Add(service);
            }
            int updatedRecordCount = 0;
            foreach (string registry in regServicesHsh.Keys)
            {
                // aConnection is switched to the registry by name and stays switched after this
                // method returns. An unknown name throws, but PUTs already sent for earlier
                // registries are not undone.
                csMgr._csConfig.aConnection = csMgr._csConfig.Connections.FirstOrDefault(s => s.Name.Equals(registry));
                if (csMgr._csConfig.aConnection == null)
                    throw new AlfaSolutionException("Invalid operational repository " + registry);
                csHTTPClient csClient = new csHTTPClient(csMgr._csConfig);
                //Construct The Final PayLoad
                csServices lstServices = new csServices();
                lstServices.service = regServicesHsh[registry];
                csClient.method = "PUT";
                csClient.resourceURL = "api/assets";
                // The payload is the bare list of services and not the csServices wrapper. Only
                // that registry's bucket is sent.
                csClient.payLoad = JsonUtils.SerializeObject(lstServices.service);
                var strErrorMsg = ExtensionsTr.Translate("Briritor key/status cannot be updated in CentraSite.");
                // One PUT is sent per registry. There is no paging on writes.
                HttpResponseMessage response = Utility.GetHttpClientResponse(csClient);
                string result = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    List<csService> results0 = JsonUtils.DeserializeObject<List<csService>>(result);
                    // Result entries that carry an error are matched back to the request entries
                    // by CentraSite key. The first request entry with that key takes the error and
                    // is recorded as failed.
                    foreach (csService service in results0)
                    {
                        if (service.error != null)
                        {
                            foreach (csService oSrvc in lstServices.service)
                            {
                                if (service.key == oSrvc.key)
                                {
                                    oSrvc.error = service.error;
                                    failedServices.Add(oSrvc);
                                    break;
                                }
                            }
                        }
                    }
                    // failedServices is cleared at the start of each call, so only errors from
                    // this call cause this throw. updatedRecordCount adds up the counts of all
                    // registries that succeeded.
                    if (failedServices.Count > 0)
                    {
                        Utility.LogError(CommonUtils.GetCurrentMethodName(), csClient.payLoad, result);
                        // A single failed item in any registry stops the loop. Registries not yet
                        // reached are never sent, and counts from earlier registries are lost with
                        // the exception.
                        throw new AlfaSolutionException(strErrorMsg);
                    }
                    else
                    {
                        // failedServices is empty on this branch, so the whole result count is
                        // added. For example, 3 results from registry A and 2 from B return 5.
                        updatedRecordCount += (results0.Count - failedServices.Count);
                    }
                }
                else
                {
                    Utility.LogError(CommonUtils.GetCurrentMethodName() + Utility.GetErrorMessage(result), "",""); ;
                    throw new AlfaSolutionException(response.ReasonPhrase + ":" + strErrorMsg);
                }
            }
            return updatedRecordCount;
        }

        /// <summary>
        /// Synchronize Services based on the UDA and create them in CentraSite if they are not available
        /// </summary>
        /// <param name="refs"></param>
        /// <returns></returns>
        public List<AlfaReference> SynchronizeServices(AlfaRefArray refs, AlfaReference dbConnection)
        {
            // The return value lists the references of services that CentraSite accepted. It is
            // null when refs is null or empty.
            AlfaDataSet orgDS = new AlfaDataSet();
            List<AlfaReference> createServices = new List<AlfaReference>();
            try
            {
                // Create missing Services in CentraSite
                failedServices.Clear();
                // Any exception from building or sending the requests passes straight through the
                // catch below.
                createServices = CreateMissingServicesInCS(refs, dbConnection);

                // Failures here are items that CentraSite rejected in an otherwise successful
                // POST. They are reported only after all registries have been handled.
                if (failedServices.Count > 0)
                {
                    string sErrors = "";
                    foreach (csService cSvc in failedServices)
                        sErrors += cSvc.name.value[0].value + " - " + cSvc.error.message + ";";

                    // Each failure adds "name - message;" using the first name value. Two failures
                    // S1 and S2 read "...for 2 technical services: S1 - m1;S2 - m2;".
                    throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("Synchronization was not executed for {0} technical services: ") + sErrors, failedServices.Count));
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            // This is reached only when no item failed, so the list holds every service created in
            // this run.
            return createServices;
        }

        /// <summary>
        /// Get the services that carry an Briritor GUID from CentraSite
        /// </summary>
        /// <returns></returns>
        public List<csService> UpdateAllServiceDetailsfromCS()
        {
            // The query matches GetAllServices except for the GUID filter. No organization, user
            // or lifecycle filters are added.
            csHTTPClient csClient = new csHTTPClient(csMgr._csConfig);
            csClient.queryString = new NameValueCollection();

            // attributeName appears twice on purpose. The first value pairs with attributeValue
            // NOT NULL to keep only assets that have a Briritor GUID. The second (*) returns all
            // attributes.
            csClient.queryString.Add("attributeName", "BRIRITOR_GUID");
            csClient.queryString.Add("attributeValue", "NOT NULL");
            csClient.queryString.Add("attributeName", "*");//To fetch all Briritor attributes irrespective of the mapping

            List<string> allStereotypes = csMgr._csConfig.aConnection.AssetTypeMappings.getAllCentraSiteStereotype();
            if (allStereotypes != null)
            {
                foreach (string stereotype in allStereotypes)
                {
                    csClient.queryString.Add("assetType", stereotype);
                }
            }
            csClient.queryString.Add("association", "true");
            csClient.queryString.Add("operation", "true");
            csClient.method = "GET";
            csClient.pageSize = csMgr._csConfig.aConnection.DefaultPageSize;
            csClient.resourceURL = string.Format("api/assets?");

            List<csService> lstServices = new List<csService>();
            List<HttpResponseMessage> responses = Utility.GetHttpClientResponses(csClient);
            foreach (HttpResponseMessage response in responses)
            {
                string result = response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars();
                if (response.IsSuccessStatusCode)
                {
                    List<csService> results0 = JsonUtils.DeserializeObject<List<csService>>(result);

                    if (results0 != null)
                    {
                        lstServices.AddRange(results0);
                    }
                }
                else
                {
                    // This error path logs through the overload that takes the Briritor context,
                    // then throws like GetAllServices does.
                    Utility.LogError(CommonUtils.GetCurrentMethodName() + Utility.GetErrorMessage(result), csMgr.Cntx);
                    throw new AlfaSolutionException(response.ReasonPhrase + ":" + AlfaCSConstants.EMSG_NOSERVICESFETCH.Tr());
                }
            }

            // Unlike GetAllServices, an empty result returns an empty but tagged list rather than
            // null.
            Utility.AddDBConnectionInfo(lstServices, csMgr._csConfig.aConnection.csDBCon.REFSTR, csMgr._csConfig.aConnection.csDBCon.Name, csMgr._csConfig.aConnection.csDBCon.Connection);
            return lstServices;
        }

        /// <summary>
        /// Update service datum in briritor
        /// </summary>
        /// <param name="lstServices"></param>
        /// <returns></returns>
        public int UpdateServicesFromCentraSite(List<csService> lstServices)
        {
            AlfaRefArray refs = new AlfaRefArray();
            bool commit = false;
            int syncServicesCount = 0;
            try
            {
                // One transaction covers the whole list. Any exception for one service ends it
                // without commit, so no service update from this call is kept.
                csMgr.Cntx.StartTransaction();
                foreach (csService oSvc in lstServices)
                {
                    // Services with no linked Briritor reference are skipped and are not counted.
                    if (!AlfaReference.IsNullOrEmpty(oSvc.AlfaRef))
                    {
                        // The count goes up before the update is applied. It is returned only when
                        // the whole loop commits, so it equals the number of linked services.
                        syncServicesCount++;
                        // GetInstanceForUpdate is used because the instance is written to inside
                        // the open transaction.
                        AlfaInstance aServ = csMgr.Cntx.GetInstanceForUpdate(oSvc.AlfaRef);

                        // The connection is looked up from each service's own connectionName
                        // rather than the current aConnection. A list that mixes registries is
                        // therefore mapped per registry.
                        Connection oConnection = csMgr._csConfig.getConnection(oSvc.connectionName);

                        // The Briritor stereotype is derived from the CentraSite asset type. The
                        // mapping lookup on the next line runs before the empty-stereotype check,
                        // so oAssetTypeMap may be null there.
                        string sAlfastype = oConnection.AssetTypeMappings.getBriritorStereotype(oSvc.assetType);
                        AssetTypeMapping oAssetTypeMap = oConnection.AssetTypeMappings.getAssetTypeMappingByAlfaStereotype(sAlfastype);

                        if (string.IsNullOrWhiteSpace(sAlfastype))
                        {
                            throw new AlfaDataGetterException(ExtensionsTr.Translate("Define a valid asset mapping in the XML object CentraSiteManager."));
                        }
                        // Get translations
                        AlfaValue aValue = GetValueForProperties(oSvc.name);
                        // Name is always written, using the language fallback of
                        // GetValueForProperties and the primary Briritor language.
                        Utility.UpdateTranslatedDatum(aServ, "Name", aValue, csMgr.primaryLang);
                        // Update briritor description based on primary briritor language detect from admin now and assign other translations
                        if (oSvc.desc != null)
                        {
                            aValue = GetValueForProperties(oSvc.desc);
                            Utility.UpdateTranslatedDatum(aServ, "Description", aValue, csMgr.primaryLang);
                        }
                        // update Status
                        if (oSvc.lifeCycleState != null && oSvc.lifeCycleState.name != null)
                        {
                            // Lifecycle names use GetBriritorCultureFromCentraSite, which tries
                            // only the UI and primary languages for the main value. If the primary
                            // language has no entry, UpdateStateTranslatedDatum reports false and
                            // the whole batch is rolled back.
                            aValue = GetBriritorCultureFromCentraSite(oSvc.lifeCycleState.name);
                            if (!Utility.UpdateStateTranslatedDatum(aServ, "Status", aValue, csMgr.primaryLang))
                            {
                                string sMessage = string.Format(ExtensionsTr.Translate("{0} have not been synchronized as the lifecycle information is not available in the primary language {1}."), oSvc.name, csMgr.primaryLang.DisplayName);
                                Utility.LogError(sMessage, "", "");
                                throw new AlfaSolutionException(sMessage);
                            }
                        }
                        // target namespace for the service
                        aServ.PutValue("TargetNamespace", oSvc.serviceNamespace);
                        // TargetNamespace and Version are overwritten even when CentraSite sent no
                        // value for them.
                        aServ.PutValue("Version", oSvc.displayVersion);
                        //Update Organization
                        string sOrgKey = oSvc.submittingOrganization.key;
                        if (!string.IsNullOrWhiteSpace(sOrgKey))
                        {
                            // The organization is looked up by its CentraSite key. If no Briritor
                            // organization is linked to that key, the existing
                            // ResponsibleOrganization stays as it is.
                            AlfaReference refOrg = Utility.GetAlfaOrgInfo(sOrgKey, csMgr.Cntx);
                            if (refOrg != null)
                                aServ.PutValue("ResponsibleOrganization", refOrg.ToString());
                        }

                        //Update Attribute values
                        if (oAssetTypeMap.AttributeMapping != null && oSvc.attributes != null)
                        {
                            foreach (AttributeMapping aMap in oAssetTypeMap.AttributeMapping)
                            {
                                // The namespaced attribute name is tried first and the plain name
                                // second. Only the first attribute with a matching name is used.
                                Data.Attribute oAttr = oSvc.attributes.Where(s => s.name.Equals(aMap.CentraSiteAttributeWithNamespace))?.FirstOrDefault();
                                if (oAttr == null)
                                {
                                    oAttr = oSvc.attributes.Where(s => s.name.Equals(aMap.CentraSiteAttribute))?.FirstOrDefault();
                                }
                                if (oAttr != null)
                                {
                                    object obj = Utility.ExtractPropertyValue(oAttr, aMap.aType);
                                    // Null extracted values are skipped, so a blank CentraSite
                                    // attribute never clears the existing Briritor value.
                                    if (obj != null) 
                                        aServ.PutValue(aMap.BriritorProperty, obj); 
                                }
                            }
                        }

                        //Update complex Attributes values
                        Utility.UpdateComplexAttributes(aServ, oSvc, oAssetTypeMap, csMgr, Utility.DMLCommands.UPDATE);

                        refs.Add(oSvc.AlfaRef);
                    }
                }
                // commit is set only after every service has gone through, which lets the finally
                // block decide between commit and rollback.
                commit = true;
            }
            catch (Exception ex)
            {
                Utility.LogError(CommonUtils.GetCurrentMethodName() + Utility.GetErrorMessage(ex.Message), "","");
                // The error is logged before it is thrown again, so the finally block still ends
                // the transaction without commit.
                throw ex;
            }
            finally
            {
                // This runs on success and failure alike. It commits only when the loop completed.
                csMgr.Cntx.EndTransaction(commit);
            }

            return syncServicesCount;
        }

        /// <summary>
        /// Get organizations from central site and add them in Briritor with info
        /// </summary>
        public SynRes SyncAndPushOrgsFromCSToAlfa()
        {
            // The order matters. SyncExOrgsFromCSToAlfa links and updates the organizations it can
            // match, and returns only those left over for creation.
            List<csOrganization> orgsNotInAlfa = null;
            orgsNotInAlfa = SyncExOrgsFromCSToAlfa();

            OrganizationMapping orgMap = csMgr._csConfig.aConnection.OrganizationMapping;
            // When CentraSite returned organizations, a missing mapping has already thrown inside
            // SyncExOrgsFromCSToAlfa. This check is what catches a missing mapping when none came
            // back.
            if (orgMap == null)
            {
                throw new AlfaSolutionException(AlfaCSConstants.EMSG_OrgMap.Tr());
            }

            // Leftover organizations are created only when the mapping allows it. Otherwise they
            // are counted nowhere and silently stay unlinked.
            if (orgMap.CreateMissingOrganizationInBriritor && orgsNotInAlfa != null && orgsNotInAlfa.Count > 0)
            {
                CreateOrgaUnits(orgsNotInAlfa);
            }
            return synRes;
        }

        /// <summary>
        /// Get org  info associated with users providing the services
        /// </summary>
        /// <param name="reg_user"></param>
        /// <returns></returns>
        public List<csUser> getProvidingOrg(Dictionary<string, HashSet<string>> reg_user)
        {
            // reg_user maps a registry name to a set of CentraSite user keys. Results from all
            // registries are merged into one list.
            List<csUser> oResults = new List<csUser>();
            foreach (string registry in reg_user.Keys)
            {
                HashSet<string> userIds = reg_user[registry];
                csHTTPClient csClient = null;
                //For every repository this has to be done as we are supporting multiple cs
                if (registry == "nokey")
                    csClient = new csHTTPClient(csMgr._csConfig);
                else
                {
                    csMgr._csConfig.aConnection = csMgr._csConfig.Connections.Where(s => s.Name.Equals(registry)).FirstOrDefault();
                    if (csMgr._csConfig.aConnection == null)
                        throw new AlfaSolutionException("Invalid operational repository " + registry);
                    csClient = new csHTTPClient(csMgr._csConfig);
                }
                List<csUser> lstUser = new List<csUser>();
                foreach (string key in userIds)
                {
                    csUser user = new csUser();
                    user.key = key;
                    lstUser.Add(user);
                }
                // An empty key set sends no request, but the connection has already been switched
                // for that registry.
                if (lstUser.Count == 0)
                    continue;
                csClient.method = "POST";
                csClient.resourceURL = string.Format("api/users/providingOrganizations");
                csClient.payLoad = JsonUtils.SerializeObject(lstUser);
                HttpResponseMessage response = Utility.GetHttpClientResponse(csClient);
                string result = response.Content.ReadAsStringAsync().Result;
                // Only successful responses add results. A failed response for one registry adds
                // nothing and the loop carries on.
                if (response.IsSuccessStatusCode)
                {
                    oResults.AddRange(JsonUtils.DeserializeObject<List<csUser>>(result));
                }
            }

            return oResults;
        }

        /// <summary>
        /// Get users from central site and create them in Briritor with info
        /// </summary>
        public SynRes SyncAndPushUsersFromCSToAlfa()
        {
            List<csUser> usersNotInAlfa = null;
            // SyncExUsersFromCSToAlfa updates linked users and matches the rest by identifier
            // attributes before any Person is created. It returns null when nothing is left over.
            usersNotInAlfa = SyncExUsersFromCSToAlfa();
            UserMapping oUserMap = csMgr._csConfig.aConnection.UserMapping;
            if (oUserMap == null)
            {
                throw new AlfaSolutionException(AlfaCSConstants.EMSG_UserMap.Tr());
            }
            if (oUserMap.CentraSiteUserSynchronization.CreateMissingUserInBriritor && usersNotInAlfa != null && usersNotInAlfa.Count > 0)
            {
                // Take caps how many users are created in one run. With 250 unmatched users and
                // MaxRecordCount 100, only the first 100 become Persons, and a cap of zero or less
                // creates none.
                usersNotInAlfa = usersNotInAlfa.Take(oUserMap.CentraSiteUserSynchronization.MaxRecordCount).ToList();
                CreatePersons(usersNotInAlfa);
            }
            return synRes;
        }

        #region Service creation methods in CS

        /// <summary>
        /// Get the new Briritor Services from the provided list of service information 
        /// and create them in CentraSite
        /// </summary>
        /// <param name="refs">Briritor services list</param>
        private List<AlfaReference> CreateMissingServicesInCS(AlfaRefArray refs, AlfaReference dbConnection)
        {
            // Empty input returns null, which SynchronizeServices passes back to its caller
            // unchanged.
            if (refs == null || refs.Count <= 0)
            {
                return null;
            }

            // Shared locales are computed once per client and cached in comLangs. The check after
            // this one rejects the case where Briritor and CentraSite have no language in common.
            if (comLangs == null || comLangs.Count == 0)
            {
                // The shared-language list is computed once and reused.
                // SyncAndPushUsersFromAlfaToCS fills the same cache.
                comLangs = Utility.GetCommonSupportedLocales(csMgr._csConfig, csMgr.allLangs);
            }

            if (comLangs == null || comLangs.Count <= 0)
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("Briritor does not support the CentraSite language."));
            }

            // WriteRequest builds one csService per reference. Along the way it throws if a
            // service has no master repository connection or no asset type mapping.
            List<csService> lstServices = WriteRequest(refs, dbConnection, comLangs);
            if (lstServices != null)
            {
                // Every service is checked before anything is sent. A single service without an
                // organization key or an owner key aborts the whole batch, and no registry
                // receives a request.
                foreach (var cService in lstServices)
                {
                    if (cService.submittingOrganization == null || cService.submittingOrganization.key == null)
                    {
                        throw new AlfaSolutionException(string.Format("{0} - {1}", cService.name.value[0].value, ExtensionsTr.Translate("does not have valid CentraSite organization.")));
                    }
                    if (cService.owner == null || cService.owner.key == null)
                    {
                        throw new AlfaSolutionException(string.Format("{0} - {1}", cService.name.value[0].value, ExtensionsTr.Translate("does not have valid CentraSite responsible user.")));
                    }
                }
            }

            // Creation runs before filtering. FilterServicesBeforeCreation then removes the failed
            // entries from lstServices, and the returned references already exclude them.
            List<AlfaReference> alfaRefs = CreateServicesInCentraSite(lstServices);
            FilterServicesBeforeCreation(lstServices);
            return alfaRefs;
        }

        private void FilterServicesBeforeCreation(List<csService> cServices)
        {
            // The predicate is true when any failed service has the same clientId, compared
            // case-insensitively. For example, "ABC-1" in lstServices matches a failure whose
            // clientId is "abc-1".
            var failedServiceMatchingFunc = new Predicate<csService>(oMatchSerive =>
            {
                bool bRetval = false;
                failedServices.ForEach(item =>
                {
                    if (string.Equals(oMatchSerive.clientId, item.clientId, StringComparison.OrdinalIgnoreCase))
                    {
                        bRetval = true;
                    }
                });
                return bRetval;
            });

            // RemoveAll changes the caller's list in place, so the list passed in loses the failed
            // entries.
            cServices.RemoveAll(failedServiceMatchingFunc);
        }

        private List<AlfaReference> CreateServicesInCentraSite(List<csService> cServices)
        {
            List<AlfaReference> createServicesRef = new List<AlfaReference>();

            // Services are grouped by ServiceRegistry, which WriteService took from the Connection
            // property of the master repository connection.
            List<string> regList = cServices.Select(s => s.ServiceRegistry).ToList().Distinct().ToList();
            Dictionary<string, List<csService>> regServicesHsh = new Dictionary<string, List<csService>>();
            foreach (string servRegistry in regList)
            {
                regServicesHsh.Add(servRegistry, new List<csService>());
            }
            foreach (csService service in cServices)
            {
                regServicesHsh[service.ServiceRegistry].Add(service);
            }



            foreach (string registry in regServicesHsh.Keys)
            {
                // aConnection is switched for each registry and left on the last one. An unknown
                // registry throws after earlier registries have already been created in
                // CentraSite.
                csMgr._csConfig.aConnection = csMgr._csConfig.Connections.Where(s => s.Name.Equals(registry)).FirstOrDefault();
                if (csMgr._csConfig.aConnection == null)
                    throw new AlfaSolutionException("Invalid operational repository " + registry);

                //Need the body of the request to be in the format "application/json".
                csHTTPClient csClient = new csHTTPClient(csMgr._csConfig);
                List<csService> currCSRepositoryservices = regServicesHsh[registry];
                if (currCSRepositoryservices.Count > 0)
                {
                    csClient.method = "POST";
                    csClient.resourceURL = string.Format("api/assets");
                    // One POST per registry carries all of that registry's services as a JSON
                    // array.
                    csClient.payLoad = JsonUtils.SerializeObject(currCSRepositoryservices);
                    var response = Utility.GetHttpClientResponse(csClient);
                    string result = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        List<csService> results0 = JsonUtils.DeserializeObject<List<csService>>(result);
                        // The transaction covers only the Briritor side, meaning the ExternalID
                        // values written for this registry. The CentraSite creation has already
                        // happened.
                        bool commit = false;
                        try
                        {
                            csMgr.Cntx.StartTransaction();
                            foreach (csService service in results0)
                            {
                                if (service.error != null)
                                {
                                    foreach (csService oSrvc in currCSRepositoryservices)
                                    {
                                        // Create results carry no key for failed items, so they
                                        // are matched back to the request by clientId, which is
                                        // the Briritor GUID. If two requested services shared a
                                        // clientId, only the first would get the error.
                                        if (oSrvc.clientId == service.clientId)
                                        {
                                            oSrvc.error = service.error;
                                            failedServices.Add(oSrvc);
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // A successful entry is found in the request list by an exact,
                                    // case-sensitive clientId match. Its usage instance then
                                    // receives the new CentraSite key, and the reference from the
                                    // returned entry is added to the result.
                                    csService cSvc = currCSRepositoryservices.Where(s => s.clientId.Equals(service.clientId)).FirstOrDefault();
                                    createServicesRef.Add(service.AlfaRef);
                                    UpdateIntegrationConnectionUsage(cSvc.integrationConUsageRef, service.key);
                                }
                            }
                            // If anything in the loop throws, commit stays false, the finally
                            // block ends the transaction without commit, and the exception does
                            // not propagate out of this method.
                            commit = true;
                        }
                        catch
                        {
                        }
                        finally
                        {
                            csMgr.Cntx.EndTransaction(commit);
                        }
                    }
                    else
                    {
                        // A failed POST stops everything. Registries handled before it keep both
                        // their CentraSite assets and their committed ExternalID values.
                        Utility.LogError(CommonUtils.GetCurrentMethodName() + Utility.GetErrorMessage(result), "","");
                        throw new AlfaSolutionException(ExtensionsTr.Translate("The technical service could not be synchronized."));
                    }
                }
            }

            return createServicesRef;
        }

        /// <summary>
        /// This is called only inside the transaction opened by CreateServicesInCentraSite. It
        /// records the CentraSite key on the usage instance that links the service to its
        /// repository.
        /// </summary>
        private void UpdateIntegrationConnectionUsage(AlfaReference usageRef, string externalID)
        {
            AlfaInstance oUsageInst = csMgr.Cntx.GetInstanceForUpdate(usageRef);
            oUsageInst.PutValue("ExternalID", externalID);
        }

        /// <summary>
        /// Get the new AlfaDataSet from the centraSite service data
        /// </summary>
        /// <param name="lstServices"></param>
        /// <param name="ds"></param>
        /// <returns></returns>
        public AlfaDataSet ReadResponse(List<csService> lstServices, AlfaDataSet ds)
        {
            // Columns are built only for an empty data set, so the same data set can be filled
            // again by later calls.
            if (ds.Columns.Count == 0)
                ServiceDataSet.ConstructDataSet(csMgr.Cntx, ds);

            // The Organization column gets its translated header on every call, whether or not the
            // columns were just built.
            ds.Info.CreateColInfo(ExtensionsTr.Tr(ServiceDataSetColumn.Organization.Header), ds.GetColIndex("Organization"));

            // Rows are added to whatever ds already holds, which allows results from several
            // registries to be merged.
            ReadService(lstServices, ds);

            return ds;
        }

        /// <summary>
        /// Read the CS Services from the response and update the AlfaDataset
        /// </summary>
        /// <param name="lstServices">CentraSite services</param>
        /// <param name="ds">Briritor dataSet</param>
        private void ReadService(List<csService> lstServices, AlfaDataSet ds)
        {
            // Null or empty input leaves ds unchanged and does not touch csMgr.temp.
            if (lstServices == null || lstServices.Count <= 0)
            {
                return;
            }
            // csMgr.temp collects every service read across calls. The first call adopts the given
            // list itself rather than a copy.
            if (csMgr.temp != null)
                csMgr.temp.AddRange(lstServices);
            else
                csMgr.temp = lstServices;
            // To build master/slave relationship of service
            foreach (csService service in lstServices)
            {
                // First pass: master-repository rows and unlinked services become top-level rows.
                // A master whose Briritor reference is already in the set gets a new row, and the
                // existing row is nested under it.
                if (service.IsMasterRepository || AlfaReference.IsNullOrEmpty(service.AlfaRef))
                {
                    // Suppose ds already has a row for reference R from an earlier call and this
                    // master service also has R. A new row is added for the master, the old row is
                    // nested under it, and the normal top-level add is skipped.
                    if (service.IsMasterRepository && !AlfaReference.IsNullOrEmpty(service.AlfaRef))
                    {
                        AlfaDataSetRow oldRow = ds.Rows.FindRowByReference(service.AlfaRef);
                        if (oldRow != null)
                        {
                            AlfaDataSetRow row = ds.AddEmptyRow();
                            FillDataSet(ds, row, service);
                            row.AddRow(oldRow, true);
                            continue;
                        }
                    }
                    AlfaDataSetRow newRow = ds.AddEmptyRow();
                    FillDataSet(ds, newRow, service);
                }
            }
            // Second pass: a linked non-master service becomes a sub-row of the row that carries
            // the same reference. With master M and non-master S both on R, the first pass adds
            // M's row and this pass adds S under it, whatever their order in the list. With no
            // such row, S becomes a top-level row.
            foreach (csService service in lstServices)
            {
                if (!service.IsMasterRepository && !AlfaReference.IsNullOrEmpty(service.AlfaRef))
                {
                    AlfaDataSetRow oldRow = ds.Rows.FindRowByReference(service.AlfaRef);
                    if (oldRow != null)
                    {
                        AlfaDataSetRow newRow = oldRow.CreateSubRow();
                        FillDataSet(ds, newRow, service);
                    }
                    else
                    {
                        AlfaDataSetRow newRow = ds.AddEmptyRow();
                        FillDataSet(ds, newRow, service);
                    }
                }
            }
        }
        /// <summary>
        /// FillDataSet writes one row from a service. It also sets the row's Reference, which the
        /// second pass of ReadService looks up.
        /// </summary>
        private void FillDataSet(AlfaDataSet ds, AlfaDataSetRow row, csService service)
        {
            string AlfaGUID = null;
            row.Category = "OpenInSR";
            // The stereotype is mapped through the current aConnection, not through the connection
            // the service was read from.
            string stereotype = csMgr._csConfig.aConnection.AssetTypeMappings.getBriritorStereotype(service.assetType);//Map Stereotype
            row.Values[ds.GetColIndex("Stereotype")].Set(service.assetType);
            row.Values[ds.GetColIndex("aStereotype")].Set(stereotype);
            // Parse guid from attributes
            if (service?.attributes?.Count > 0)
            {
                // Get all guids
                service.attributes.ForEach(attribute =>
                {
                    // The GUID attribute name is compared case-insensitively, and its first value
                    // is used. If several attributes match, the last one processed sets the Guid
                    // column.
                    if (string.Equals(attribute.name, "BRIRITOR_GUID", StringComparison.OrdinalIgnoreCase))
                    {
                        AlfaGUID = attribute.value.FirstOrDefault();
                        row.Values[ds.GetColIndex("Guid")].Set(AlfaGUID);
                    }
                });
            }
            // Get translations
            AlfaValue tName = GetValueForProperties(service.name);
            // Name uses the UI, primary and any-language fallback, with translations for every
            // Briritor language.
            row.Values[ds.GetColIndex("Name")].Set(tName);
            row.Values[ds.GetColIndex("SR_ServiceKey")].Set(service.key);
            row.Values[ds.GetColIndex("CREATION_DATE")].Set(service.createdDate);
            row.Values[ds.GetColIndex("LAST_UPDATE")].Set(service.modifiedDate);
            if (service.desc != null)//can be null
            {
                tName = GetValueForProperties(service.desc);
                row.Values[ds.GetColIndex("Description")].Set(tName);
            }
            if (service.lifeCycleState != null && service.lifeCycleState.name != null)//can be null
            {
                tName = GetBriritorCultureFromCentraSite(service.lifeCycleState.name);
                row.Values[ds.GetColIndex("Status")].Set(tName);
            }
            if (service.submittingOrganization != null)//can be null
            {
                tName = GetValueForProperties(service.submittingOrganization.name);
                row.Values[ds.GetColIndex("Organization")].Set(tName);
            }
            if (!string.IsNullOrWhiteSpace(service.serviceNamespace))
            {
                row.Values[ds.GetColIndex("Namespace")].Set(service.serviceNamespace);
            }
            row.Values[ds.GetColIndex("Version")].Set(service.displayVersion);//can be null
            if (!string.IsNullOrWhiteSpace(service.submittingOrganization?.key))
            {
                row.Values[ds.GetColIndex("OrganizationKey")].Set(service.submittingOrganization.key);
            }
            // The owner shows only the first name value, and the null-conditional chain leaves the
            // cell empty when any part is missing.
            row.Values[ds.GetColIndex("Owner")].Set(service?.owner?.name?.value[0]?.value);//can be null
            row.Values[ds.GetColIndex("DBConnection")].Set(service.databaseConnectionName);
            // The reference is built from the databaseConnection value that AddDBConnectionInfo
            // attached.
            row.Values[ds.GetColIndex("DBConnRef")].Set(new AlfaReference(service.databaseConnection));
            row.Tag = AlfaExtensions.None;
            // Only services linked to Briritor get a row reference, a usage reference, the master
            // flag and colors. Unlinked rows keep default styling.
            if (!AlfaReference.IsNullOrEmpty(service.AlfaRef))
            {
                row.Reference = service.AlfaRef;
                row.Values[ds.GetColIndex("ICURef")].Set(new AlfaReference(service.usageRef));
                row.Values[ds.GetColIndex("IsMasterRepositoryRecord")].Set(service.IsMasterRepository);
                // Below information will be used as the data row's information
                AlfaInstance aConnection = csMgr.Cntx.GetInstance(new AlfaReference(service.databaseConnection));
                // Foreground and background colors are HTML color strings read from the database
                // connection instance. The foreground color is then set a second time from the
                // same property.
                row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.ColorTranslator.FromHtml(aConnection.GetStrValue("ForeColor").ToString()), System.Drawing.ColorTranslator.FromHtml(aConnection.GetStrValue("Color").ToString()));
                row.RowInfo.FgColor = System.Drawing.ColorTranslator.FromHtml(aConnection.GetStrValue("ForeColor").ToString());
            }
        }

        /// <summary>
        /// The result has one entry per reference, in the same order. An entry is null when
        /// WriteService found no name in any supported language.
        /// </summary>
        private List<csService> WriteRequest(AlfaRefArray lstAlfaRefs, AlfaReference dbConnection, List<System.Globalization.CultureInfo> csLangs)
        {
            List<csService> oServices = new List<csService>();
            if (lstAlfaRefs != null)
            {
                for (int i = 0; i < lstAlfaRefs.Count; i++)
                {
                    oServices.Add(WriteService(lstAlfaRefs[i], dbConnection, csLangs));
                }
            }
            return oServices;
        }

        /// <summary>
        /// WriteService builds the create payload for one Briritor service. It throws when a
        /// required link or mapping is missing.
        /// </summary>
        private csService WriteService(AlfaReference servRef, AlfaReference dbConnection, List<System.Globalization.CultureInfo> csLangs)
        {
            csService csService = new csService();
            AlfaInstance currService = csMgr.Cntx.GetInstance(servRef);
            // A service whose name has no value in any shared language returns null, and nothing
            // more is read for it.
            csInternationalString oSvcName = ReadBriritorValue("Name", currService, csLangs);
            if (oSvcName == null)
            {
                return null;
            }
            csService.name = oSvcName;
            //Briritor guid is taken as client ID, so it's unique
            string sBriritorGUID = currService.Guid;
            // The Briritor GUID becomes clientId. CreateServicesInCentraSite uses it to match
            // create results back to requests.
            csService.clientId = sBriritorGUID;

            string sStereotype = currService.GetStrValue("Stereotype").ToString();
            AssetTypeMapping atMap = null;
            // The first CentraSite_DBConnection usage decides the target registry and overrides
            // the dbConnection argument. A service with no such usage throws.
            IntegrationConnectionUsageArray oConnectionUsagesArray = IntegrationConnectionManager.GetObjectConnections(csMgr.Cntx, servRef, "CentraSite_DBConnection");
            if (oConnectionUsagesArray.Count > 0)
            {
                dbConnection = oConnectionUsagesArray[0].Connection;
                csService.integrationConUsageRef = oConnectionUsagesArray[0].Reference;
            }
            else
            {
                throw new AlfaDataGetterException(ExtensionsTr.Translate("Define a master repository."));
            }

            AlfaInstance centraSiteDBRegInst = csMgr.Cntx.GetInstance(new AlfaReference(dbConnection));
            // The Connection property of the repository instance names the configured connection.
            // That connection's asset type mapping must give a non-blank CentraSite asset type.
            csService.ServiceRegistry = centraSiteDBRegInst.GetStrValue("Connection").ToString();
            var connection = csMgr._csConfig.getConnection(csService.ServiceRegistry);
            atMap = connection.AssetTypeMappings.getAssetTypeMappingByAlfaStereotype(sStereotype);
            if (atMap == null || string.IsNullOrWhiteSpace(atMap.CentraSiteAssetType))
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("Define a valid asset type mapping in the XML element 'CentraSiteAttribute' in the XML object 'CentraSiteManager'."));
            }
            csService.assetType = atMap.CentraSiteAssetType;

            csService.version = currService.GetStrValue("Version").ToString();
            csService.state = currService.GetStrValue("Status").ToString();

            csService.desc = ReadBriritorValue("Description", currService, csLangs);

            csService.serviceNamespace = currService.GetStrValue("TargetNamespace").ToString();

            //Organization
            AlfaReference orgRef = Utility.GetServiceOrgaOwner(servRef, csMgr._csConfig, csMgr.Cntx);

            // The organization part is optional. When a responsible organization exists, it must
            // already be linked to CentraSite through a usage instance, otherwise the method
            // throws.
            if (orgRef != null)
            {
                AlfaInstance orgInst = csMgr.Cntx.GetInstance(orgRef);

                IntegrationConnectionUsageArray orgConnectionUsagesArray = DBQuery.GetExistingObject(csMgr.Cntx, new List<string> { orgRef.ToString() });
                if (orgConnectionUsagesArray.Count < 1)
                {
                    throw new AlfaSolutionException(ExtensionsTr.Translate("You must define a valid organization mapping in the XML element 'OrganizationMapping' in the XML object 'CentraSiteManager'."));
                }
                
                List<csOrganization> lstOrgs = new List<csOrganization>();
                List<AlfaInstance> lstOrgsIns = new List<AlfaInstance>();
                lstOrgsIns.Add(orgInst);
                // WriteOrganization is reused for a single instance, so ElementAt(0) is its only
                // result. The key then comes from the first usage's ExternalID.
                csOrganization csOrg = WriteOrganization(lstOrgsIns, csLangs).ElementAt(0);
                //get the key from the TPanelCmpIntegrationConnectionUsage and update for this 
                csOrg.key = orgConnectionUsagesArray[0].ExternalID;

                csService.submittingOrganization = csOrg;
            }

            //Owner
            AlfaReference oOwnerRef = Utility.GetServicePersonOwner(servRef, csMgr._csConfig, csMgr.Cntx);
            // The owner follows the same rules as the organization. It is optional, but when
            // present it must already have a CentraSite key.
            if (oOwnerRef != null)
            {
                AlfaInstance userInst = csMgr.Cntx.GetInstance(oOwnerRef);

                IntegrationConnectionUsageArray oOwnerConnectionUsagesArray = DBQuery.GetExistingObject(csMgr.Cntx, new List<string> { oOwnerRef.ToString() });
                if (oOwnerConnectionUsagesArray.Count < 1)
                {
                    throw new AlfaSolutionException(ExtensionsTr.Translate("You must define a valid user mapping in the XML element UserMapping in the XML object CentraSiteManager."));
                }

                List<csUser> csUserList = new List<csUser>();
                List<AlfaInstance> lstUserInst = new List<AlfaInstance>();
                lstUserInst.Add(userInst);
                csUser csUserValue = WriteUser(lstUserInst, csLangs).ElementAt(0);

                //get the key from the TPanelCmpIntegrationConnectionUsage and update for this 
                csUserValue.key = oOwnerConnectionUsagesArray[0].ExternalID;

                csService.owner = csUserValue;
            }

            // Include Briritor as information information added under the "Provided by/with tools attribute"
            csService.product = "Briritor";

            // The API maturity status is sent only when the connection configures one. Otherwise
            // CentraSite gets no value for it.
            if (!string.IsNullOrWhiteSpace(connection.CentraSiteApiMaturityStatus))
            {
                csService.apiMaturityStatus = connection.CentraSiteApiMaturityStatus;
            }

            List<Data.Attribute> attributes = new List<Data.Attribute>();
            // Create new attribute - Briritor guid
            Data.Attribute alfaGUIDAttr = new Data.Attribute();
            alfaGUIDAttr.name = "BRIRITOR_GUID";
            alfaGUIDAttr.value = new List<string>() { sBriritorGUID };
            attributes.Add(alfaGUIDAttr);
            // The BRIRITOR_GUID attribute is always sent first. Each mapped attribute is sent even
            // when all of its values are blank and have been filtered out.
            if (atMap.AttributeMapping != null)
            {
                foreach (AttributeMapping attrMap in atMap.AttributeMapping)
                {
                    Data.Attribute curCSAttr = new Data.Attribute();
                    curCSAttr.name = attrMap.CentraSiteAttributeWithNamespace;
                    curCSAttr.value = new List<string>();
                    // GetSimpleAttributeValues turns the Briritor property value into a list of
                    // strings, and blank entries are then dropped.
                    List<string> lstValue = Utility.GetSimpleAttributeValues(currService.GetValue(attrMap.BriritorProperty));
                    foreach (String sAttrValue in lstValue)
                    {
                        if (!string.IsNullOrWhiteSpace(sAttrValue))
                        {
                            curCSAttr.value.Add(sAttrValue);
                        }
                    }
                    attributes.Add(curCSAttr);
                }
            }
            csService.attributes = attributes;
            return csService;
        }

        #endregion

        #region Service Updation method in CS
        /// <summary>
        /// Null or empty input gives an empty service list. UpdateService then sends nothing and
        /// returns 0.
        /// </summary>
        private csServices WriteUpdateRequest(AlfaRefArray servRefs)
        {
            csServices oResult = new csServices();
            oResult.service = new List<csService>();
            if (servRefs == null || servRefs.Count <= 0)
            {
                return oResult;
            }
            for (int i = 0; i < servRefs.Count; i++)
            {
                oResult.service.Add(WriteUpdateService(servRefs[i]));
            }
            return oResult;
        }
        private csService WriteUpdateService(AlfaReference servRef)
        {
            csService csService = new csService();

            AlfaInstance currService = csMgr.Cntx.GetInstance(servRef);
            csService.AlfaRef = servRef;

            // The repository instance comes from the current aConnection, so every service in one
            // WriteUpdateRequest call gets the same ServiceRegistry.
            AlfaInstance centraSiteDBRegInst = csMgr.Cntx.GetInstance(new AlfaReference(csMgr._csConfig.aConnection.csDBCon.REFSTR));

            string sStereotype = currService.GetStrValue("Stereotype").ToString();
            csService.ServiceRegistry = centraSiteDBRegInst.GetStrValue("Connection").ToString();
            AssetTypeMapping atMap = csMgr._csConfig.aConnection.AssetTypeMappings.getAssetTypeMappingByAlfaStereotype(sStereotype);

            csService.assetType = atMap.CentraSiteAssetType;
            // Terminating mappings look up the CentraSite key by GUID in aGuid_csKey, set the
            // configured terminating status and replace the description. A GUID with no key throws
            // and stops the whole request.
            if(atMap.TerminatePrehandOverAssetsInCentraSite)
            {
                string key = string.Empty;
                if(csMgr.aGuid_csKey.TryGetValue(currService.Guid,out key))
                {
                    csService.key = key;
                    csService.state = atMap.TerminatingCentraSiteStatus;
                    var desc = new csInternationalString();
                    desc.value = new List<csValue>();
                    var csValue = new csValue();
                    csValue.value = "Service has been terminated after being incorporated into the planning and governance process in Briritor";
                    desc.value.Add(csValue);

                    csService.desc = desc;
                }
                else
                {
                    throw new AlfaSolutionException(ExtensionsTr.Translate("Unable to terminate the service in CentraSite"));
                }
            }
            else
            {
                // Otherwise the key comes from aRef_csKey by reference, and the update carries
                // only the BRIRITOR_GUID attribute, typed xs:string.
                csService.key = csMgr.aRef_csKey[servRef];
                Data.Attribute alfaGUIDAttr = new Data.Attribute();
                alfaGUIDAttr.name = "BRIRITOR_GUID";
                alfaGUIDAttr.value = new List<string>() { currService.Guid };
                alfaGUIDAttr.type = "xs:string";
                csService.attributes = new List<Data.Attribute>() { alfaGUIDAttr };
            }
            return csService;
        }
        #endregion

        #region Organization Update Read & Write
        /// <summary>
        /// Synchronize existing organizations in CentraSite.
        /// </summary>
        /// <returns></returns>
        private List<csOrganization> SyncExOrgsFromCSToAlfa()
        {
            // The result is null when CentraSite has no organizations or when all of them are
            // already linked. SyncAndPushOrgsFromCSToAlfa checks for null before creating.
            List<csOrganization> orgsNotInAlfa = null;
            csHTTPClient csClient = new csHTTPClient(csMgr._csConfig);
            csClient.method = "GET";
            csClient.pageSize = csMgr._csConfig.aConnection.DefaultPageSize;
            // The attribute wildcard is part of the URL here, because this request has no query
            // string collection.
            csClient.resourceURL = string.Format("api/organizations?attributeName=*");//To fetch all Briritor attributes irrespective of the mapping
            csClient.payLoad = string.Empty;

            //first get only orgs from central site
            List<HttpResponseMessage> responses = Utility.GetHttpClientResponses(csClient);
            List<csOrganization> orgs = new List<csOrganization>();
            foreach (HttpResponseMessage response in responses)
            {
                // Each page is read synchronously and stripped of characters invalid in XML, like
                // the service reads.
                string result = response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars();
                if (response.IsSuccessStatusCode)
                {
                    List<csOrganization> results0 = JsonUtils.DeserializeObject<List<csOrganization>>(result);
                    if (results0 != null)
                    {
                        orgs.AddRange(results0);
                    }
                }
                else
                {
                    Utility.LogError(CommonUtils.GetCurrentMethodName() + Utility.GetErrorMessage(result), "","");
                    throw new AlfaSolutionException(response.ReasonPhrase + ":" + ExtensionsTr.Translate("Organizations cannot currently be fetched from CentraSite."));
                }
            }
            // UpdateExOrganizationsInBriritor removes already-linked organizations from orgs. This
            // is why the count is checked again before matching the rest.
            if (orgs.Count > 0)
            {
                //get organizations from cs and sync it with Briritor
                UpdateExOrganizationsInBriritor(orgs);

                if (orgs.Count > 0)
                {
                    orgsNotInAlfa = UpdateOrganizationsInBriritor(orgs);
                }
            }

            return orgsNotInAlfa;
        }

        /// <summary>
        /// search in the listed customizable attributes
        /// sync cs maintained info with briritor
        /// </summary>
        /// <param name="LstOrgs"></param>
        private void UpdateExOrganizationsInBriritor(List<csOrganization> LstOrgs)
        {
            OrganizationMapping orgMap = csMgr._csConfig.aConnection.OrganizationMapping;
            if (orgMap == null)
            {
                throw new AlfaSolutionException(AlfaCSConstants.EMSG_OrgMap.Tr());
            }
            // At least one identifier mapping is required before any organization is touched.
            List<AttributeMapping> lstIdentifiers = orgMap.FindIdentifierAttributeMapping();
            if (lstIdentifiers == null || lstIdentifiers.Count == 0)
            {
                throw new AlfaSolutionException(AlfaCSConstants.EMSG_OrgAtrrMap.Tr());
            }

            List<string> csOrgkeys = LstOrgs.Select(s => s.key).ToList();
            // Usage instances are looked up for the fetched keys under the current connection's
            // database connection name.
            IntegrationConnectionUsageArray orgIntegrationUsage = Utility.GetOrganizationsBySvcRIDInfo(csMgr._csConfig.aConnection.csDBCon.Name, csOrgkeys, csMgr);

            if (orgIntegrationUsage.Count > 0)
            {
                bool transaction = false;

                try
                {
                    csMgr.Cntx.StartTransaction();
                    for (int i = 0; i < orgIntegrationUsage.Count; i++)
                    {
                        // Usages with a blank ExternalID are skipped. Otherwise every mapped
                        // attribute is read from the organization by property name through
                        // reflection and written only when it is not null.
                        string cKey = orgIntegrationUsage[i].ExternalID;
                        // check access & reference validity
                        if (!string.IsNullOrWhiteSpace(cKey))
                        {
                            csOrganization org = LstOrgs.Where(s => s.key.Equals(cKey)).FirstOrDefault();
                            if (org != null)
                            {
                                AlfaInstance objInst = csMgr.Cntx.GetInstanceForUpdate(orgIntegrationUsage[i].Object);
                                foreach(var attMap in orgMap.AttributeMapping)
                                {
                                    object obj = ReflectionHelper.GetPropValue(org, attMap.CentraSiteAttribute);
                                    if (obj != null) UpdateInstance(objInst, attMap.BriritorProperty, obj);
                                }
                                
                                // The counter is increased per updated organization, inside the
                                // transaction. A later rollback does not decrease it.
                                synRes.SynOrgCount += 1;
                            }
                        }
                    }

                    transaction = true;
                }
                catch (Exception ex)
                {
                    // The exception is replaced by one that carries all the combined messages, and
                    // the finally block rolls back.
                    throw new AlfaSolutionException(ex.GetCombinedMessageFromAllExceptions());
                }
                finally
                {
                    csMgr.Cntx.EndTransaction(transaction);
                }

                //Remove the identified organizations from list
                for (int i = 0; i < orgIntegrationUsage.Count; i++)
                {
                    // After the commit, every fetched organization whose key equals any usage's
                    // ExternalID is removed. This leaves only unlinked organizations for
                    // identifier matching.
                    LstOrgs.RemoveAll(s => s.key.Equals(orgIntegrationUsage[i].ExternalID));
                }
            }

        }

        /// <summary>
        /// IF there are any cs synced orgs, then get there relavent instances & update them in Briritor
        /// </summary>
        /// <param name="lstOrgs"></param>
        /// <returns></returns>
        /// <exception cref="AlfaSolutionException"></exception>
        private List<csOrganization> UpdateOrganizationsInBriritor(List<csOrganization> lstOrgs)
        {
            List<csOrganization> orgsNotInAlfa = new List<csOrganization>();
            
            OrganizationMapping orgMap = csMgr._csConfig.aConnection.OrganizationMapping;
            if (orgMap == null)
            {
                throw new AlfaSolutionException(AlfaCSConstants.EMSG_OrgMap.Tr());
            }
            // The Briritor candidates are the organizations under the configured parent with the
            // configured stereotype.
            AlfaDataSet orgData = Utility.GetAlfaOrganizationsInfo(orgMap.BriritorParentOrganization, orgMap.BriritorOrganizationStereotype, csMgr);

            List<AttributeMapping> lstIdentifiers = orgMap.FindIdentifierAttributeMapping();
            if (lstIdentifiers == null || lstIdentifiers.Count == 0)
            {
                throw new AlfaSolutionException(AlfaCSConstants.EMSG_OrgAtrrMap.Tr());
            }

            bool transaction = false;

            try
            {
                csMgr.Cntx.StartTransaction();

                foreach (csOrganization org in lstOrgs)
                {
                    // MapAttribute returns the index of the matching row in orgData, or a negative
                    // number when no identifier matches.
                    int iMatch = Utility.MapAttribute(lstIdentifiers, org, orgData, null);
                    if (iMatch >= 0)
                    {
                        string orgref = orgData.GetString(iMatch, "REFSTR");
                        AlfaInstance objInst = csMgr.Cntx.GetInstanceForUpdate(new AlfaReference(orgref));
                        // Check before update (if connection name exists, check whether is same in this registry)
                        if (!string.IsNullOrWhiteSpace(csMgr._csConfig.InstanceSeperatingOrgProperty) && 
                            !csMgr._csConfig.aConnection.InstanceSeperatingOrgPropertyValue.Equals(objInst.GetStrValue(csMgr._csConfig.InstanceSeperatingOrgProperty).ToString()))
                        {
                            // When a separating property is configured and the matched
                            // organization's value differs from this connection's value, the match
                            // is rejected and the organization is treated as missing. It then
                            // becomes a creation candidate.
                            orgsNotInAlfa.Add(org);
                            continue;
                        }
                        //create a new instance of the relation class TPanelCmpIntegrationConnectionUsage and update cs key and version
                        var objUsageInst = IntegrationConnectionManager.CreateUsageInstance(csMgr.Cntx, objInst.Reference, new AlfaReference(csMgr._csConfig.aConnection.csDBCon.REFSTR), "", false);
                        objUsageInst.PutValue("ExternalID", org.key);

                        foreach(var attMap in orgMap.AttributeMapping)
                        {
                            object obj = ReflectionHelper.GetPropValue(org, attMap.CentraSiteAttribute);
                            if (obj != null) UpdateInstance(objInst, attMap.BriritorProperty, obj);
                        }

                        synRes.SynOrgCount += 1;
                    }
                    else
                    {//organization has to be created in Briritor
                        // Unmatched organizations are returned to the caller, which may create
                        // them as OrgaUnit instances.
                        orgsNotInAlfa.Add(org);
                    }
                }

                transaction = true;

            }
            catch (Exception ex)
            {
                throw new AlfaSolutionException(ex.GetCombinedMessageFromAllExceptions());
            }
            finally
            {
                csMgr.Cntx.EndTransaction(transaction);
            }

            return orgsNotInAlfa;
        }

        /// <summary>
        /// Take care of provider org unit 
        /// </summary>
        /// <param name="orgInsts"></param>
        /// <returns></returns>
        private List<csOrganization> WriteOrganization(List<AlfaInstance> orgInsts, List<System.Globalization.CultureInfo> csLangs)
        {
            // Each organization gets its name, description and GUID, plus its responsible user's
            // CentraSite key when one is found. Name and description are null when no
            // shared-language value exists.
            List<csOrganization> oResult = new List<csOrganization>();

            foreach (AlfaInstance orgInst in orgInsts)
            {
                csOrganization org = new csOrganization();
                org.name = ReadBriritorValue("Name", orgInst, csLangs);
                org.desc = ReadBriritorValue("Description", orgInst, csLangs);
                org.clientId = orgInst.Guid;
                //provider user can be of any className, as the integration conn usage is tied to the user reference associated with the org
                var respUserRef = Utility.GetAlfaOrgResUserCentraSiteKey(orgInst.Reference.ToString(), csMgr.Cntx);
                if (respUserRef != null)
                {
                    csUser user = new csUser();
                    user.key = respUserRef;
                    org.owner = user;
                }

                string sBriritorGUID = orgInst.Guid;
                var attributes = new List<Data.Attribute>();
                // Create new attribute - Briritor guid
                Data.Attribute alfaGUIDAttr = new Data.Attribute();
                alfaGUIDAttr.name = "BRIRITOR_GUID";
                alfaGUIDAttr.value = new List<string>() { sBriritorGUID };
                attributes.Add(alfaGUIDAttr);
                org.attributes = attributes;
                oResult.Add(org);
            }

            return oResult;
        }

        private void CreateOrgaUnits(List<csOrganization> orgs)
        {
            // All organizations are created in one transaction. One failure rolls back every
            // creation and its usage instance.
            OrganizationMapping orgMap = csMgr._csConfig.aConnection.OrganizationMapping;
            if (orgMap == null)
            {
                throw new AlfaSolutionException(AlfaCSConstants.EMSG_OrgMap.Tr());
            }

            List<AttributeMapping> lstAttMap = orgMap.AttributeMapping;

            bool transaction = false;

            try
            {
                csMgr.Cntx.StartTransaction();

                foreach (csOrganization org in orgs)
                {

                    // Created OrgaUnit instances are filled from every attribute mapping,
                    // including the identifier mappings.
                    AlfaInstance newOrgInst = csMgr.Cntx.CreateInstance("OrgaUnit");
                    if (newOrgInst == null)
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("An object of the class OrgaUnit can not be created."));
                    }

                    try
                    {
                        //Identification attributes are also mapped for new org creation
                        foreach (AttributeMapping attMap in lstAttMap)
                        {
                            object obj = ReflectionHelper.GetPropValue(org, attMap.CentraSiteAttribute);
                            if (obj != null) UpdateInstance(newOrgInst, attMap.BriritorProperty, obj);
                        }

                        // An organization that maps to no Name is deleted again and skipped. It is
                        // not counted and gets no usage instance.
                        if (newOrgInst.GetValue("Name").Datum == null)
                        {
                            csMgr.Cntx.DeleteInstance(newOrgInst.Reference);
                            continue;
                        }

                        // The responsible user is the Briritor person linked to the CentraSite
                        // owner key. If there is none, the current Briritor user is used.
                        AlfaReference userRef = null;
                        //Responsible user should be of type person or user
                        if (org.owner != null)
                        {
                            userRef = Utility.GetAlfaPersonInfo(org.owner.key, csMgr.Cntx);
                            if (userRef != null)
                            {
                                csMgr.Cntx.AddRelation(newOrgInst.Reference, "ResponsibleUser", userRef);

                            }
                        }
                        if(userRef==null)
                        {
                            userRef = csMgr.Cntx.GetCurrentUser().Reference;
                            csMgr.Cntx.AddRelation(newOrgInst.Reference, "ResponsibleUser", userRef);
                        }

                        // Each new organization is placed under the configured parent and gets the
                        // configured stereotype, plus this connection's separating value when a
                        // separating property is set.
                        csMgr.Cntx.AddRelation(newOrgInst.Reference, "BelongsTo", orgMap.BriritorParentOrganizationRef);
                        newOrgInst.PutValue("Stereotype", orgMap.BriritorOrganizationStereotype);

                        if (csMgr._csConfig.InstanceSeperatingOrgProperty != null)
                        {
                            newOrgInst.PutValue(csMgr._csConfig.InstanceSeperatingOrgProperty, csMgr._csConfig.aConnection.InstanceSeperatingOrgPropertyValue);
                        }

                        // The counter is increased before the usage instance is created. A failure
                        // after this point still rolls back the instance but leaves the count
                        // raised.
                        synRes.CreatedOrgInBriritorCount += 1;

                        //create a new instance of the relation class TPanelCmpIntegrationConnectionUsage
                        var objUsageInst = IntegrationConnectionManager.CreateUsageInstance(csMgr.Cntx, newOrgInst.Reference, new AlfaReference(csMgr._csConfig.aConnection.csDBCon.REFSTR), "", false);
                        objUsageInst.PutValue("ExternalID", org.key);
                    }
                    catch (Exception ex)
                    {
                        // The inner failure is wrapped with the organization's first name value.
                        // The outer catch then wraps it again with that message.
                        throw new AlfaSolutionException(org.name.value[0].value + " - " + ex.Message);
                    }
                }
                transaction = true;
            }
            catch (Exception ex)
            {
                throw new AlfaSolutionException(ex.Message);
            }
            finally
            {
                csMgr.Cntx.EndTransaction(transaction);
            }
        }
        #endregion

        #region User Update Write & Read
        /// <summary>
        /// The POST goes to the current connection. The returned list holds one entry per user, and
        /// entries without an error are successes.
        /// </summary>
        private List<csUser> CreateUsersInCentraSite(List<csUser> createUsers)
        {
            //Need the body of the request to be in the format "application/json".
            csHTTPClient csClient = new csHTTPClient(csMgr._csConfig);
            List<csUser> errorUsers = new List<csUser>();

            //create a post request & return the response from centraSite
            csClient.method = "POST";
            csClient.resourceURL = string.Format("api/users");
            csClient.payLoad = JsonUtils.SerializeObject(createUsers);
            var response = Utility.GetHttpClientResponse(csClient);
            string result = response.Content.ReadAsStringAsync().Result;
            if (response.IsSuccessStatusCode)
            {
                errorUsers = JsonUtils.DeserializeObject<List<csUser>>(result);
                if (errorUsers.Count > 0)
                {
                    bool commit = false;
                    try
                    {
                        csMgr.Cntx.StartTransaction();
                        foreach (csUser oUser in errorUsers)
                        {
                            if (oUser.error == null)
                            {
                                string sUserGUID = oUser.clientId;
                                // Each created user is found in Briritor by its GUID, sent as
                                // clientId. A missing Person throws and rolls back all usage
                                // instances, while the users already exist in CentraSite.
                                AlfaReference aRef = Utility.FindReferenceByGuid(sUserGUID, "Person", csMgr.Cntx);
                                if (aRef == null)
                                {
                                    FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + "Cannot find INSTGUID for class Person: " + sUserGUID, csMgr.Cntx.LogWriter, AlfaLogEntryType.ERROR);
                                    throw new AlfaSolutionException(ExtensionsTr.Translate("Cannot find INSTGUID for class Person: ") + sUserGUID);
                                }
                                //create a new instance of the relation class TPanelCmpIntegrationConnectionUsage
                                var objUsageInst = IntegrationConnectionManager.CreateUsageInstance(csMgr.Cntx, aRef, new AlfaReference(csMgr._csConfig.aConnection.csDBCon.REFSTR), "", false);
                                objUsageInst.PutValue("ExternalID", oUser.key);
                                // Only users that CentraSite accepted and that were linked in
                                // Briritor are counted.
                                synRes.CreatedUserInCentraSiteCount += 1;
                            }
                        }
                        commit = true;
                    }
                    finally
                    {
                        csMgr.Cntx.EndTransaction(commit);
                    }
                }

                //This cscount will be shown in the synchronize dialog, thus a better info is conveyed to users.
                List<csUser> oErrorUsers = errorUsers.Where(u => u.error != null).Select(u => u).ToList();
                if (oErrorUsers != null && oErrorUsers.Count > 0)
                {
                    string msg = string.Format(ExtensionsTr.Translate("An error occurred while creating {0} user(s) in CentraSite: "), oErrorUsers.Count);
                    foreach(var failedUser in oErrorUsers)
                    {
                        msg += failedUser.clientId + " - " + failedUser.error.message + ";";
                    }
                    FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + msg, csMgr.Cntx.LogWriter, AlfaLogEntryType.ERROR);
                }
            }
            else
            {
                FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + Utility.GetErrorMessage(result), csMgr.Cntx.LogWriter, AlfaLogEntryType.ERROR); ;
                throw new AlfaSolutionException(ExtensionsTr.Translate("An error occurred while creating user(s) in CentraSite."));
            }
            // The full response list is returned, including successes, although the shown caller
            // ignores it.
            return errorUsers;
        }

        private List<csUser> SyncExUsersFromCSToAlfa()
        {
            // The flow mirrors the organization sync: page through users, update the linked ones,
            // then match the rest.
            List<csUser> usersNotInAlfa = null;
            csHTTPClient csClient = new csHTTPClient(csMgr._csConfig);
            csClient.method = "GET";
            csClient.pageSize = csMgr._csConfig.aConnection.DefaultPageSize;
            csClient.resourceURL = string.Format("api/users?attributeName=*");//To fetch all Briritor attributes irrespective of the mapping
            csClient.payLoad = string.Empty;
            //get all users in central site
            List<HttpResponseMessage> responses = Utility.GetHttpClientResponses(csClient);
            List<csUser> users = new List<csUser>();
            foreach (HttpResponseMessage response in responses)
            {
                string result = response.Content.ReadAsStringAsync().Result.RemoveInvalidXmlChars();
                if (response.IsSuccessStatusCode)
                {
                    List<csUser> results0 = JsonUtils.DeserializeObject<List<csUser>>(result);
                    if (results0 != null)
                    {
                        users.AddRange(results0);
                    }
                }
                else
                {
                    Utility.LogError(CommonUtils.GetCurrentMethodName() + Utility.GetErrorMessage(result), csMgr.Cntx);
                    throw new AlfaSolutionException(response.ReasonPhrase + ":" + ExtensionsTr.Translate("Users cannot be fetched currently from CentraSite."));
                }
            }
            if (users.Count > 0)
            {
                //get users from cs and sync it with briritor
                UpdateExUsersInBriritor(users);

                if (users.Count > 0)
                {
                    usersNotInAlfa = UpdateUsersInBriritor(users);
                }
            }

            return usersNotInAlfa;
        }
        private void UpdateExUsersInBriritor(List<csUser> LstUsers)
        {
            UserMapping oUserMap = csMgr._csConfig.aConnection.UserMapping;
            if (oUserMap == null)
            {
                throw new AlfaSolutionException(AlfaCSConstants.EMSG_UserMap.Tr());
            }
            List<AttributeMapping> lstIdentifiers = oUserMap.FindIdentifierAttributeMapping();
            if (lstIdentifiers == null || lstIdentifiers.Count == 0)
            {
                throw new AlfaSolutionException(AlfaCSConstants.EMSG_UserAtrrMap.Tr());
            }

            // Usages are looked up by CentraSite key alone, without a connection name, unlike the
            // organization lookup.
            IntegrationConnectionUsageArray userIntegrationUsage = Utility.GetUsersBySvcRIDInfo(LstUsers.Select(s => s.key).ToList(), csMgr.Cntx);


            if (userIntegrationUsage.Count > 0)
            {
                bool transaction = false;

                try
                {
                    csMgr.Cntx.StartTransaction();

                    for (int i = 0; i < userIntegrationUsage.Count; i++)
                    {
                        string cKey = userIntegrationUsage[i].ExternalID;
                        // check access & reference validity
                        if (!string.IsNullOrWhiteSpace(cKey))
                        {
                            csUser user = LstUsers.Where(s => s.key.Equals(cKey)).FirstOrDefault();
                            if (user != null)
                            {
                                AlfaInstance objInst = csMgr.Cntx.GetInstanceForUpdate(userIntegrationUsage[i].Object);
                                foreach (var attMap in oUserMap.AttributeMapping)
                                {
                                    // userId is never written to existing users, so their
                                    // USER_NAME is kept.
                                    if (attMap.CentraSiteAttribute.Equals("userId")) continue;
                                    object obj = ReflectionHelper.GetPropValue(user, attMap.CentraSiteAttribute);
                                    if (obj != null)
                                        UpdateInstance(objInst, attMap.BriritorProperty, obj);
                                }
                              
                                synRes.SynUserCount += 1;

                                // Only users that were actually updated are removed. Usages with a
                                // blank ExternalID leave their users in the list for identifier
                                // matching.
                                LstUsers.RemoveAll(s => cKey.Equals(s.key));
                            }
                        }
                    }

                    transaction = true;

                }
                catch (Exception ex)
                {
                    throw new AlfaSolutionException(ex.Message);
                }
                finally
                {
                    csMgr.Cntx.EndTransaction(transaction);
                }
            }
        }

        /// <summary>
        /// IF there are any cs synced users, then get there relavent instances & update them in briritor
        /// </summary>
        /// <param name="lstUsers"></param>
        /// <returns></returns>
        /// <exception cref="AlfaSolutionException"></exception>
        private List<csUser> UpdateUsersInBriritor(List<csUser> lstUsers)
        {
            List<csUser> usersNotInAlfa = new List<csUser>();

            // The candidates are Briritor users not yet synchronized with this database
            // connection.
            AlfaDataSet usersData = Utility.GetUnSyncAlfaUsersInfo(csMgr.Cntx, csMgr._csConfig.aConnection.csDBCon.Name);

            UserMapping oUserMAp = csMgr._csConfig.aConnection.UserMapping;
            if (oUserMAp == null)
            {
                throw new AlfaSolutionException(AlfaCSConstants.EMSG_UserMap.Tr());
            }
            List<AttributeMapping> lstIdentifiers = oUserMAp.FindIdentifierAttributeMapping();
            if (lstIdentifiers == null || lstIdentifiers.Count == 0)
            {
                throw new AlfaSolutionException(AlfaCSConstants.EMSG_UserAtrrMap.Tr());
            }

            bool transaction = false;

            try
            {
                csMgr.Cntx.StartTransaction();

                foreach (csUser user in lstUsers)
                {
                    // Unlike the organization matching, this call receives the configuration as
                    // well.
                    int iMatch = Utility.MapAttribute(lstIdentifiers, user, usersData, csMgr._csConfig);
                    if (iMatch >= 0)
                    {
                        string personref = usersData.GetString(iMatch, "REFSTR");                       
                        AlfaInstance objInst = csMgr.Cntx.GetInstanceForUpdate(new AlfaReference(personref));
                        //create a new instance of the relation class TPanelCmpIntegrationConnectionUsage
                        var objUsageInst = IntegrationConnectionManager.CreateUsageInstance(csMgr.Cntx, objInst.Reference, new AlfaReference(csMgr._csConfig.aConnection.csDBCon.REFSTR), "", false);
                        objUsageInst.PutValue("ExternalID", user.key);
                        foreach (var attMap in oUserMAp.AttributeMapping)
                        {
                            // userId is skipped as in UpdateExUsersInBriritor. The new usage
                            // instance is what links the matched Person to the CentraSite key.
                            if (attMap.CentraSiteAttribute.Equals("userId")) continue;
                            object obj = ReflectionHelper.GetPropValue(user, attMap.CentraSiteAttribute);
                            if (obj != null) 
                                UpdateInstance(objInst, attMap.BriritorProperty, obj);
                        }
                        synRes.SynUserCount += 1;
                    }
                    else
                    {
                        //user has to be created in Briritor
                        usersNotInAlfa.Add(user);
                    }
                }

                transaction = true;
            }
            catch (Exception ex)
            {
                throw new AlfaSolutionException(ex.Message);
            }
            finally
            {
                csMgr.Cntx.EndTransaction(transaction);
            }

            return usersNotInAlfa;
        }

        #region To the users in Briritor
        public SynRes SyncAndPushUsersFromAlfaToCS()
        {
            AlfaDataSet usersDs = null;
            UserMapping oUserMap = csMgr._csConfig.aConnection.UserMapping;
            // Users are pushed only when a filter property and filter values are configured.
            // Without them usersDs stays null and synRes returns unchanged.
            if (!string.IsNullOrWhiteSpace(oUserMap.BriritorUserSynchronization.UserFilterProperty) && oUserMap.BriritorUserSynchronization.UserFilterPropertyValues != null)
                usersDs = Utility.GetAlfaUserWithOrgSvcRIDInfo(csMgr.Cntx, csMgr._csConfig.aConnection.Name, oUserMap.BriritorUserSynchronization.MaxRecordCount,oUserMap.BriritorUserSynchronization.UserFilterPropertyTechName, oUserMap.BriritorUserSynchronization.UserFilterPropertyValues.Value);

            if (usersDs == null || usersDs.Count == 0)
            {
                return synRes;
            }

            // The shared languages are filled here if they are not cached yet. An empty result is
            // not rejected on this path.
            if (comLangs == null || comLangs.Count == 0)
            {
                comLangs = Utility.GetCommonSupportedLocales(csMgr._csConfig, csMgr.allLangs);
            }
           
            List<AlfaInstance> userInsts = new List<AlfaInstance>();
            // Each REFSTR row is loaded as a full instance before it is converted.
            for (int i = 0; i < usersDs.Count; i++)
            {
                string userref = usersDs.GetString(i, "REFSTR");
                AlfaInstance userInst = csMgr.Cntx.GetInstance(new AlfaReference(userref));
                userInsts.Add(userInst);
            }
            List<csUser> lstUsers = WriteUser(userInsts, comLangs);

            // CentraSite outcomes reach the caller only through synRes counters and the log.
            CreateUsersInCentraSite(lstUsers);

            return synRes;
        }

        private List<csUser> WriteUser(List<AlfaInstance> userInsts, List<System.Globalization.CultureInfo> csLangs)
        {
            List<csUser> oResult = new List<csUser>();

            foreach (AlfaInstance userInst in userInsts)
            {
                csUser user = new csUser();
                user.clientId = userInst.Guid;
                // A user already linked to CentraSite sends its existing key. Otherwise it has no
                // key and is identified by clientId.
                IntegrationConnectionUsageArray userConnectionUsages = DBQuery.GetExistingObject(csMgr.Cntx, new List<string> { userInst.Reference.ToString() });
                if (userConnectionUsages.Count > 0)
                {
                    user.key = userConnectionUsages[0].ExternalID;
                }
                csPersonName name = new csPersonName();
                // Name becomes lastName and FirstName becomes firstName, and USER_NAME becomes
                // userId.
                name.firstName = userInst.GetStrValue("FirstName").ToString();
                name.lastName = userInst.GetStrValue("Name").ToString();
                user.personName = name;
                user.userId = userInst.GetStrValue("USER_NAME").ToString();
                string email = userInst.GetStrValue("EMail").ToString();
                // An e-mail list is added only when an address exists. It then holds exactly one
                // entry.
                if (!string.IsNullOrEmpty(email))
                {
                    user.emailAddress = new List<csEmailAddress>();
                    csEmailAddress csEmail = new csEmailAddress();
                    csEmail.address = email;
                    user.emailAddress.Add(csEmail);
                }
                // The organization is resolved through OrgaUnitID. It gets a CentraSite key only
                // when it has a usage instance, and is sent without a key otherwise.
                string orgId = userInst.GetStrValue("OrgaUnitID").ToString();
                if (!string.IsNullOrEmpty(orgId))
                {
                    AlfaReference orgRef = Utility.GetPersonOrgaOwner(orgId, csMgr.Cntx);
                    if (orgRef != null)
                    {
                        AlfaInstance orgInst = csMgr.Cntx.GetInstance(orgRef);
                        List<csOrganization> lstOrgs = new List<csOrganization>();
                        List<AlfaInstance> lstOrgsIns = new List<AlfaInstance>();
                        lstOrgsIns.Add(orgInst);
                        csOrganization csOrg = WriteOrganization(lstOrgsIns, csLangs).ElementAt(0);
                        IntegrationConnectionUsageArray orgConnectionUsagesArray = DBQuery.GetExistingObject(csMgr.Cntx, new List<string> { orgRef.ToString() });
                        if (orgConnectionUsagesArray.Count > 0)
                        {
                            csOrg.key = orgConnectionUsagesArray[0].ExternalID;
                        }
                        user.organization = csOrg;
                    }
                }

                string sBriritorGUID = userInst.Guid;
                var attributes = new List<Data.Attribute>();
                // Create new attribute - Briritor guid
                Data.Attribute alfaGUIDAttr = new Data.Attribute();
                alfaGUIDAttr.name = "BRIRITOR_GUID";
                alfaGUIDAttr.value = new List<string>() { sBriritorGUID };
                attributes.Add(alfaGUIDAttr);
                user.attributes = attributes;
                oResult.Add(user);
            }
            return oResult;
        }
        #endregion

        /// <summary>
        /// Create the Persons in Briritor with the CS user information 
        /// </summary>
        /// <param name="csUser"></param>
        private void CreatePersons(List<csUser> csUser)
        {
            // All Persons are created in one transaction. A failure for one user rolls back every
            // Person and usage instance in the batch.
            UserMapping oUserMap = csMgr._csConfig.aConnection.UserMapping;
            if (oUserMap == null)
            {
                throw new AlfaSolutionException(AlfaCSConstants.EMSG_UserMap.Tr());
            }
          
            List<AttributeMapping> lstAttMap = oUserMap.AttributeMapping;

            bool transaction = false;

            try
            {
                //Identify whether default property-values for new users are present
                bool abPropertiesAvailable = false;
                // Default property values are optional. When present, they are applied to every
                // new Person.
                if (oUserMap.CentraSiteUserSynchronization.UserPropertyValues != null && oUserMap.CentraSiteUserSynchronization.UserPropertyValues.PropertyValue != null)
                {
                    abPropertiesAvailable = true;
                }

                csMgr.Cntx.StartTransaction();
                foreach (csUser user in csUser)
                {

                    AlfaInstance newUserInst = csMgr.Cntx.CreateInstance("Person");
                    if (newUserInst == null)
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("An object of the class Person can not be created."));
                    }

                    try
                    {
                        // TECH_NAME joins last and first name with a comma, so lastName L and
                        // firstName F give "L,F".
                        string temp = user.personName.lastName + "," + user.personName.firstName;
                        newUserInst.PutValue("TECH_NAME", temp);

                        //create a new instance of the relation class TPanelCmpIntegrationConnectionUsage
                        var objUsageInst = IntegrationConnectionManager.CreateUsageInstance(csMgr.Cntx, newUserInst.Reference, new AlfaReference(csMgr._csConfig.aConnection.csDBCon.REFSTR), "", false);
                        objUsageInst.PutValue("ExternalID", user.key);

                        //Identification attributes are also mapped for new users
                        foreach (AttributeMapping attMap in lstAttMap)
                        {
                            object obj = ReflectionHelper.GetPropValue(user, attMap.CentraSiteAttribute);
                            if (obj != null)
                            {
                                // userId goes to USER_NAME directly instead of through the
                                // configured Briritor property.
                                if (attMap.CentraSiteAttribute.Equals("userId"))
                                {
                                    newUserInst.PutValue("USER_NAME", user.userId);
                                }
                                else
                                {
                                    UpdateInstance(newUserInst, attMap.BriritorProperty, obj);
                                }
                            }
                        }
                        AlfaReference orgRef = null;
                        
                        // The organization is set only when the user's CentraSite organization key
                        // maps to a Briritor organization.
                        if (user.organization != null)
                        {
                            orgRef = Utility.GetAlfaOrgInfo(user.organization.key, csMgr.Cntx);
                            if (orgRef != null)
                            {
                                newUserInst.PutValue("OrgaUnitID", orgRef.ToString());
                            }   
                        }

                        // The defaults are written last, so they override any mapped attribute
                        // that uses the same property.
                        if (abPropertiesAvailable)
                        {
                            foreach (PropertyValue value in oUserMap.CentraSiteUserSynchronization.UserPropertyValues.PropertyValue)
                            {
                                newUserInst.PutValue(value.BriritorProperty, value.Value);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The failure is wrapped with the user's first name value, and the
                        // transaction is ended without commit in the finally block.
                        throw new AlfaSolutionException(user.name.value[0].value + " - " + ex.Message);
                    }
                }
                transaction = true;
                //This cscount will be shown in the synchronize dialog, thus a better info is conveyed to users.
                synRes.CreatedUserInBriritorCount = csUser.Count;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                csMgr.Cntx.EndTransaction(transaction);
            }
        }
        #endregion

        #region Common Converters
        /// <summary>
        /// The main text comes from the UI, primary or any-language fallback. When none is found,
        /// the value is returned with no text and no translations.
        /// </summary>
        public AlfaValue GetValueForProperties(csInternationalString ocsSrvc)
        {
            AlfaValue oSvrProperty = AlfaValue.MakeValue(AlfaValueType.Text);

            string sValue = GetValueBasedonLang(ocsSrvc);
            if (!string.IsNullOrWhiteSpace(sValue))
            {
                oSvrProperty.Set(sValue);
                // A translation is stored for each Briritor language that has an entry. The
                // primary language always gets one, using the main text when its own entry is
                // blank. For example, with primary de, UI en and only an en entry "Orders", de and
                // en both receive "Orders".
                csMgr.allLangs.ForEach(item =>
                {
                    var sTempValue = GetValueBasedonLang(item, ocsSrvc);
                    // We have to save the value if translation value is null too
                    // Assign primary translation if Missing translation
                    if (string.Equals(item.Name, csMgr.primaryLang.Name, StringComparison.OrdinalIgnoreCase) && string.IsNullOrWhiteSpace(sTempValue))
                    {
                        sTempValue = sValue;
                    }
                    if (sTempValue != null)
                    {
                        oSvrProperty.PutTranslation(sTempValue, item.LCID);
                    }
                });
            }
             
            return oSvrProperty;
        }
        /// <summary>
        /// Take this value based on pre-defined order (UI, Master, All langs)
        /// </summary>
        /// <param name="oIntString"></param>
        /// <returns></returns>
        private string GetValueBasedonLang(csInternationalString oIntString)
        {   
            // UI
            string sValue = GetValueBasedonLang(csMgr.currentUILang, oIntString);
            // Primary
            if (string.IsNullOrWhiteSpace(sValue))
            {
                // If the UI language gives nothing, the primary language is tried next.
                sValue = GetValueBasedonLang(csMgr.primaryLang, oIntString);
            }
            // All
            if (string.IsNullOrWhiteSpace(sValue))
            {
                // As a last resort, the first language in allLangs with a non-blank value wins.
                // Later languages do not replace it.
                csMgr.allLangs.ForEach(item =>
                {
                    if (string.IsNullOrWhiteSpace(sValue))
                    {
                        sValue = GetValueBasedonLang(item, oIntString);
                    }
                });
            }

            return sValue;
        }
        /// <summary>
        /// Give the primarily mapped language's values for given info
        /// </summary>
        /// <param name="ciReqCulture"></param>
        /// <param name="oIntString"></param>
        /// <returns></returns>
        private string GetValueBasedonLang(System.Globalization.CultureInfo ciReqCulture, csInternationalString oIntString)
        {
            // A missing culture gives an empty string rather than null, so callers that check for
            // null treat it as a value.
            if (ciReqCulture == null)
            {
                return string.Empty;
            }

            // The exact culture name such as "fr-BE" is tried first. The comparison ignores case.
            string sValue = oIntString?.value?.Find(item => string.Equals(item.locale, ciReqCulture.Name, StringComparison.OrdinalIgnoreCase))?.value;

            if (string.IsNullOrWhiteSpace(sValue))
            {
                // The two-letter name is tried next, so a plain "fr" entry serves fr-BE. An
                // "fr-FR" entry does not match fr-BE.
                sValue = oIntString?.value?.Find(item => string.Equals(item.locale, ciReqCulture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase))?.value;
            }
            return sValue;
        }

        /// <summary>
        /// The main value is taken from the UI or primary language only, with no any-language
        /// fallback. Translations are stored as found, and the primary language gets no filled-in
        /// text.
        /// </summary>
        private AlfaValue GetBriritorCultureFromCentraSite(csInternationalString ocsSrvc)
        {
            AlfaValue oSvrProperty = AlfaValue.MakeValue(AlfaValueType.Text);

            string sValue = GetValueBasedonLang(csMgr.currentUILang, ocsSrvc);
            if (!string.IsNullOrWhiteSpace(sValue))
            {
                oSvrProperty.Set(sValue);
            }
            else
            {
                sValue = GetValueBasedonLang(csMgr.primaryLang, ocsSrvc);
                if (!string.IsNullOrWhiteSpace(sValue))
                {
                    oSvrProperty.Set(sValue);
                }
            }

            csMgr.allLangs.ForEach(item =>
            {
                var sTempValue = GetValueBasedonLang(item, ocsSrvc);
                if (sTempValue != null)
                {
                    oSvrProperty.PutTranslation(sTempValue, item.LCID);
                }
            });

            return oSvrProperty;
        }

        private void UpdateInstance(AlfaInstance objInst, string sPropertyName, object obj)
        {
            // International strings go through the same translation logic as service names and are
            // stored under the primary language.
            if (obj.GetType() == typeof(csInternationalString))
            {

                AlfaValue value = GetValueForProperties((csInternationalString)obj);
                Utility.UpdateTranslatedDatum(objInst, sPropertyName, value, csMgr.primaryLang);
            }
            else if (obj.GetType().FullName == typeof(string).FullName || obj.GetType().IsPrimitive == true)
            { //natural & string types
                // String values are written as they are.
                objInst.PutValue(sPropertyName, (string)obj);
            }
            else if (obj.GetType().IsGenericType)
            { //will pass generic types only if the property happens to be "emailAddress"
                // A generic value is read as a list of strings or of e-mail objects, and only the
                // first entry is kept.
                List<string> emailAddress = obj as List<string> ?? (obj as List<csEmailAddress>)?.Select(e => e.address).ToList();
                // A generic value counts as a list of strings or of e-mail objects, and only the
                // first address is written. An empty list or any other generic type writes
                // nothing.
                if (emailAddress != null && emailAddress.Count > 0)
                {
                    objInst.PutValue(sPropertyName, emailAddress[0]);
                }
            }
        }

        /// <summary>
        /// Read value from given instance, attribue
        /// </summary>
        /// <param name="sPropertyName"></param>
        /// <param name="anInst">Master instance</param>
        /// <param name="csLangs">supported langs</param>
        /// <returns></returns>
        private csInternationalString ReadBriritorValue(string sPropertyName, AlfaInstance anInst, List<System.Globalization.CultureInfo> csLangs)
        {
            // The plain datum is sent under the primary culture's name, but only when that culture
            // is one of the shared csLangs.
            string sValue = anInst.GetValue(sPropertyName)?.Datum?.ToString();

            var oIntString = new csInternationalString();
            var oValue = new List<csValue>();
            
            if (!string.IsNullOrEmpty(sValue))
            {
                // Fill all available primary cultures' values
                if (csLangs.Select(s => s.Name).ToList().Contains(csMgr.primaryLang.Name))
                {
                    csValue value = new csValue();
                    value.locale = csMgr.primaryLang.Name;
                    value.value = sValue;
                    oValue.Add(value);
                }
            }

            // For every shared culture, the translation with the exact LCID is added under that
            // culture's name.
            AlfaTrValueArray transColls = anInst.GetValue(sPropertyName)?.TranslatedDatum as AlfaTrValueArray;
            // Also fill for the supported translated values
            if (transColls != null)
            {
                foreach (var oCulture in csLangs)
                {
                    csValue value = new csValue();
                    // Translation values are having multiple sets based on their geo-culture (e.g. fr_FR, fr_BE). 
                    // Hence - use "LCID" to get the exact translation value
                    string transValue = transColls.FindByCulture(oCulture.LCID)?.Datum;
                    if (transValue != null)
                    {
                        value.locale = oCulture.Name;
                        value.value = transValue;
                        oValue.Add(value);
                    }
                }
            }

            // Null is returned when no value was found. WriteService relies on this to skip a
            // nameless service.
            if (oValue.Count > 0)
            {
                oIntString.value = oValue;
                return oIntString;
            }

            return null;
        }

        #endregion
    }
}
