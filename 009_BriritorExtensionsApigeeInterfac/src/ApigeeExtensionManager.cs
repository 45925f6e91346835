/*
 * Lists Apigee API proxies into a service-registry dataset, links them to model services through
 * integration-connection usage records, and creates or refreshes services on either side.
 * GetServicesFromSR fetches proxies, attaches existing model references with GetAlfaRef, caches
 * the result in the field temp, and ReadResponse then builds rows, choosing the revision-aware or
 * plain path per connection. CreateServiceInBriritor, GetServicePreview and GetExternalUrlFromSR
 * look proxies up in that cache by the SR_ServiceKey column, so they rely on a listing having run
 * first on the same instance. SynchronizeServices pushes unsynchronized model services out as new
 * proxies, and UpdateAllServiceDetailsFromSR pulls proxy data back into services that are already
 * linked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Serialization;
using ITPlanSolution.API;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Briritor.Extensions.Helpers;
using AlfaCore.Net;
using ITPlanSolution.OpenAPI;
using System.Net.NetworkInformation;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Data;
using System.IO;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Collections;
using ITPlanSolution;
using System.Xml.Linq;
using System.Drawing;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// Registers this manager with the framework under the given handler names; the instance
    /// carries the listing cache between calls, so follow-up actions must reach the same instance
    /// that did the listing.
    /// </summary>
    [AlfaClassAttribute("SolutionManagerHandler", "ServiceRegistryManager")]
    public class ApigeeExtensionManager : GenericServiceRegistryManager
    {
        /// <summary>
        /// Holds the proxies, operations and operation methods from the latest GetServicesFromSR
        /// run. It is null until that run reaches its assignment, and it keeps the earlier listing
        /// if a later run fails first.
        /// </summary>
        Data temp;
        /// <summary>
        /// Log target used by UpdateAllServiceDetailsFromSR and GetMasterDeviationDetails;
        /// GetServicesFromSR writes its errors to Cntx.LogWriter instead.
        /// </summary>
        public ADIF_LogWriter extLogWriter;
        AlfaReference ComponentReference = AlfaReference.Empty;
        /// <summary>
        /// Fills the dataset behind anObject with proxy rows. A non-empty conns limits reading to
        /// its Apigee_DBConnection references; a null or empty conns reads every configured
        /// connection. Returns null on success, and also when conns holds no reference of that
        /// class, in which case the dataset is left untouched. Any exception becomes an ErrorState
        /// instead of being thrown.
        /// </summary>
        public override ErrorState GetServicesFromSR(AlfaPresentationDataSet anObject, AlfaRefArray conns, List<string> orgaIDs, List<string> userIDs)
        {
            ErrorState error = null;
            ApigeeManager servicesManager = new ApigeeManager();
            try
            {
                // Class id used to keep only those passed references that point at Apigee database
                // connections.
                int typeId = Cntx.GetClassId("Apigee_DBConnection");
                // anObject must be a PageableDataSetBasedPO; any other type throws here, and the
                // catch below turns that into an error state.
                AlfaDataSet ds = ((PageableDataSetBasedPO)anObject).DataSet;
                
                Data data = null;
                APIRepositoryConfig apiRepositoryConfig = APIRepositoryConfig.GetConfig(Cntx, true);
                ApigeeContext apigeeContext = new ApigeeContext();
                apigeeContext.config = apiRepositoryConfig;
                apigeeContext.aCntx = Cntx;
                // Set on the context for the listing; the row builders below choose revisions by
                // their DeployedEnvironments.
                apigeeContext.getAPIDeployment = true;
                AlfaRefArray dbConnections = new AlfaRefArray();
                // Example: conns with three references, one of class Apigee_DBConnection, leaves
                // one entry in dbConnections. With no match the method returns null here, before
                // anything is fetched or cached.
                if (conns != null && conns.Count > 0)
                {
                    for (int i = 0; i < conns.Count; i++)
                    {
                        if (conns[i].ClassId == typeId)
                        {
                            dbConnections.Add(conns[i]);
                        }
                    }

                    if (dbConnections.Count == 0)
                    {
                        return error;
                    }
                }
                // An empty dbConnections at this point means "read all configured connections", as
                // GetAPIProxies shows.
                data = GetAPIProxies(apigeeContext, dbConnections);
                // get alfaref from system
                GetAlfaRef(data);
                // Cached for CreateServiceInBriritor, GetServicePreview and GetExternalUrlFromSR.
                // Those throw "Session expired", or fail, when the listing has not run first.
                temp = data;
                // Must run after GetAlfaRef, since the row branches and FillDataSet read AlfaRef,
                // IsMasterRepository and usageRef set there. The dataset is filled in place, so
                // the returned value is not needed.
                ReadResponse(apigeeContext, data, ds);
                
            }
            catch (Exception e)
            {
                // Remote, lookup and cast failures all end here; rows already added to the dataset
                // stay, and temp keeps whatever it held when the exception was thrown.
                error = new ErrorState();
                error.Message = APIExManager.GetExceptionMessage(e, AlfaExtensions.APIGEE);
                error.Error = AppError.Error;
                FileHelper.WriteLogs(error.Message, Cntx.LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
            }
            return error;
        }

        /// <summary>
        /// Turns database connection references into the configured RepositoryConnection entries
        /// and fetches their proxies. Entries match when the string form of their
        /// databaseConnection equals the reference's string form. A reference with no matching
        /// entry adds nothing, so a non-empty conns can still end in a fetch over an empty
        /// collection.
        /// </summary>
        private Data GetAPIProxies(ApigeeContext apigeeContext, AlfaRefArray conns)
        {
            Data apis = new Data();

            RepositoryConnections apigeeConns = new RepositoryConnections();

            if (conns != null && conns.Count > 0)
            {

              
                foreach (AlfaReference dbRef in conns)
                {
                    // String comparison on both sides, so matching depends on both references
                    // rendering in the same text format.
                    apigeeConns.RepositoryConnection.AddRange(
                        apigeeContext.config.RepositoryConnections.RepositoryConnection.Where(s =>
                            s.databaseConnection.ToString().Equals(dbRef.ToString())
                            ).ToList());
                }

                apis = ManagementAPI.GetAPIProxies(apigeeContext, apigeeConns);
            }
            else
            {
                // No filter given: every connection in the configuration is queried.
                apis = ManagementAPI.GetAPIProxies(apigeeContext, apigeeContext.config.RepositoryConnections);
            }
            return apis;
        }

        /// <summary>
        /// Links fetched proxies to model objects. It queries usage records for all proxy
        /// ExternalIds at once. For each record it copies the object reference, the master flag and
        /// the usage reference onto the first proxy with the same ExternalId. Proxies without a
        /// record keep an empty AlfaRef, which the row builders treat as not yet in the model.
        /// </summary>
        private void GetAlfaRef(Data _apis)
        {
            // One batch lookup over all ExternalIds, so the cost does not grow with one query per
            // proxy.
            List<IntegrationConnectionUsageInfo> existingApiRefs = APIExManager.GetExistingAPIs(Cntx, "Apigee_DBConnection", _apis.APIProxies.Select(s => s.ExternalId).ToList());
            for (int i = 0; i < existingApiRefs.Count; i++)
            {
                IntegrationConnectionUsageInfo iConnection = existingApiRefs[i];

                ApigeeAPIProxy iapi = _apis.APIProxies.Where(s => s.ExternalId.Equals(iConnection.ExternalID)).FirstOrDefault();
                if (iapi != null)
                {
                    iapi.AlfaRef = iConnection.Object;
                    iapi.IsMasterRepository = iConnection.IsMaster;
                    iapi.usageRef = iConnection.Reference;
                }
            }
        }

        /// <summary>
        /// Creates the columns on first use, adds the Environment column header, then groups
        /// proxies by connectionName and lets each connection's ConsiderRevision flag pick the row
        /// builder. Example: connection A with the flag set and three proxies, connection B without
        /// it and two proxies, gives one ReadWithRevision call for A's three and one
        /// ReadWithoutRevision call for B's two. Every connectionName must exist in the
        /// configuration, or the flag lookup throws and GetServicesFromSR reports the error.
        /// </summary>
        private AlfaDataSet ReadResponse(ApigeeContext apigeeContext, Data lsApis, AlfaDataSet ds)
        {

            // Columns are built only when the dataset is empty of them, so repeated listings
            // append rows to the existing layout.
            if (ds.Columns.Count == 0)
            { ServiceDataSet.ConstructDataSet(Cntx, ds); }

            ds.Info.CreateColInfo(ExtensionsTr.Tr(ServiceDataSetColumn.Environment.Header), ds.GetColIndex("Environment"));

            foreach (var api in lsApis.APIProxies.GroupBy(s => s.connectionName))
            {

                if (apigeeContext.config.RepositoryConnections.RepositoryConnection.FirstOrDefault(s => s.Name.Equals(api.Key)).IntegrationConnection.ConsiderRevision)
                {
                    ReadWithRevision(apigeeContext, api.Select(s => s).ToList(), ds);
                }
                else
                {
                    ReadWithoutRevision(apigeeContext, api.Select(s => s).ToList(), ds);
                }

                
            }
            
            return ds;
        }

        /// <summary>
        /// Emits at most one row per grouped service. The starting candidate is the proxy at
        /// service.Revision. It is kept if it is deployed to an environment configured for its
        /// connection, or if the service already has an ExternalId. Each deployed sub-revision then
        /// replaces it, so the last deployed one in SubRevisions order wins. Example: Revision 3
        /// undeployed with no ExternalId, SubRevisions 1 then 2, with 1 deployed to a configured
        /// environment and 2 deployed only elsewhere. The row shows revision 1.
        /// </summary>
        private void ReadWithoutRevision(ApigeeContext apigeeContext, List<ApigeeAPIProxy> APIProxies, AlfaDataSet ds)
        {

            if (APIProxies == null)
            {
                return;
            }

            // Class part of the temporary references given to rows that have no model object yet.
            int transId = 9999;
            List<ServiceRevision> services = Utility.GroupServiceByRevision(apigeeContext, APIProxies);

            foreach (ServiceRevision service in services)
            {
                ApigeeAPIProxy selectedApiForService = null;

                // ApiRevision is parsed as an integer, so a non-numeric revision throws
                // FormatException here, ending the whole listing.
                ApigeeAPIProxy iApi = APIProxies.FirstOrDefault(s => s.ApiName.Equals(service.ServiceName) && service.Revision == int.Parse(s.ApiRevision));

                // Connection of the candidate; its DeployedEnvironments list is the filter for
                // which deployments count.
                RepositoryConnection repo = apigeeContext.config.RepositoryConnections.RepositoryConnection.FirstOrDefault(s => s.Name.Equals(iApi.connectionName));

                bool deployedEnv = false;
                if (iApi.DeployedEnvironments != null)
                {
                    // Keeps only environments configured for the connection. Example: deployed to
                    // dev and prod with only prod configured leaves prod, so deployedEnv is true.
                    // Intersect is deferred, so DisplayEnvironments holds a query that is
                    // re-evaluated each time it is read.
                    IEnumerable<string> env = iApi.DeployedEnvironments.Select(x => x)
                        .Intersect(repo.IntegrationConnection.DeployedEnvironments);

                    deployedEnv = env.Any();

                    iApi.DisplayEnvironments = env;
                }

                // apiId tracks the winning proxy; it starts at the base candidate and moves to
                // each deployed sub-revision.
                string apiId = iApi.ApiId;

                if (deployedEnv)
                {
                    selectedApiForService = iApi;
                }
                else if (!string.IsNullOrWhiteSpace(service.ExternalId))
                {
                    selectedApiForService = iApi;
                }

                foreach (int subRevision in service.SubRevisions)
                {
                    // Reset for each sub-revision so one that is not deployed does not inherit the
                    // previous result.
                    deployedEnv = false;
                    // A sub-revision with no matching proxy leaves deployedEnv false and is
                    // skipped.
                    ApigeeAPIProxy subApi = APIProxies.FirstOrDefault(s => s.ApiName.Equals(service.ServiceName) && int.Parse(s.ApiRevision) == subRevision);
                    if (subApi != null && subApi.DeployedEnvironments != null)
                    {
                        IEnumerable<string> env = subApi.DeployedEnvironments.Select(x => x)
                        .Intersect(repo.IntegrationConnection.DeployedEnvironments);

                        deployedEnv = env.Any();

                        subApi.DisplayEnvironments = env;
                    }

                    if (deployedEnv)
                    {
                        apiId = subApi.ApiId;
                        selectedApiForService = subApi;
                    }
                }

                if (selectedApiForService!=null)
                {
                    // Re-resolved by ApiId, which gives the first proxy in this group carrying the
                    // winning id.
                    selectedApiForService = APIProxies.FirstOrDefault(s => s.ApiId.Equals(apiId));

                    // Four outcomes. Master and linked with its model row already in ds gives a
                    // new row with that row attached beneath it. Unlinked, or master but not yet
                    // listed, gives a new top-level row. Linked non-master with its row present
                    // gives a sub-row under that row. Linked non-master without a row gives a
                    // top-level row. For linked proxies FillDataSet later replaces the temporary
                    // reference with the model reference.
                    if (selectedApiForService.IsMasterRepository || AlfaReference.IsNullOrEmpty(selectedApiForService.AlfaRef))
                    {
                        if (selectedApiForService.IsMasterRepository && !AlfaReference.IsNullOrEmpty(selectedApiForService.AlfaRef))
                        {
                            AlfaDataSetRow briritorSVC = ds.Rows.FindRowByReference(selectedApiForService.AlfaRef);
                            if (briritorSVC != null)
                            {
                                AlfaDataSetRow bas = ds.AddEmptyRow();
                                // Temporary reference from the row count after adding, e.g. 5 rows
                                // gives instance id -5. The negative id is what
                                // GetExternalUrlFromSR uses to tell unsaved rows from stored ones.
                                bas.Reference = new AlfaReference(transId, -ds.Count);
                                FillDataSet(ds, bas, selectedApiForService);
                                // Places the row already listed for the model service under the
                                // new proxy row.
                                bas.AddRow(briritorSVC, true);
                                // Skips the generic top-level row below, so the proxy is listed
                                // only once.
                                continue;
                            }
                        }

                        AlfaDataSetRow row = ds.AddEmptyRow();
                        row.Reference = new AlfaReference(transId, -ds.Count);
                        FillDataSet(ds, row, selectedApiForService);
                    }
                    else
                    {
                        AlfaDataSetRow briritorSVC = ds.Rows.FindRowByReference(selectedApiForService.AlfaRef);

                        if (briritorSVC != null)
                        {
                            // Non-master proxies are shown as children of the model service's row.
                            AlfaDataSetRow briritorOp = briritorSVC.CreateSubRow();
                            FillDataSet(ds, briritorOp, selectedApiForService);
                        }
                        else
                        {
                            AlfaDataSetRow row = ds.AddEmptyRow();
                            row.Reference = new AlfaReference(transId, -ds.Count);
                            FillDataSet(ds, row, selectedApiForService);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Same revision choice as ReadWithoutRevision, but every qualifying revision is kept. The
        /// first selected becomes the parent row and the others become its sub-rows. Example: base
        /// revision 3 undeployed with an ExternalId, and sub-revisions 1 and 2 both deployed to
        /// configured environments. This gives a row for 3 with children for 1 and 2. Grouping
        /// comes from GroupServiceByRevision2 rather than GroupServiceByRevision.
        /// </summary>
        private void ReadWithRevision(ApigeeContext apigeeContext, List<ApigeeAPIProxy> APIProxies, AlfaDataSet ds)
        {

            if (APIProxies == null)
            {
                return;
            }

            // Marks every proxy of this connection so FillDataSet shows BriritorDisplayName in the
            // Name column.
            APIProxies.ForEach(s => s.ConsiderRevision = true);

            int transId = 9999;
            List<ServiceRevision> services = Utility.GroupServiceByRevision2(apigeeContext, APIProxies);

            foreach (ServiceRevision service in services)
            {
                List<ApigeeAPIProxy> selectedApisForService = new List<ApigeeAPIProxy>();

                ApigeeAPIProxy iApi = APIProxies.FirstOrDefault(s => s.ApiName.Equals(service.ServiceName) && service.Revision == int.Parse(s.ApiRevision));

                RepositoryConnection repo = apigeeContext.config.RepositoryConnections.RepositoryConnection.FirstOrDefault(s => s.Name.Equals(iApi.connectionName));

                bool deployedEnv = false;
                if (iApi.DeployedEnvironments != null)
                {
                    IEnumerable<string> env = iApi.DeployedEnvironments.Select(x => x)
                        .Intersect(repo.IntegrationConnection.DeployedEnvironments);

                    deployedEnv = env.Any();

                    iApi.DisplayEnvironments = env;
                }

                string apiId = iApi.ApiId;

                if (deployedEnv)
                {
                    selectedApisForService.Add(iApi);
                }
                else if (!string.IsNullOrWhiteSpace(service.ExternalId))
                {
                    selectedApisForService.Add(iApi);
                }

                foreach (int subRevision in service.SubRevisions)
                {
                    deployedEnv = false;
                    ApigeeAPIProxy subApi = APIProxies.FirstOrDefault(s => s.ApiName.Equals(service.ServiceName) && int.Parse(s.ApiRevision) == subRevision);
                    if (subApi != null && subApi.DeployedEnvironments != null)
                    {
                        IEnumerable<string> env = subApi.DeployedEnvironments.Select(x => x)
                        .Intersect(repo.IntegrationConnection.DeployedEnvironments);

                        deployedEnv = env.Any();

                        subApi.DisplayEnvironments = env;
                    }

                    if (deployedEnv)
                    {
                        apiId = subApi.ApiId;
                        selectedApisForService.Add(subApi);
                    }
                }

                if (selectedApisForService.Count > 0)
                {
                    AlfaDataSetRow briritorServ = null;
                    // Parent row comes from the first selected proxy: the base revision if it
                    // qualified, otherwise the first deployed sub-revision.
                    ApigeeAPIProxy selectedApiForService = selectedApisForService[0];

                    if (selectedApiForService.IsMasterRepository || AlfaReference.IsNullOrEmpty(selectedApiForService.AlfaRef))
                    {
                        if (selectedApiForService.IsMasterRepository && !AlfaReference.IsNullOrEmpty(selectedApiForService.AlfaRef))
                        {
                            AlfaDataSetRow briritorSVC = ds.Rows.FindRowByReference(selectedApiForService.AlfaRef);

                            if (briritorSVC != null)
                            {
                                AlfaDataSetRow bas = ds.AddEmptyRow();
                                bas.Reference = new AlfaReference(transId, -ds.Count);
                                FillDataSet(ds, bas, selectedApiForService);
                                bas.AddRow(briritorSVC, true);
                                briritorServ = bas;
                                // Moves straight to the next service, so in this master case the
                                // remaining selected revisions get no sub-rows.
                                continue;
                            }
                        }

                        AlfaDataSetRow row = ds.AddEmptyRow();
                        row.Reference = new AlfaReference(transId, -ds.Count);
                        FillDataSet(ds, row, selectedApiForService);
                        briritorServ = row;
                    }
                    else
                    {
                        AlfaDataSetRow briritorSVC = ds.Rows.FindRowByReference(selectedApiForService.AlfaRef);

                        if (briritorSVC != null)
                        {
                            AlfaDataSetRow briritorOp = briritorSVC.CreateSubRow();
                            FillDataSet(ds, briritorOp, selectedApiForService);
                            briritorServ = briritorOp;
                        }
                        else
                        {
                            AlfaDataSetRow row = ds.AddEmptyRow();
                            row.Reference = new AlfaReference(transId, -ds.Count);
                            FillDataSet(ds, row, selectedApiForService);
                            briritorServ = row;
                        }
                    }

                    // Drops the parent's proxy so the loop below adds only the other revisions as
                    // children.
                    selectedApisForService.RemoveAt(0);

                    foreach (ApigeeAPIProxy subApi in selectedApisForService)
                    {
                        AlfaDataSetRow briritorOp = briritorServ.CreateSubRow();
                        // Sub-row id is built arithmetically: with 12 rows and 3 existing sub-rows
                        // it is -(12 * 100000 + 3), that is -1200003. It stays negative so it
                        // cannot match a stored instance, and the factor 100000 keeps it apart
                        // from top-level ids, which are only -ds.Count.
                        int trx = -(ds.Count * 100000 + briritorServ.Rows.Count);
                        briritorOp.Reference = new AlfaReference(transId, trx);
                        FillDataSet(ds, briritorOp, subApi);
                    }
                }
            }
            
        }

        /// <summary>
        /// Copies one proxy into a row by column name. It needs the columns from
        /// ServiceDataSet.ConstructDataSet plus Environment, and only the first display environment
        /// is shown. For a proxy linked to a model object, the row takes the model reference, the
        /// usage reference and the master flag. The row is also coloured from the ForeColor and
        /// Color values of the database connection instance, parsed as HTML colour strings.
        /// </summary>
        private void FillDataSet(AlfaDataSet ds, AlfaDataSetRow row, ApigeeAPIProxy api)
        {
            // Every filled row gets this category, which RescanServices also uses to mark rows
            // linked to a proxy.
            row.Category = "OpenInSR";

            row.Values[ds.GetColIndex("SR_ServiceKey")].Set(api.ApiId);

            row.Values[ds.GetColIndex("Name")].Set(api.ApiName);

            row.Values[ds.GetColIndex("Stereotype")].Set(api.Type);

            row.Values[ds.GetColIndex("Revision")].Set(api.ApiRevision);

            row.Values[ds.GetColIndex("Description")].Set(api.ApiDescription);

            row.Values[ds.GetColIndex("CREATION_DATE")].Set(api.CreationDate);

            row.Values[ds.GetColIndex("LAST_UPDATE")].Set(api.LastModifiedDate);

            row.Values[ds.GetColIndex("Owner")].Set(api.CreatedBy);

            row.Values[ds.GetColIndex("DBConnection")].Set(api.databaseConnectionName);

            // Count() and First() each evaluate the deferred Intersect from the row builders
            // again.
            if (api.DisplayEnvironments != null && api.DisplayEnvironments.Count() > 0)
            {
                row.Values[ds.GetColIndex("Environment")].Set(api.DisplayEnvironments.First());
            }

            // Revision-aware connections replace the plain proxy name set above with
            // BriritorDisplayName.
            if (api.ConsiderRevision)
            {
                row.Values[ds.GetColIndex("Name")].Set(api.BriritorDisplayName);
            }
            row.Values[ds.GetColIndex("DBConnRef")].Set(new AlfaReference(api.databaseConnection));

            row.Tag = AlfaExtensions.APIGEE;

            if (!AlfaReference.IsNullOrEmpty(api.AlfaRef))
            {
                // Overwrites the temporary negative reference, so linked rows point at the stored
                // model object.
                row.Reference = api.AlfaRef;
                row.Values[ds.GetColIndex("ICURef")].Set(new AlfaReference(api.usageRef));
                row.Values[ds.GetColIndex("IsMasterRepositoryRecord")].Set(api.IsMasterRepository);

                AlfaInstance inst = Cntx.GetInstance(new AlfaReference(api.databaseConnection));
                // The constructor receives ForeColor first and Color second; the foreground is
                // then set again from ForeColor.
                row.RowInfo = new AlfaDataSetRowInfo(ColorTranslator.FromHtml(inst.GetStrValue("ForeColor").ToString()), ColorTranslator.FromHtml(inst.GetStrValue("Color").ToString()));
                row.RowInfo.FgColor = ColorTranslator.FromHtml(inst.GetStrValue("ForeColor").ToString());
            }
        }


        /// <summary>
        /// Re-marks rows that already stand for model services. It fetches usage records for each
        /// row's reference and regroups the dataset with CreateServicesGroupedByServiceDataSet.
        /// Then it tags each row and sub-row whose connection has a record for the top-level
        /// service. It returns null on every path shown, and exceptions propagate to the caller.
        /// </summary>
        public override ErrorState RescanServices(AlfaDataSet ds)
        {
            ErrorState error = null;

            // Adds the extension's columns when DBConnection is missing, so the DBConnRef lookups
            // below have a column to read.
            if(ds.GetColIndex("DBConnection") < 0)
            {
                ServiceDataSet.AddColumns(ds);
            }

            List<string> svcIds = new List<string>();
            for(int i = 0; i < ds.Count; i++)
            {
                svcIds.Add(ds[i].Reference.ToString());
            }
            List<IntegrationConnectionUsageInfo> existingApiRefs = APIExManager.GetExistingUsageInfo(Cntx, "Apigee_DBConnection", svcIds);

            // No usage records: only the columns may have changed.
            if (existingApiRefs.Count == 0)
            {
                return error;
            }

            APIExManager.CreateServicesGroupedByServiceDataSet(ds, existingApiRefs);

            for (int i = 0; i < ds.Count; i++)
            {
                // Sub-rows are matched with their parent's service reference plus their own
                // DBConnRef.
                string serRef = ds[i].Reference.ToString();

                AlfaInstance inst = Cntx.GetInstance(ds[i].Reference);

                string status = inst.GetStrValue("Status").ToString();

                string stereoType = inst.GetStrValue("Stereotype").ToString();

                // Checks the top-level row and then each of its direct sub-rows.
                AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                rows.Add(ds[i]);

                if (ds[i].Rows != null)
                {
                    rows.AddRange(ds[i].Rows);
                }

                foreach (AlfaDataSetRow row in rows)
                {
                    string conRef = row.GetReference(ds.GetColIndex("DBConnRef")).ToString();

                    IntegrationConnectionUsageInfo icUsage = existingApiRefs.FirstOrDefault(s =>
                     s.Object.ToString().Equals(serRef)
                     && s.Connection.ToString().Equals(conRef));

                    if (icUsage == null)
                    {
                        continue;
                    }

                    row.Tag = AlfaExtensions.APIGEE;

                    // A record with no ExternalID means the service is linked to a connection but
                    // has no proxy yet.
                    if (string.IsNullOrWhiteSpace(icUsage.ExternalID))
                    {
                        // Categories are a comma-separated list. Example: null gives
                        // "ReadyToSync", "A" gives "A,ReadyToSync", and "No" is left unchanged.
                        // The mark goes on the top-level row even when the record matched a
                        // sub-row.
                        string[] categories = ds[i].Category?.Split(',') ?? new string[0];
                        if (!categories.Contains("No") && !categories.Contains("ReadyToSync"))
                        {
                            ds[i].Category = ds[i].Category == null ? "ReadyToSync" : ds[i].Category + ",ReadyToSync";
                        }
                    }
                    else
                    {
                        // Linked rows get OpenInSR and the connection's colours, the same as
                        // FillDataSet gives listed proxies.
                        row.Category = row.Category == null ? "OpenInSR" : row.Category + ",OpenInSR";
                        AlfaInstance dbConInst = Cntx.GetInstance(icUsage.Connection);
                        row.RowInfo = new AlfaDataSetRowInfo(ColorTranslator.FromHtml(dbConInst.GetStrValue("ForeColor").ToString()), ColorTranslator.FromHtml(dbConInst.GetStrValue("Color").ToString()));
                        row.RowInfo.FgColor = ColorTranslator.FromHtml(dbConInst.GetStrValue("ForeColor").ToString());

                        if(Cntx.GetBoolValue(icUsage.Connection, "ConsiderRevision"))
                        {
                            string revision = null;

                            // ExternalID has the form name|revision, as CreateServiceInApigee
                            // writes it; without a '|' no revision is shown.
                            string[] exIdSplit = icUsage.ExternalID?.Split('|');
                            
                            if (exIdSplit != null && exIdSplit.Count() > 1)
                            {
                                revision = exIdSplit[1];
                            }

                            int nameIdx = ds.GetColIndex("Name");

                            if (!string.IsNullOrWhiteSpace(revision) && nameIdx >= 0)
                            {
                                string disName = row.GetString(nameIdx, true);
                                
                                // Example: Name "orders" with ExternalID "orders|2" becomes
                                // "orders r.2".
                                disName = disName + " r."+ revision;

                                row[nameIdx].Set(disName);
                            }
                        }
                    }
                }
            }
            
            return error;
        }

        /// <summary>
        /// Creates a model Service from a cached proxy picked by the row's SR_ServiceKey. The
        /// service is attached to compRef, a usage record ties it to the proxy's connection and
        /// ExternalId, and one operation group is inserted per distinct proxy path. It needs a
        /// prior GetServicesFromSR on this instance, and it returns Empty when the key is not in
        /// the cache.
        /// </summary>
        public override AlfaReference CreateServiceInBriritor(AlfaReference compRef, AlfaDataSet ds, int iRow)
        {
            AlfaInstance service = null;

            Dictionary<string, AlfaReference> businessData = new Dictionary<string, AlfaReference>();
            int busClassId = Cntx.GetClassId("BusinessObject");

            APIRepositoryConfig apiRepositoryConfig = APIRepositoryConfig.GetConfig(Cntx, true);

            service = Cntx.CreateInstance("Service");

            // SR_ServiceKey holds the ApiId written by FillDataSet, which is the key into the
            // cache.
            string id = ds.GetString(iRow, "SR_ServiceKey");

            if (temp == null)
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("Session expired", true));
            }

            ApigeeAPIProxy api = temp.APIProxies.FirstOrDefault(s => s.ApiId.Equals(id));

            if (api == null)
            {
                return AlfaReference.Empty;
            }

            RepositoryConnection apigeeCon = apiRepositoryConfig?.RepositoryConnections?.RepositoryConnection.FirstOrDefault(s => s.Name.Equals(api.connectionName));


            service.PutValue("Name", api.ApiName);
            service.PutValue("Description", api.ApiDescription);

            // Maps the proxy type to a model stereotype. With no mapping, the first stereotype of
            // the Service class is used for the lookups below, but it is not written to the
            // instance. Example: an unmapped type and Service stereotypes [S1, S2] give S1 for the
            // tech-service and data-type lookups, while the Stereotype property stays unset.
            string _alfaStereotype = apigeeCon.AssetTypeMappings?.GetBriritorStereotype(api.Type);

            if (string.IsNullOrWhiteSpace(_alfaStereotype))
            {
                AlfaClass sType = Cntx.FindClassByName("Service");
                _alfaStereotype = sType.Stereotypes.Count > 0 ? sType.Stereotypes[0].Name : _alfaStereotype;
            }
            else
            {
                service.PutValue("Stereotype", _alfaStereotype);
            }

            // The relation is added before the usage record, so the usage links a service that
            // already belongs to the component.
            Cntx.AddRelation(compRef, "Services", service.Reference);

            // The usage record stores the proxy's ExternalId, which is what later rescans and
            // updates match on.
            IntegrationConnectionManager.CreateUsageInstance(Cntx, service.Reference, new AlfaReference(api.databaseConnection), api.ExternalId, true);

            // Only paths and methods of the chosen proxy are used, filtered by the same ApiId.
            List<APIOperation> apiProxyPaths = temp.APIProxyOperations.Where(s => s.API_Id.Equals(id))?.ToList();

            List<APIOperationMethod> apiProxyMethods = temp.APIProxyOperationMethods.Where(s => s.API_Id.Equals(id))?.ToList();

            // The TechServiceManager XML definition is read and deserialized on each call.
            TechServiceManagerXML techServiceManager = XmlHelper.XmlDeserialize<TechServiceManagerXML>(Cntx.ModelSource.ViewManager.GetXmlObjectDef("TechServiceManager").XmlDef);

            TechServiceStereotype techServiceStereotype = techServiceManager.Stereotypes?.FirstOrDefault(s => s.Name.Equals(_alfaStereotype));

            DataTypeMapping dtMapping = apiRepositoryConfig.ServiceResourceMapping?.DataTypeMappings?.DataTypeMapping?.FirstOrDefault(s => s.BriritorStereotype.Equals(_alfaStereotype));

            APIContext apiContext = new APIContext();
            apiContext.DataTypeMapping = dtMapping;
            apiContext.ServiceInst = service;
            apiContext.aCntx = Cntx;


            // Operations get the first nested stereotype of the matching tech-service stereotype,
            // or null when none matches.
            string techStereotype = null;
            if (techServiceStereotype != null && techServiceStereotype.Stereotypes != null)
            {
                techStereotype = techServiceStereotype.Stereotypes[0].Name;
            }

            APIExManager.MapServiceOperationMethodStereotype(techServiceManager, _alfaStereotype, apiProxyMethods);

            // One pass per distinct Path value; all operations sharing a path are inserted
            // together.
            foreach (IGrouping<string, APIOperation> path in apiProxyPaths.GroupBy(p => p.Path).Select(p => p))
            {
                // Resource name comes from the path once the configured prefixes and path
                // parameters are removed, and is then made valid as a name.
                string resourceName = APIManager.RemoveResourcePrefixesAndPathParams(apiRepositoryConfig.ServiceResourceMapping?.PrefixesToIgnoreOnResouceMapping, path.Key);

                resourceName = APIManager.GetValidResourceName(resourceName);

                AlfaReference businessDataRef = APIManager.FindBusinessData(Cntx, apiRepositoryConfig.ServiceResourceMapping, resourceName, compRef);

                // Only a BusinessObject result gets a per-service copy. Other or empty results go
                // to InsertOperations as they are.
                if (!AlfaReference.IsNullOrEmpty(businessDataRef) && busClassId == businessDataRef.ClassId)
                {
                    // Example: resource "orders" on proxy "shop" gives the key "orders shop". A
                    // later path that reduces to "orders" reuses the same object through the
                    // dictionary.
                    string serviceResourceName = resourceName + " " + api.ApiName;

                    if (businessData.Keys.Contains(serviceResourceName))
                    {
                        businessDataRef = businessData[serviceResourceName];
                    }
                    else
                    {
                        // An object with that name already in the model is reused before a new one
                        // is created from the matched business object.
                        AlfaReference serviceBusinessDataRef = APIExManager.FindBusinessData(Cntx, serviceResourceName);

                        if (AlfaReference.IsNullOrEmpty(serviceBusinessDataRef))
                        {
                            businessDataRef = APIExManager.CreateBusinessData(Cntx, businessDataRef, serviceResourceName);
                        }
                        else
                        {
                            businessDataRef = serviceBusinessDataRef;
                        }

                        businessData.Add(serviceResourceName, businessDataRef);
                    }
                }

                APIExManager.InsertOperations(apiContext, path.Select(s => s), apiProxyMethods, techStereotype, businessDataRef);
            }

            return service.Reference;
        }

        /// <summary>
        /// Pushes model services out as new proxies. It keeps only references that have an
        /// unsynchronized usage record on an Apigee_DBConnection and passes them on with those
        /// records. With none left it returns the row references of a freshly created, empty
        /// dataset.
        /// </summary>
        public override AlfaRefArray SynchronizeServices(AlfaRefArray refs, AlfaActionInfo anInfo)
        {
            AlfaDataSet ds = new AlfaDataSet();
            AlfaRefArray sysRefs = new AlfaRefArray();
            AlfaRefArray result = new AlfaRefArray();

            List<string> svcRefs = new List<string>();
            foreach (AlfaReference refString in refs)
            {
                svcRefs.Add(refString.ToString());
            }

            IntegrationConnectionUsageArray assignedDbConnections = APIExManager.GetUnSyncAPIsByObject(Cntx, "Apigee_DBConnection", svcRefs);

            if (assignedDbConnections.Count > 0)
            {
                // Matching is on string forms of the references.
                List<string> existingApis = assignedDbConnections.Select(s => s.Object.ToString()).ToList();

                foreach (AlfaReference refString in refs)
                {
                    if (existingApis.Contains(refString.ToString()))
                    {
                        sysRefs.Add(refString);
                    }
                }
            }

            if (sysRefs.Count == 0)
            {
                return ds.GetRowsReferences();
            }

            return CreateServiceInApigee(sysRefs, assignedDbConnections, AlfaReference.Empty);
        }

        /// <summary>
        /// For each reference and each of its usage records, the method resolves the connection and
        /// builds the proxy description from the model. It rejects a proxy name that already
        /// exists, creates the proxy, uploads the mapped OpenAPI document for its revision, and
        /// stores name|1 as the ExternalID. Any failure throws, ending the loop; references already
        /// processed keep their created proxy and updated usage. A reference is added to result
        /// once per usage record, before its remote calls.
        /// </summary>
        private AlfaRefArray CreateServiceInApigee(AlfaRefArray refs, IntegrationConnectionUsageArray assignedDBConnection, AlfaReference dbConnection)
        {
            AlfaRefArray result = new AlfaRefArray();
            OpenAPIManager apiManager = new OpenAPIManager();
            APIRepositoryConfig apiRepositoryConfig = APIRepositoryConfig.GetConfig(Cntx, true);
            ApigeeContext ctx = new ApigeeContext();
            ctx.config = apiRepositoryConfig;
            ctx.aCntx = Cntx;

            for (int i = 0; i < refs.Count; i++)
            {

                IEnumerable<IntegrationConnectionUsage> list = assignedDBConnection.Where(s => s.Object.ToString().Equals(refs[i].ToString()));

                if (list != null)
                {

                    foreach (IntegrationConnectionUsage iCusage in list)
                    {
                        if (AlfaReference.IsNullOrEmpty(iCusage.Connection))
                        {
                            // A usage record with no connection stops the whole run.
                            throw new AlfaDataGetterException(APIExManager.GetExceptionMessage(ExtensionsTr.Translate("Assign a valid database connection to the service.", true), AlfaExtensions.APIGEE));
                        }

                        dbConnection = iCusage.Connection;
                        result.Add(refs[i]);
                        // Finds the configured connection by the Connection name on the stored
                        // database connection; the lookup must return at least one entry.
                        IList<ApigeeDBConnection> _dbConnections = DBQuery.GetDBConnectionByRef(new List<String>() { dbConnection.ToString() }, Cntx);
                        RepositoryConnection apigeeCon = apiRepositoryConfig.RepositoryConnections.RepositoryConnection.FirstOrDefault(con => con.Name.Equals(_dbConnections[0].Connection));
                        ctx.apigeeCon = apigeeCon;
                        string org = apigeeCon.IntegrationConnection.Organization;




                        APIProxy apiProxy = DBQuery.GetApigeeRevisionInfo(ctx, refs[i]);

                        // Existence is checked by proxy name before any POST, so a name clash
                        // creates nothing for this service.
                        if (ManagementAPI.CheckAPIProxyExistence(ctx,apiProxy.Name))
                        {
                            throw new AlfaSolutionException("There is a proxy exist in Apigee with the same name.");
                        }

                        string json = JsonUtils.SerializeObject(apiProxy, false, false);

                        AlfaRestClient resty = new AlfaRestClient();

                        // Basic authentication with the configured credentials goes on every
                        // request made by this client.
                        RestParameter authParam = AlfaRestClient.GetBasicAuthParam(apigeeCon.UserName, apigeeCon.Password);
                        resty.Parameters.Add(authParam);

                        RestParameter reqBody = new RestParameter();
                        reqBody.Name = "body";
                        reqBody.Type = RestParameterType.RequestBody;
                        reqBody.Value = json;
                        reqBody.ContentType = "application/json";
                        resty.Parameters.Add(reqBody);

                        resty.BaseUri = apigeeCon.ServerUrl;
                        resty.Timeout = apigeeCon.Timeout;
                        resty.ProxyInfo = apigeeCon.ActiveProxyInfo;
                        // First request creates the proxy at the organization's apis resource.
                        resty.ResourceUri = ManagementAPIInfo.apis.Replace("$org_name", org);
                        HttpResponseMessage response = resty.PostSync();

                        if (!response.IsSuccessStatusCode)
                        {
                            throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaExtensions.APIGEE, false));
                        }

                        // The model service is turned into an OpenAPI 2 document and then mapped
                        // to the Apigee request format.
                        OpenAPI2 openApi = JsonConvert.DeserializeObject<OpenAPI2>(apiManager.GenerateOpenApi(Cntx, refs[i]));

                        json = JsonUtils.SerializeObject(Utility.MapOASToApigee(openApi), false, false);

                        
                        // Same client as the first request, so authentication, base URI, timeout
                        // and proxy settings carry over and only the body and resource change.
                        resty.ResourceUri = ManagementAPIInfo.proxies.Replace("$org_name", org)
                            .Replace("$api_name", apiProxy.Name)
                            .Replace("$revision", apiProxy.Revision);

                        // The old body parameter is removed first so the second request carries
                        // only the new document.
                        resty.RemoveParameter("body");
                        RestParameter reqBody2 = new RestParameter();
                        reqBody2.Name = "body";
                        reqBody2.Type = RestParameterType.RequestBody;
                        reqBody2.Value = json;
                        reqBody2.ContentType = "application/json";
                        resty.Parameters.Add(reqBody2);


                        HttpResponseMessage response2 = resty.PostSync();

                        if (!response2.IsSuccessStatusCode)
                        {
                            throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response2, AlfaExtensions.APIGEE, false));
                        }

                        // Example: proxy "orders" is stored as "orders|1", the name|revision form
                        // that RescanServices and GetExternalUrlFromSR split on '|'.
                        string externalId = apiProxy.Name + "|" + "1";
                        APIExManager.UpdateIntegrationConnectionUsage(Cntx, iCusage.Reference, externalId);
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// Appends one reference per stored database connection; refs is added to, not cleared.
        /// </summary>
        public override void GetAvailableConnections(AlfaRefArray refs)
        {
            IList<ApigeeDBConnection> _dbConnections = DBQuery.GetAllDBConnections(Cntx);

            if (_dbConnections != null && _dbConnections.Count > 0)
            {
                foreach (ApigeeDBConnection db in _dbConnections)
                {
                    refs.Add(new AlfaReference(db.REFSTR));
                }
            }
        }

        /// <summary>
        /// Builds the management-UI link for a row. Rows with an empty or negative-instance
        /// reference are unsaved listing rows, so their name, revision and connection come from the
        /// cache. Stored rows read name|revision from the usage record and the connection name from
        /// the DBConnRef instance. Returns null without a connection reference, or when the name or
        /// connection cannot be found.
        /// </summary>
        public override string GetExternalUrlFromSR(AlfaDataSet ds, int index)
        {
            string proxyName = null;
            string proxyVersion = null;
            string url = null;

            APIRepositoryConfig apiRepositoryConfig = APIRepositoryConfig.GetConfig(Cntx, true);

            RepositoryConnection apigeeCon = null;

            // Negative instance ids come from the temporary references made with -ds.Count in the
            // row builders.
            if (AlfaReference.IsNullOrEmpty(ds[index].Reference) || ds[index].Reference.InstanceId < 0)
            {
                string id = ds.GetString(index, "SR_ServiceKey");

                // Reads the cache without a null check, so it needs a prior listing on this
                // instance.
                ApigeeAPIProxy api = temp.APIProxies.FirstOrDefault(s => s.ApiId.Equals(id));

                proxyName = api.ApiName;

                proxyVersion = api.ApiRevision;

                apigeeCon = apiRepositoryConfig?.RepositoryConnections?.RepositoryConnection.FirstOrDefault(s => s.Name.Equals(api.connectionName));
            }
            else
            {
                AlfaReference dbConnRef = ds.GetReference(index, "DBConnRef");
                AlfaReference usageRef = ds.GetReference(index, "ICURef");

                if (!AlfaReference.IsNullOrEmpty(dbConnRef))
                {
                    // The ExternalID must contain '|': "orders|2" gives name orders and revision
                    // 2, while a value without '|' throws at the index [1].
                    string proxyData = Cntx.GetInstance(usageRef).GetStrValue("ExternalID").ToString();
                    proxyName = proxyData.Split('|')[0];
                    proxyVersion = proxyData.Split('|')[1];
                    AlfaInstance dbConn = Cntx.GetInstance(dbConnRef);
                    AlfaInstance icuInst = Cntx.GetInstance(ds[index].Reference);
                    string connectionName = dbConn.GetStrValue("Connection").ToString();

                    apigeeCon = apiRepositoryConfig.RepositoryConnections.RepositoryConnection.FirstOrDefault(s => s.Name.Equals(connectionName));
                }
                else
                {
                    return null;
                }
            }

            if (proxyName != null && apigeeCon != null)
            {
                string org = apigeeCon.IntegrationConnection.Organization;

                // Example: name orders and revision 2 fill $proxy_name and $revision in the
                // template, which is appended to ServiceViewURL after a "/".
                url = apigeeCon.ServiceViewURL + "/" + ManagementAPIInfo.ServiceViewURL
                    .Replace("$org_name", org)
                    .Replace("$proxy_name", proxyName)
                    .Replace("$revision", proxyVersion);
            }

            return url;
        }

        /// <summary>
        /// Counts instances created in the active transaction whose Type value is
        /// Apigee_DBConnection. Returns 0 when there is no active transaction or it has no
        /// created-instance list.
        /// </summary>
        public override int UpdateServicesInSR(AlfaRefArray refs)
        {
            AlfaRefArray sysRef = new AlfaRefArray();

            AlfaInstArray insts = Cntx.ModelSource.GetActiveTransaction()?.CreatedInstances;
            if (insts == null) { return 0; }
            foreach (AlfaInstance inst in insts)
            {
                AlfaStrValue typeValue = inst.GetStrValue("Type");
                if (typeValue != null)
                {
                    if (typeValue.ToString().Equals("Apigee_DBConnection"))
                    {
                        sysRef.Add(inst.Reference);
                    }
                }
            }

            return sysRef.Count;
        }

        /// <summary>
        /// Adds one connection entry per stored database connection, tagged with this extension,
        /// its name and its reference.
        /// </summary>
        public override void GetSynchConnections(List<AlfaExtensionConnection> conns)
        {
            APIRepositoryConfig apiRepositoryConfig = APIRepositoryConfig.GetConfig(Cntx, true);

            IList<ApigeeDBConnection> list = DBQuery.GetAllDBConnections(Cntx);

            foreach (ApigeeDBConnection con in list)
            {
                AlfaExtensionConnection connection = new AlfaExtensionConnection();
                connection.Extension = AlfaExtensions.APIGEE;
                connection.Name = con.Name;
                connection.Reference = new AlfaReference(con.REFSTR);

                conns.Add(connection);
            }
        }

        /// <summary>
        /// Pulls proxy data into services already linked to proxies. A Service BaseReference limits
        /// the work to that service's records. Any other anObject adds a legend and handles only
        /// connections with AutoServiceUpdate. A null anObject handles every connection and logs a
        /// count. The initial ErrorState is returned when there is nothing to do, and it is
        /// replaced by a success message only for a single service with updates. Exceptions are
        /// logged and returned.
        /// </summary>
        public override ErrorState UpdateAllServiceDetailsFromSR(AlfaPresentationDataSet anObject)
        {
            ErrorState error = new ErrorState();
            try
            {
                APIRepositoryConfig apiRepositoryConfig = APIRepositoryConfig.GetConfig(Cntx, true);
                ApigeeContext apigeeContext = new ApigeeContext();
                apigeeContext.config = apiRepositoryConfig;
                apigeeContext.aCntx = Cntx;
                apigeeContext.getAPIDeployment = true;
                AlfaReference svcRef = anObject?.BaseReference;
                bool isSvcOperation = false;
                int svcClassId = Cntx.GetClassId("Service");
                if (!AlfaReference.IsNullOrEmpty(svcRef) && svcClassId == svcRef.ClassId)
                {
                    isSvcOperation = true;
                }

                int updSvcTotal = 0;

                if (!isSvcOperation && anObject != null)
                {
                    CommonUtils.CreateLegend(Cntx, ref anObject);
                }

                IntegrationConnectionUsageArray tmpListGetAllUSync = APIExManager.GetAllSyncICU(Cntx, "Apigee_DBConnection");

                if(isSvcOperation)
                {
                    // Single-service mode keeps only usage records whose object is that service.
                    tmpListGetAllUSync.RemoveAll(ic => !ic.Object.ToString().Equals(svcRef.ToString()));
                }

                // GroupBy is deferred and this query is enumerated twice below, so the grouping is
                // computed again for each loop.
                IEnumerable<IGrouping<AlfaReference, IntegrationConnectionUsage>> icuClassification = tmpListGetAllUSync.GroupBy(p => p.Connection).Select(p => p);

                // Collects the distinct non-empty connection references, which is one database
                // lookup for all of them.
                AlfaRefArray znowu = new AlfaRefArray();

                foreach (IGrouping<AlfaReference, IntegrationConnectionUsage> connectionInfo in icuClassification)
                {
                    if(!AlfaReference.IsNullOrEmpty(connectionInfo.Key))
                    {
                        znowu.Add(connectionInfo.Key);
                    }
                }

                if (znowu.Count == 0)
                {
                    return error;
                }

                IList<ApigeeDBConnection> _dbConnections = DBQuery.GetDBConnectionByRef(znowu, Cntx);

                foreach (IGrouping<AlfaReference, IntegrationConnectionUsage> connectionInfo in icuClassification)
                    {

                        Data bas = new Data();

                        // Groups whose connection is not found in the lookup result are skipped.
                        ApigeeDBConnection _dbConnection = _dbConnections.FirstOrDefault(s => s.REFSTR.Equals(connectionInfo.Key.ToString()));

                        if (_dbConnection != null)
                        {
                            // Any of the three modes allows the update: single service, a
                            // connection with AutoServiceUpdate, or a call without anObject.
                            if ((isSvcOperation || _dbConnection.AutoServiceUpdate || anObject == null))
                            {
                                RepositoryConnection apigeeCon = apiRepositoryConfig.RepositoryConnections.RepositoryConnection
                                    .FirstOrDefault(con => con.Name.Equals(_dbConnection.Connection));

                                // Only the name part is sent: "orders|2" becomes "orders"; empty
                                // names are dropped, and a connection with none left is skipped.
                                List<string> externalIds = connectionInfo.Select(s => s.ExternalID.Split('|')[0]).ToList();

                                externalIds.RemoveAll(str => string.IsNullOrEmpty(str));

                                if(externalIds.Count == 0)
                                {
                                    continue;
                                }

                                bas = ManagementAPI.GetAPIProxies(apigeeContext, apigeeCon, externalIds);

                                if (bas.APIProxies != null && bas.APIProxies.Count > 0)
                                {
                                    // References must be attached before UpdateServiceInBriritor
                                    // so fetched proxies can be matched to their services.
                                    GetAlfaRef(bas);

                                    // Assigned, not summed, so each log line and the success check
                                    // refer to the latest connection alone.
                                    updSvcTotal = Utility.UpdateServiceInBriritor(apigeeContext, bas);
                                }

                                if (anObject == null)
                                {
                                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("*** Total number of technical services synchronized: {0}", true), updSvcTotal), extLogWriter, AlfaLogEntryType.INFO, null);
                                }

                                // Non-short-circuit &; with two plain booleans it yields the same
                                // result as &&.
                                if (updSvcTotal > 0 & isSvcOperation)
                                {
                                    error = new ErrorState();
                                    error.Message = ExtensionsTr.Tr(ExtensionsTr.Translate("Synchronized successfully.", true));
                                    error.Error = AppError.Ok;
                                }
                            }
                        }
                    }

            }
            catch (Exception e)
            {
                error = new ErrorState();
                error.Message = APIExManager.GetExceptionMessage(e, AlfaExtensions.APIGEE);
                error.Error = AppError.Error;
                FileHelper.WriteLogs(error.Message, extLogWriter, AlfaLogEntryType.ERROR, null);
            }

            return error;
        }

        /// <summary>
        /// Builds a one-row preview from the cached proxy for the row's SR_ServiceKey. It throws
        /// "Session expired" with no cache and returns null when the key is not cached. Each value
        /// is written only if its column exists among the configured preview properties, and unlike
        /// FillDataSet all display environments are shown.
        /// </summary>
        public override AlfaDataSet GetServicePreview(AlfaDataSet ds, int iRow)
        {
            AlfaDataSet result = Cntx.CreateDataSet("", "");

            AlfaStrArray props = CommonUtils.GetCurrentScalarPreviewProperties(Cntx, "Service");

            ServiceDataSet.ConstructPreviewDataSet(Cntx, result, props);
            result.AddColumn("Revision", AlfaValueType.String, true);
            result.AddColumn("Environment", AlfaValueType.StringArray, true);

            string id = ds.GetString(iRow, "SR_ServiceKey");

            if (temp == null)
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("Session expired", true));
            }

            ApigeeAPIProxy api = temp.APIProxies.FirstOrDefault(s => s.ApiId.Equals(id));

            if (api == null)
            {
                return null;
            }

            AlfaDataSetRow row = result.AddEmptyRow();

            if (result.GetColIndex("Name") > -1)
                row.Values[result.GetColIndex("Name")].Set(api.ApiName);

            if (result.GetColIndex("CREATION_DATE") > -1)
                row.Values[result.GetColIndex("CREATION_DATE")].Set(api.CreationDate);

            if (result.GetColIndex("LAST_UPDATE") > -1)
                row.Values[result.GetColIndex("LAST_UPDATE")].Set(api.LastModifiedDate);

            if (result.GetColIndex("Owner") > -1)
                row.Values[result.GetColIndex("Owner")].Set(api.CreatedBy);

            if (result.GetColIndex("Description") > -1)
                row.Values[result.GetColIndex("Description")].Set(api.ApiDescription);

            if (result.GetColIndex("Revision") > -1)
                row.Values[result.GetColIndex("Revision")].Set(api.ApiRevision);

            if (result.GetColIndex("Environment") > -1 && api.DisplayEnvironments != null)
            {
                AlfaStrArray environments = new AlfaStrArray(api.DisplayEnvironments.ToList());
                row.Values[result.GetColIndex("Environment")].Set(environments);
            }

            return result;

        }

        /// <summary>
        /// Builds a deviation report for a master-linked service. It returns null when the service
        /// has no usage record or is not master. It fetches the proxies named in the ExternalID and
        /// reduces the fetched data to the one proxy that GetServiceToUpdate picks. The mapped
        /// operations then go into the deviation dataset. Unlike the other methods, an exception
        /// here is logged and then rethrown.
        /// </summary>
        public override ErrorState GetMasterDeviationDetails(AlfaPresentationDataSet anObject, AlfaReference serRef)
        {
            ErrorState error = new ErrorState();

            APIRepositoryConfig apiRepositoryConfig = APIRepositoryConfig.GetConfig(Cntx, true);

            try
            {
                ApigeeContext apigeeContext = new ApigeeContext();
                apigeeContext.config = apiRepositoryConfig;
                apigeeContext.aCntx = Cntx;



                IntegrationConnectionUsageInfo icUsage = APIExManager.GetICUByObject(Cntx, "Apigee_DBConnection", serRef.ToString());

                if (icUsage == null || !icUsage.IsMaster)
                {
                    return null;
                }

                IList<ApigeeDBConnection> _dbConnections = DBQuery.GetDBConnectionByRef(new AlfaRefArray(icUsage.Connection), Cntx);

                // The first connection returned by the lookup supplies the configured connection
                // name.
                RepositoryConnection apigeeCon = apiRepositoryConfig.RepositoryConnections.RepositoryConnection.FirstOrDefault(con => con.Name.Equals(_dbConnections[0].Connection));



                AlfaDataSet ds = ((PageableDataSetBasedPO)anObject).DataSet;
                ServiceDataSet.ConstructServiceDeviationDataSet(ds);

                AlfaService service = APIManager.GetServiceInfo(Cntx, serRef);

                // Only the name part of name|revision is sent to the management API.
                Data bas = ManagementAPI.GetAPIProxies(apigeeContext, apigeeCon, new List<string>() { icUsage.ExternalID.Split('|')[0] });

                // No proxies fetched: the initial ErrorState is returned and the report is left
                // unbuilt.
                if (bas.APIProxies.Count == 0)
                {
                    return error;
                }

                List<ServiceRevision> services = Utility.GroupServiceByRevision(apigeeContext, bas.APIProxies);

                string apiId = "";



                // Takes the first proxy that GetServiceToUpdate selects from the grouped
                // revisions.
                foreach (ApigeeAPIProxy svc in bas.APIProxies)
                {
                    ApigeeAPIProxy apiToUpdate = Utility.GetServiceToUpdate(apigeeContext, bas, services, svc);

                    if (apiToUpdate != null)
                    {
                        apiId = apiToUpdate.ApiId;
                        break;
                    }
                }

                // Proxies, operations and methods are all cut to the same ApiId so the report
                // compares one revision.
                bas.APIProxies.RemoveAll(s => !s.ApiId.Equals(apiId));

                bas.APIProxyOperations.RemoveAll(s => !s.API_Id.Equals(apiId));

                bas.APIProxyOperationMethods.RemoveAll(s => !s.API_Id.Equals(apiId));

                Utility.MapOperationByMethod(service, bas);

                APIExManager.GetMasterDeviationReport(Cntx, ds, service, bas.APIProxyOperations, bas.APIProxyOperationMethods, null);

            }
            catch (Exception e)
            {
                error = new ErrorState();
                error.Message = APIExManager.GetExceptionMessage(e, AlfaExtensions.APIGEE);
                error.Error = AppError.Error;
                FileHelper.WriteLogs(error.Message, extLogWriter, AlfaLogEntryType.ERROR, null);
                // Rethrown so the caller sees the failure; the return below is reached only on
                // success.
                throw new AlfaSolutionException(error.Message);
            }
            return error;
        }

        /// <summary>
        /// Fetches revision information for one proxy name and returns the first entry, or null
        /// when none come back. The organization comes from the database connection instance's
        /// Organization value and is stored on the passed context together with the connection.
        /// .Result blocks until the async call completes and wraps any failure in
        /// AggregateException.
        /// </summary>
        private ProxyInfo GetRevisionInfo(ApigeeContext apigeeContext, RepositoryConnection apigeeCon, string apiName)
        {
            ApigeeDataConnection consume = apigeeCon.apigeeDataConnection;
            string repositoryType = apigeeCon.AssetTypeMappings?.AssetTypeMapping[0].RepositoryAssetType;

            AlfaReference dbConnRef = new AlfaReference(apigeeCon.databaseConnection);

            AlfaInstance dbConInst = apigeeContext.aCntx.GetInstance(dbConnRef);
            string org = dbConInst.GetStrValue("Organization").ToString();

            apigeeContext.apigeeCon = apigeeCon;
            apigeeContext.organization = org;

            AlfaRestClient resty = new AlfaRestClient();
            RestParameter authParam = AlfaRestClient.GetBasicAuthParam(apigeeCon.UserName, apigeeCon.Password);
            resty.Parameters.Add(authParam);

            resty.BaseUri = apigeeCon.ServerUrl;
            resty.Timeout = apigeeCon.Timeout;
            resty.ProxyInfo = apigeeCon.ActiveProxyInfo;

            List<string> resourceUris = new List<string>();
            // Fills the single-proxy resource template with the organization and proxy name.
            string resourceUri = ManagementAPIInfo.api.Replace("$org_name", org).Replace("$api_name", apiName);
            resourceUris.Add(resourceUri);

            List<ProxyInfo> revisionsArray = ManagementAPI.GetApiRevisionsAsync(resty, resourceUris).Result;


            if (revisionsArray.Count == 0)
            {
                return null;
            }

            ProxyInfo jRevisions = revisionsArray[0];

            return jRevisions;
        }

        /// <summary>
        /// Asks the management API to create a new revision by POSTing an empty JSON object. It
        /// throws on a non-success status and returns the Revision from the response body. Like
        /// GetRevisionInfo, it stores the connection and organization on the passed context.
        /// </summary>
        private string CreateNextRevision(ApigeeContext apigeeContext, RepositoryConnection apigeeCon, string apiName)
        {
            ApigeeDataConnection consume = apigeeCon.apigeeDataConnection;

            AlfaReference dbConnRef = new AlfaReference(apigeeCon.databaseConnection);

            AlfaInstance dbConInst = apigeeContext.aCntx.GetInstance(dbConnRef);
            string org = dbConInst.GetStrValue("Organization").ToString();

            apigeeContext.apigeeCon = apigeeCon;
            apigeeContext.organization = org;

            AlfaRestClient resty = new AlfaRestClient();
            RestParameter authParam = AlfaRestClient.GetBasicAuthParam(apigeeCon.UserName, apigeeCon.Password);
            resty.Parameters.Add(authParam);

            RestParameter reqBody = new RestParameter();
            reqBody.Name = "body";
            reqBody.Type = RestParameterType.RequestBody;
            reqBody.Value = "{}";
            reqBody.ContentType = "application/json";
            resty.Parameters.Add(reqBody);

            resty.BaseUri = apigeeCon.ServerUrl;
            resty.Timeout = apigeeCon.Timeout;
            resty.ProxyInfo = apigeeCon.ActiveProxyInfo;

            string resourceUri = ManagementAPIInfo.revisions.Replace("$org_name", org).Replace("$api_name", apiName);
            resty.ResourceUri = resourceUri;


            var response = resty.PostSync();
            if (!response.IsSuccessStatusCode)
            {
                throw new AlfaSolutionException(APIExManager.GetExceptionMessage(response, AlfaExtensions.APIGEE, false));
            }

            // .Result blocks the calling thread until the body has been read.
            var data = response.Content.ReadAsStringAsync().Result;

            APIProxy deployment = JsonConvert.DeserializeObject<APIProxy>(data);

            return deployment.Revision;
        }
    }
}
