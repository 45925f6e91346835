/*
 * Links Briritor services to one or more CentraSite registry connections described in an XML
 * configuration, and does its registry work through a CentraSiteRESTApiClient that receives this
 * manager in Init. Most entry points call Init first. The first call loads the configuration,
 * languages and client; later calls only reset the client's per-run results. Several methods set
 * _csConfig.aConnection to each configured connection in turn before a client call or a mapping
 * check, so which connection is selected is shared state that the order of calls depends on.
 * Import reads the fetched services in temp and records new keys in two dictionaries, while
 * rescanning marks dataset rows with connection columns, ReadyToSync/OpenInSR categories and an
 * AssetProvider verdict.
 */
using System;
using System.Collections.Generic;
using Briritor.Extensions.Helpers;
using PrideRen;
using AlfaCore;
using ITPlanSolution;
using QuanoLix;
using System.Globalization;
using Briritor.Extensions.CentraSiteInterface.Data;
using Briritor.Extensions.CentraSiteInterface.Common;
using System.Linq;
using System.Text;
using System.Net.Http;

namespace Briritor.Extensions.CentraSiteInterface
{
    [AlfaClassAttribute("SolutionManagerHandler", "ServiceRegistryManager")]
    public class CentraSiteManager : GenericServiceRegistryManager
    {
        /// <summary>
        /// Loaded from Utility.GetXMLConfig when null. Its aConnection field is the connection the
        /// current operation works on, and loops in several methods overwrite it.
        /// CreateServiceInBriritor and GetExternalUrlFromSR read this field without calling Init,
        /// so an earlier Init or the config-taking constructor must have set it.
        /// </summary>
        public CentraSiteConfig _csConfig;
        /// <summary>
        /// Created only on the full Init path. UpdateAllServiceDetailsFromSR uses it only after
        /// SynchronizeAllServices has run Init.
        /// </summary>
        private CentraSiteRESTApiClient _csClient;
        /// <summary>
        /// Set in Init's finally block, so it turns true even when the first pass throws. The fast
        /// path also needs _csClient, so if the client was never built, the next call runs the full
        /// pass again.
        /// </summary>
        private Boolean bInit = false;

        /// <summary>
        /// These three language fields are loaded together, once, on the Init pass that finds
        /// primaryLang still null.
        /// </summary>
        public CultureInfo primaryLang;
        public CultureInfo currentUILang;
        public List<CultureInfo> dataLangs;

        /// <summary>
        /// Holds the data languages followed by the primary language, appended on the same Init
        /// pass that loads primaryLang.
        /// </summary>
        public List<CultureInfo> allLangs = new List<CultureInfo>();

        /// <summary>
        /// Services read from the registry that CreateServiceInBriritor looks up by key; while it is
        /// null every import fails with "Session expired".
        /// </summary>
        public List<csService> temp;
        /// <summary>
        /// Filled by CreateServiceInBriritor with the new instance's Guid and registry key when the
        /// mapping sets TerminatePrehandOverAssetsInCentraSite; Add throws if a Guid repeats.
        /// </summary>
        public Dictionary<string, string> aGuid_csKey = new Dictionary<string, string>();
        /// <summary>
        /// Filled by CreateServiceInBriritor with the new service's reference and registry key,
        /// right after a master usage instance is created for it.
        /// </summary>
        public Dictionary<AlfaReference, string> aRef_csKey = new Dictionary<AlfaReference, string>();

        /// <summary>
        /// Starts with no fetched services, so CreateServiceInBriritor fails until temp is
        /// assigned.
        /// </summary>
        public CentraSiteManager()
        {
            temp = null;
            aGuid_csKey.Clear();
            aRef_csKey.Clear();
        }

        /// <summary>
        /// With a config given here, Init skips loading it from XML, but it still picks the first
        /// connection when aConnection is unset.
        /// </summary>
        public CentraSiteManager(CentraSiteConfig _csConfig)
        {
            this._csConfig = _csConfig;
        }

        [AlfaMethodAttribute("SolutionManagerHandler", "OnGetDefaultXmlDef")]
        public override string GetDefaultXmlDef()
        {
            return null;
        }

        public override bool IsActive
        {
            get { return true; }
        }

        /// <summary>
        /// Has two paths. Once initialized with a client, it only resets the client's failed list
        /// and sync result and restores config and connection if they were cleared. Otherwise it
        /// also loads the languages and builds a new client.
        /// </summary>
        protected void Init()
        {
            if (bInit && _csClient != null)
            {
                // Replacing these on each call keeps failures and results of the previous
                // operation out of the next operation's SynRes.
                _csClient.failedServices.Clear();
                _csClient.synRes = new SynRes();
                if (_csConfig == null)
                {
                    _csConfig = Utility.GetXMLConfig(this.Cntx);
                }
                if (_csConfig.aConnection == null)
                {
                    // Only fills an unset connection, so one chosen by Init(string) or by a
                    // caller's loop over Connections stays selected.
                    _csConfig.aConnection = _csConfig.Connections[0];
                }
                return;
            }

            try
            {
                if (_csConfig == null)
                {
                    _csConfig = Utility.GetXMLConfig(this.Cntx);
                }
                if (_csConfig.aConnection == null)
                {
                    _csConfig.aConnection = _csConfig.Connections[0];
                }
                // Guarded by primaryLang so the language lists are loaded and appended to allLangs
                // once.
                if (primaryLang == null)
                {
                    primaryLang = AlfaUtils.GetPrimaryLanguage(this.Cntx.ModelSource);
                    dataLangs = AlfaUtils.GetDataLanguages(this.Cntx.ModelSource);
                    currentUILang = AlfaUtils.GetCurrentUILanguage(this.Cntx.ModelSource);
                    if (dataLangs != null)
                    {
                        allLangs.AddRange(dataLangs);
                    }
                    allLangs.Add(primaryLang);
                }
                if (_csConfig != null)
                {
                    // The client gets this manager itself, so it works with the same _csConfig and
                    // selected connection the manager holds.
                    _csClient = new CentraSiteRESTApiClient();
                    _csClient.Init(this);
                }

                else
                {
                    throw new AlfaSolutionException(ExtensionsTr.Translate("The XML object 'CentraSiteManager' could not be found or not active."));
                }
            }

            finally
            {
                // Runs whether or not the body threw, so a failed first pass still counts as
                // initialized.
                bInit = true;
            }
        }

        /// <summary>
        /// Only switches the selected connection to the one whose DB matches the name, which may be
        /// null. It loads nothing, so the config must already be present.
        /// </summary>
        protected void Init(string connectionName)
        {
            _csConfig.aConnection = _csConfig.getConnectionByDB(connectionName);
        }

        /// <summary>
        /// Pulls current details from the registry and writes them onto Briritor services. A
        /// dataset listed in AlfaCSConstants.DataSets that has a SynchronizeWithSR button only gets
        /// that button hidden. A null anObject processes every linked connection and logs the
        /// total. The returned ErrorState is always the empty one created here.
        /// </summary>
        public override ErrorState UpdateAllServiceDetailsFromSR(AlfaPresentationDataSet anObject)
        {
            var error = new ErrorState();
            var count = 0;
            // The legend is created before the button lookup, and only when a dataset is given.
            if (anObject != null && anObject.Legend == null)
            {
                CommonUtils.CreateLegend(Cntx, ref anObject);
            }
            var _syncBtn = anObject?.FindButtonByName("SynchronizeWithSR");
            if (_syncBtn != null && AlfaCSConstants.DataSets.Contains(anObject.Name))
            {
                _syncBtn.Visible = false;
            }
            else
            {
                var svcRef = anObject?.BaseReference;
                var conLnk = false;
                var svcTypID = Cntx.GetClassId("Service");
                // conLnk is true when the dataset is based on a single Service object. The run is
                // then limited to that service's usages and results.
                if (!AlfaReference.IsNullOrEmpty(svcRef) && svcTypID == svcRef.ClassId)
                {
                    conLnk = true;
                }

                // Reloads the configuration on every call, replacing any earlier _csConfig
                // together with its selected connection.
                _csConfig = Utility.GetXMLConfig(this.Cntx);
                var _integrationConnections = DBQuery.GetAllSyncICU(Cntx, "CentraSite_DBConnection");
                if (conLnk)
                {
                    // References are compared by their string forms, since usage objects and the
                    // dataset reference are separate instances.
                    _integrationConnections.RemoveAll(ic => !ic.Object.ToString().Equals(svcRef.ToString()));
                    if (_integrationConnections.Count == 0)
                    {
                        // The single service has no CentraSite usage, so the method returns before
                        // any registry call.
                        return error;
                    }
                }

                // Groups usages by connection reference, one group per connection. For example,
                // usages A and B on connection 1 and C on connection 2 make two groups and two
                // registry pulls.
                var icus = _integrationConnections.GroupBy(p => p.Connection).Select(p => p);

                List<csService> _apis = new List<csService>();
                foreach (var icu in icus)
                {
                    List<string> _dbConns = new List<string>();
                    _dbConns.Add(icu.Key.ToRefString());
                    // Resolves the connection instance of the group key; only the first result is
                    // read.
                    IList<CentraSiteDBConnection> _dbConnections = CentraSiteDBConnection.GetCetraSiteDBConnectionByRef(_dbConns, Cntx);
                    if (_dbConnections != null && _dbConnections.Count != 0)
                    {
                        // A connection is pulled for a single-service link, when its
                        // AutoServiceUpdate flag is set, or when no dataset was given.
                        if (conLnk || _dbConnections[0].AutoServiceUpdate || anObject == null)
                        {
                            // The connection is matched by name; when none matches, the
                            // connection is skipped and nothing is synchronized for it.
                            var dbConn = _csConfig.Connections.FirstOrDefault(con => con.Name.Equals(_dbConnections[0].Connection));
                            if (dbConn == null)
                            {
                                continue;
                            }
                            _csConfig.aConnection = dbConn;
                            // SynchronizeAllServices runs Init again; on that fast path the
                            // just-selected aConnection is kept and the client's results are reset
                            // before the pull.
                            _apis.AddRange(SynchronizeAllServices());
                        }
                    }
                }
                if (_apis.Count > 0)
                {
                    // Ties each fetched service back to a Briritor object through the usages'
                    // external IDs.
                    GetAlfaMasterRef(_apis, _integrationConnections);

                    //Remove service is direct update is done from link
                    if (conLnk)
                    {
                        // Besides keeping only the linked service, this also drops every fetched
                        // service that found no Briritor object.
                        _apis.RemoveAll(s => s.AlfaRef == null || !s.AlfaRef.ToString().Equals(svcRef.ToString()));
                    }
                    // When nothing was fetched this line is skipped and count stays 0.
                    count = _csClient.UpdateServicesFromCentraSite(_apis);
                }
                // The total is logged only for runs without a dataset.
                if (anObject == null)
                {
                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("*** Total number of technical services synchronized: {0}"), count),
                        Cntx.LogWriter, AlfaLogEntryType.WARNING);
                }
            }
            return error;
        }

        /// <summary>
        /// Copies the Briritor object onto each fetched service whose key matches a usage's external
        /// ID. When two usages share an ID, the later one wins. Services with no match keep a null
        /// AlfaRef.
        /// </summary>
        private void GetAlfaMasterRef(List<csService> _apis,
            IntegrationConnectionUsageArray _integrationConnections)
        {
            for (int x = 0; x < _integrationConnections.Count; x++)
            {
                IntegrationConnectionUsage iConnection = _integrationConnections[x];
                // Only the first fetched service with this key receives the object, even if
                // several connections returned the same key.
                var api = _apis.FirstOrDefault(s => s.key.Equals(iConnection.ExternalID));

                if (api != null)
                {
                    api.AlfaRef = iConnection.Object;
                }
            }
        }

        /// <summary>
        /// Fills anObject's dataset with registry services, optionally limited by orgaIDs and
        /// userIDs, which go to the client unchanged. A null result means success or no CentraSite
        /// connection in conns. Failures are caught, logged and returned as an ErrorState.
        /// </summary>
        public override ErrorState GetServicesFromSR(AlfaPresentationDataSet anObject, AlfaRefArray conns, List<string> orgaIDs, List<string> userIDs)
        {
            ErrorState error = null;
            try
            {
                Init();
                int conId = Cntx.GetClassId("CentraSite_DBConnection");
                var ds = anObject.DataSet;
                List<string> lstDB = new List<string>();
                // Keeps only references of the CentraSite connection class. For example, conns
                // holding one CentraSite connection X and one other object Y queries only the
                // configured connection whose csDBCon.REFSTR equals X.
                if (conns != null && conns.Count > 0)
                {
                    for (int i = 0; i < conns.Count; i++)
                    {
                        if (conns[i].ClassId == conId)
                        {
                            lstDB.Add(conns[i].ToString());
                        }
                    }
                    // Connections were given but none were CentraSite ones, so nothing is listed
                    // and null is returned.
                    if (lstDB.Count == 0)
                    {
                        return error;
                    }
                }

                List<csService> _apis = new List<csService>();
                foreach (var conn in _csConfig.Connections)
                {
                    // Selected before the skip check, so after the loop the last configured
                    // connection stays selected even if it was skipped.
                    _csConfig.aConnection = conn;
                    if (lstDB.Count > 0 && !lstDB.Contains(conn.csDBCon.REFSTR))
                    {
                        continue;
                    }
                    _apis.AddRange(_csClient.GetAllServices(orgaIDs, userIDs));
                }

                // Marks the services that are already linked to a Briritor object, and whether that
                // link is the master, before the rows are written.
                GetAlfaRef(_apis);
                // The client writes the services, now carrying their Briritor link details, into
                // the dataset rows.
                _csClient.ReadResponse(_apis, ds);
            }

            catch (Exception ex)
            {
                error = new ErrorState();
                error.Message = APIExManager.GetExceptionMessage(ex, AlfaExtensions.CentraSite);
                error.Error = AppError.Error;
                FileHelper.WriteLogs(error.Message, Cntx.LogWriter, AlfaLogEntryType.ERROR);
            }
            return error;
        }

        /// <summary>
        /// Fetches usages for all service keys in one query and copies object, master flag and
        /// usage reference onto the first service with the matching key. Services without a usage
        /// keep their defaults.
        /// </summary>
        private void GetAlfaRef(List<csService> LstSvcs)
        {
            List<IntegrationConnectionUsageInfo> _integrationconnections =
                DBQuery.GetExistingAPIs(this.Cntx, LstSvcs.Select(s => s.key).ToList());
            for (int x = 0; x < _integrationconnections.Count; x++)
            {
                IntegrationConnectionUsageInfo iConnection = _integrationconnections[x];
                var api = LstSvcs.FirstOrDefault(s => s.key.Equals(iConnection.ExternalID));

                if (api != null)
                {
                    api.AlfaRef = iConnection.Object;
                    api.IsMasterRepository = iConnection.IsMaster;
                    api.usageRef = iConnection.Reference;
                }
            }
        }

        /// <summary>
        /// Recomputes the registry state of every service row. It fills connection columns and adds
        /// sub-rows for extra connections, marks ReadyToSync per configured connection, then
        /// colours linked rows. It returns null when no row has any usage, otherwise an empty
        /// ErrorState.
        /// </summary>
        public override ErrorState RescanServices(AlfaDataSet ds)
        {
            //Get the integrationconnection usage for each service in dataset
            Init();
            ds.AddColumn("AssetProvider", AlfaValueType.String, false);
            ds.Info.CreateColInfo(ExtensionsTr.Translate("Asset Provider"), ds.GetColIndex("AssetProvider"));
            // The later steps write DBConnection, DBConnRef and ICURef, so the service columns are
            // added when DBConnection is missing.
            if (ds.GetColIndex("DBConnection") < 0)
            {
                ServiceDataSet.AddColumns(ds);
            }
            List<string> lstRefs = new List<string>();
            for (int i = 0; i < ds.Count; i++)
            {
                lstRefs.Add(ds[i].Reference.ToString());
            }

            // One query returns the usages of every row, and the helpers below filter it per row.
            var _integrationConnections = DBQuery.GetExistingUsageInfo(this.Cntx, lstRefs);
            if (_integrationConnections.Count == 0)
            {
                return null;
            }

            CreateServicesGroupedByServiceDataSet(ds, _integrationConnections);

            // Each pass checks rows against one connection's asset type mappings, so a row can
            // become ready through any configured connection.
            foreach (var conn in _csConfig.Connections)
            {
                _csConfig.aConnection = conn;
                SetReadyToSync(ds, _integrationConnections);
            }

            setSynchronozedServiceColor(ds);

            return new ErrorState();
        }

        /// <summary>
        /// Spreads each service's usages over rows. The master usage fills the row's own connection
        /// columns, and each other usage adds a sub-row with the same reference and values but its
        /// own connection. For example, master on A plus a usage on B gives a parent row for A and
        /// one sub-row for B. With several masters, the last one's values remain.
        /// </summary>
        private void CreateServicesGroupedByServiceDataSet(AlfaDataSet ds, List<IntegrationConnectionUsageInfo> _integrationConnections)
        {
            for (int i = 0; i < ds.Count; i++)
            {
                var serRef = ds[i].Reference.ToString();
                foreach (var x in _integrationConnections.Where(s => s.Object.ToString().Equals(serRef)).ToList())
                {
                    if (x.IsMaster)
                    {
                        ds[i].Values[ds.GetColIndex("DBConnection")].Set(x.Name);
                        ds[i].Values[ds.GetColIndex("DBConnRef")].Set(x.Connection);
                        ds[i].Values[ds.GetColIndex("ICURef")].Set(x.Reference);
                    }
                    else
                    {
                        AlfaDataSetRow newRow = ds[i].CreateSubRow();
                        newRow.Reference = ds[i].Reference;
                        // All values are copied first, and then the three connection columns are
                        // overwritten, so the sub-row differs only there.
                        newRow.Values.Set(ds[i].Values);
                        newRow.Values[ds.GetColIndex("DBConnection")].Set(x.Name);
                        newRow.Values[ds.GetColIndex("DBConnRef")].Set(x.Connection);
                        newRow.Values[ds.GetColIndex("ICURef")].Set(x.Reference);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the Briritor key to the registry for services that got a CentraSite connection in
        /// the current transaction. The refs argument is not read. Returns 0 when there is no
        /// active transaction or no such connection.
        /// </summary>
        public override int UpdateServicesInSR(AlfaRefArray refs)
        {
            Init();
            int count = 0;
            AlfaRefArray arrArefs = new AlfaRefArray();
            var intInsts = this.Cntx.ModelSource.GetActiveTransaction()?.CreatedInstances;
            if (intInsts == null)
            {
                return 0;
            }
            foreach (AlfaInstance inst in intInsts)
            {
                AlfaStrValue strVal = inst.GetStrValue("Type");
                if (strVal != null && strVal.ToString().Equals("CentraSite_DBConnection"))
                {
                    arrArefs.Add(inst.Reference);
                }
            }

            if (arrArefs.Count == 0)
            {
                return count;
            }
            AlfaRefArray arrArefs1 = new AlfaRefArray();
            foreach (AlfaReference aAref in arrArefs)
            {
                AlfaInstance inst = this.Cntx.GetInstance(aAref);
                // Each such instance's Object value is the linked service, and the client receives
                // those service references.
                arrArefs1.Add(new AlfaReference(inst.GetValue("Object").ToString()));
            }

            try
            {
                count = _csClient.UpdateService(arrArefs1);
            }
            catch (Exception ex)
            {
                // Any client failure is rethrown with the combined messages of the whole exception
                // chain.
                throw new AlfaSolutionException(ExtensionsTr.Translate("The update of the Briritor key in CentraSite was not successful") + ": " + ex.GetCombinedMessageFromAllExceptions());
            }
            return count;
        }

        /// <summary>
        /// Asks the registry to synchronize the given objects, passing only those with at least one
        /// CentraSite connection usage. With none, it returns the references of a new empty dataset
        /// without running Init. A null client result also gives an empty array.
        /// </summary>
        public override AlfaRefArray SynchronizeServices(AlfaRefArray refs, AlfaActionInfo anInfo)
        {
            var ds = new AlfaDataSet();

            AlfaRefArray arrArefs = new AlfaRefArray();
            AlfaRefArray arrArefs1 = new AlfaRefArray();

            for (int i = 0; i < refs.Count; i++)
            {
                var es = IntegrationConnectionManager.GetObjectConnections(this.Cntx, refs[i], "CentraSite_DBConnection");
                if (es.Count > 0)
                {
                    arrArefs.Add(refs[i]);
                }
            }
            if (arrArefs.Count == 0)
            {
                return ds.GetRowsReferences();
            }
            Init();
            var resList = _csClient.SynchronizeServices(arrArefs, AlfaReference.Empty);
            if (resList != null)
            {
                foreach (AlfaReference itm in resList)
                {
                    arrArefs1.Add(itm);
                }
            }
            return arrArefs1;
        }

        /// <summary>
        /// Creates a Briritor Service from dataset row iRow and the matching fetched registry
        /// service, then adds it to compRef's Services relation. It returns Empty before creating
        /// anything when the row's DBConnection is not in the configuration. Any failure inside is
        /// rethrown wrapped with the import message.
        /// </summary>
        public override AlfaReference CreateServiceInBriritor(AlfaReference compRef, AlfaDataSet ds, int iRow)
        {
            string dbConnection = ds.GetString(iRow, "DBConnection");
            if (_csConfig.getConnectionByDB(dbConnection) == null)
            {
                return AlfaReference.Empty;
            }

            AlfaInstance svcInst = Cntx.CreateInstance("Service");
            try
            {
                if (_csConfig.MultipleInstance)
                {
                    // Only with MultipleInstance is the row's connection selected. Otherwise the
                    // mapping below comes from whichever connection is already selected.
                    Init(dbConnection);
                }
                if (svcInst == null)
                {
                    throw new AlfaSolutionException(ExtensionsTr.Translate("An object of the class Service can not be created."));
                }
                // The asset type mapping is chosen by the row's aStereotype value on the selected
                // connection.
                AssetTypeMapping idtMap = _csConfig.aConnection.AssetTypeMappings.getAssetTypeMappingByAlfaStereotype(ds.GetString(iRow, "aStereotype"));
                if (idtMap == null)
                {
                    throw new AlfaSolutionException(ExtensionsTr.Translate("You must define a valid user mapping in the XML element UserMapping in the XML object CentraSiteManager."));
                }

                Utility.UpdateTranslatedDatum(svcInst, "Name", ds.GetValue(iRow, "Name"), primaryLang);
                Utility.UpdateTranslatedDatum(svcInst, "Description", ds.GetValue(iRow, "Description"), primaryLang);
                // Status must be translatable in the primary language, otherwise the error is
                // logged and the import stops.
                if (!Utility.UpdateStateTranslatedDatum(svcInst, "Status", ds.GetValue(iRow, "Status"), primaryLang))
                {
                    string errorMsg = string.Format(ExtensionsTr.Translate("{0} have not been synchronized as the lifecycle information is not available in the primary language {1}."),
                            ds.GetValue(iRow, "Name"), primaryLang.DisplayName);
                    Utility.LogError(errorMsg, "");
                    throw new AlfaSolutionException(errorMsg);
                }

                svcInst.PutValue("Version", ds.GetString(iRow, "Version"));
                svcInst.PutValue("TargetNamespace", ds.GetString(iRow, "Namespace"));
                svcInst.PutValue("Stereotype", ds.GetString(iRow, "aStereotype"));
                string orgKey = ds.GetString(iRow, "OrganizationKey");
                if (!string.IsNullOrWhiteSpace(orgKey))
                {
                    // The responsible organization is set only when the registry organization key
                    // resolves to a Briritor organization.
                    AlfaReference orgRef = Utility.GetAlfaOrgInfo(orgKey, Cntx);
                    if (orgRef != null)
                    {
                        svcInst.PutValue("ResponsibleOrganization", orgRef.ToString());
                    }
                }

                if (temp != null)
                {
                    // Matches the row's SR_ServiceKey against the fetched services. A key that is
                    // no longer present counts as an expired session.
                    var api = temp.Where(s => s.key.Equals(ds.GetString(iRow, "SR_ServiceKey"))).FirstOrDefault();
                    if (api == null)
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("Session expired"));
                    }

                    //Update simple attributes
                    if ((idtMap.AttributeMapping != null) && (api.attributes != null))
                    {
                        foreach (var aMap in idtMap.AttributeMapping)
                        {
                            // The namespace-qualified attribute name is tried first, then the
                            // plain name. For example, a mapping with "ns:A" and "A" uses "ns:A"
                            // when the service has it.
                            Data.Attribute csAttr = api.attributes.Where(s => s.name.Equals(aMap.CentraSiteAttributeWithNamespace)).FirstOrDefault();
                            if (csAttr == null)
                            {
                                csAttr = api.attributes.Where(s => s.name.Equals(aMap.CentraSiteAttribute)).FirstOrDefault();
                            }
                            if (csAttr != null)
                            {
                                object value = Utility.ExtractPropertyValue(csAttr, aMap.aType);
                                // Null extracted values are skipped, so the property keeps
                                // whatever the new instance already holds.
                                if (value != null)
                                {
                                    svcInst.PutValue(aMap.BriritorProperty, value);
                                }
                            }
                        }
                    }
                    //Update complex attributes
                    Utility.UpdateComplexAttributes(svcInst, api, idtMap, this, Utility.DMLCommands.INSERT);

                    // Without the terminate flag, a master usage (last argument true) ties the
                    // service to the registry key on the selected connection. With the flag, only
                    // the Guid-to-key pair is recorded and no usage is created here.
                    if (!idtMap.TerminatePrehandOverAssetsInCentraSite)
                    {
                        IntegrationConnectionManager.CreateUsageInstance(Cntx, svcInst.Reference, new AlfaReference(_csConfig.aConnection.csDBCon.REFSTR), api.key, true);
                        aRef_csKey.Add(svcInst.Reference, api.key);
                    }
                    else
                    {
                        aGuid_csKey.Add(svcInst.Guid, api.key);
                    }
                }
                else
                {
                    throw new AlfaSolutionException(ExtensionsTr.Translate("Session expired"));
                }

                // The relation is added last, after every earlier step has succeeded.
                Cntx.AddRelation(compRef, "Services", svcInst.Reference);
            }
            catch (Exception ex)
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("An error occurred importing the technical service to Briritor") + ": " + ex.GetCombinedMessageFromAllExceptions());
            }
            return svcInst.Reference;
        }

        /// <summary>
        /// Builds the registry view link as the connection's ServiceViewURL with the key appended
        /// directly. A linked row takes the key and connection name from its first usage on the
        /// row's DBConnection. An unlinked row uses the SR_ServiceKey column. It returns null when
        /// either is missing, and when no connection has that name the null URL concatenates as
        /// empty, leaving only the key.
        /// </summary>
        public override string GetExternalUrlFromSR(AlfaDataSet aDS, int index)
        {
            string key = "";
            string dbconn = "";

            if (!aDS[index].Reference.IsEmpty)
            {
                var intCons = DBQuery.GetICUByObject(this.Cntx, aDS[index].Reference.ToString(), aDS.GetString(index, "DBConnection"));
                if (intCons.Count > 0)
                {
                    key = intCons[0].ExternalID;
                    dbconn = Cntx.GetInstance(intCons[0].Connection)?.GetStrValue("Connection")?.ToString();
                }
            }
            else if (aDS.Columns.Contains("SR_ServiceKey"))
            {
                key = aDS.GetString(index, "SR_ServiceKey");
                dbconn = _csConfig.getConnectionByDB(aDS.GetString(index, "DBConnection"))?.Name;
            }
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(dbconn))
            {
                return null;
            }
            return _csConfig.getConnection(dbconn)?.ServiceViewURL + key;
        }

        /// <summary>
        /// Runs Init, then returns the client's full service details for the selected connection.
        /// </summary>
        public List<csService> SynchronizeAllServices()
        {
            Init();
            return _csClient.UpdateAllServiceDetailsfromCS();
        }

        public SynRes SynchronizeOrgFromCentraSiteToBriritor()
        {
            Init();
            SynRes _synRes = new SynRes();
            // Returns the client's organization result directly after Init.
            return _csClient.SyncAndPushOrgsFromCSToAlfa();
        }

        public SynRes SynchronizeUserFromCentraSiteToBriritor()
        {
            Init();
            SynRes _synRes = new SynRes();
            // Returns the client's user result directly after Init.
            return _csClient.SyncAndPushUsersFromCSToAlfa();
        }

        /// <summary>
        /// Pushes Briritor users to the registry only when the user mapping allows creating missing
        /// users; otherwise it returns an empty result. A missing mapping throws.
        /// </summary>
        public SynRes SynchronizeUserFromBriritorToCentraSite()
        {
            Init();
            SynRes _synRes = new SynRes();
            UserMapping _uconf = _csConfig.aConnection.UserMapping;
            if (_uconf == null)
            {
                throw new AlfaSolutionException(ExtensionsTr.Tr(AlfaCSConstants.EMSG_UserMap));
            }
            else
            {
                // The push depends on the mapping flag; when it is off, the empty SynRes created
                // above is returned.
                if (_uconf.BriritorUserSynchronization.CreateMissingUserInCentraSite)
                {
                    _synRes = _csClient.SyncAndPushUsersFromAlfaToCS();
                }
            }
            return _synRes;
        }

        /// <summary>
        /// Appends one reference per CentraSite connection instance to refs, which must not be
        /// null. Nothing is added when there are none.
        /// </summary>
        public override void GetAvailableConnections(AlfaRefArray refs)
        {
            IList<CentraSiteDBConnection> _dbConnections = CentraSiteDBConnection.GetAllCetraSiteDBConnections(Cntx);
            if (_dbConnections != null && _dbConnections.Count > 0)
            {
                foreach (CentraSiteDBConnection conn in _dbConnections)
                {
                    refs.Add(new AlfaReference(conn.REFSTR));
                }
            }
        }

        /// <summary>
        /// Adds one entry per CentraSite connection instance, tagged with the CentraSite extension,
        /// its name and its reference.
        /// </summary>
        public override void GetSynchConnections(List<AlfaExtensionConnection> conns)
        {
            CentraSiteConfig csConfig = CentraSiteConfig.GetConfig(Cntx);
            IList<CentraSiteDBConnection> _dbConnections = CentraSiteDBConnection.GetAllCetraSiteDBConnections(Cntx);
            foreach (CentraSiteDBConnection conn in _dbConnections)
            {
                AlfaExtensionConnection newconn = new AlfaExtensionConnection()
                {
                    Extension = AlfaExtensions.CentraSite,
                    Name = conn.Name,
                    Reference = new AlfaReference(conn.REFSTR)
                };
                conns.Add(newconn);
            }
        }

        /// <summary>
        /// Checks the parent row and its sub-rows against the selected connection. Each row with a
        /// usage for its DBConnRef is tagged CentraSite. A row becomes ReadyToSync when a mapping
        /// has the parent row's status as HandoverStatus and its stereotype as BriritorStereotype,
        /// and the usage has no external ID yet. The objects found are then checked by
        /// CheckAssetRole.
        /// </summary>
        private void SetReadyToSync(AlfaDataSet ds, List<IntegrationConnectionUsageInfo> integrationConnections)
        {
            List<string> dbConAssignedOnjects = new List<string>();
            for (int i = 0; i < ds.Count; i++)
            {
                var serRef = ds[i].Reference.ToString();
                var status = ds.GetString(i, "Status", false);
                var stereotype = ds.GetValue(i, "Stereotype").Datum?.ToString();
                var icupros = integrationConnections.Where(s => s.Object.ToString().Equals(serRef)).ToList();
                AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                rows.Add(ds[i]);
                if (ds[i].Rows != null)
                {
                    rows.AddRange(ds[i].Rows);
                }

                foreach (AlfaDataSetRow row in rows)
                {
                    // Sub-rows carry their own DBConnRef, so each connection of a service is
                    // matched to its own usage.
                    var conRef = row.GetReference(ds.GetColIndex("DBConnRef")).ToString();
                    var icupro = integrationConnections.FirstOrDefault(s => (s.Object.ToString().Equals(serRef))
                                                     && (s.Connection.ToString().Equals(conRef))
                                                     );

                    if (icupro != null)
                    {
                        row.Tag = AlfaExtensions.CentraSite;
                        // For example, a mapping with HandoverStatus "S" and BriritorStereotype
                        // "T" readies a row with status "S", stereotype "T" and an empty
                        // ExternalID. The same row with an ExternalID is already in the registry
                        // and is not readied.
                        if (_csConfig.aConnection.AssetTypeMappings.AssetTypeMapping.Where(s => s.HandoverStatus.Equals(status)
                                                                                            && s.BriritorStereotype.Equals(stereotype)).Any()
                            && string.IsNullOrWhiteSpace(icupro.ExternalID))
                        {
                            // "No" is the veto written by CheckAssetRole, so a service vetoed for
                            // one connection is not readied again by a later connection's pass.
                            if (ds[i].Category != "No")
                            {
                                // Categories are a comma-separated list. This runs once per
                                // connection, so "ReadyToSync" is added only when it is missing.
                                if (!(ds[i].Category?.Split(',') ?? new string[0]).Contains("ReadyToSync"))
                                    ds[i].Category = ds[i].Category == null ? "ReadyToSync" : ds[i].Category + ",ReadyToSync";
                            }
                            else
                            {
                                ds[i].Category = "No";
                            }
                            // The same object can be added once per matching row. The list is only
                            // used for Contains checks.
                            dbConAssignedOnjects.Add(icupro.Object.ToString());
                        }
                    }
                }
            }

            if (dbConAssignedOnjects.Count > 0)
            {
                CheckAssetRole(ds, dbConAssignedOnjects);
            }
        }

        /// <summary>
        /// Confirms ready rows in two stages. First, each service must have owner and organisation
        /// details, with a Briritor user and organisation. Second, the registry owner must be a
        /// providing user of that organisation. Rows that fail become "No" with an Invalid
        /// provider; rows that pass the second stage are marked Valid.
        /// </summary>
        private void CheckAssetRole(AlfaDataSet ds, List<string> dbConAssignedOnjects)
        {
            List<string> readyToSyncSvcs = new List<string>();
            // Only top-level rows are examined, and only those readied in this pass and still
            // carrying ReadyToSync.
            foreach (var row in ds.Rows)
            {
                List<string> aCatList = new List<string>();
                if (row.Category != null)
                {
                    aCatList.AddRange(row.Category.Split(',').ToList());
                }
                if (aCatList.Contains("ReadyToSync") && dbConAssignedOnjects.Contains(row.Reference.ToString()))
                {
                    readyToSyncSvcs.Add(row.Reference.ToString());
                }
            }
            //key=> DB Connection, values => owner keys
            Dictionary<string, HashSet<string>> connOrgs = new Dictionary<string, HashSet<string>>();
            List<ServiceDetails> readySvcsdtl = new List<ServiceDetails>();
            if (readyToSyncSvcs.Count > 0)
            {
                readySvcsdtl = Utility.GetServiceOwnerAndOrganizationInfo(readyToSyncSvcs, _csConfig, Cntx);
                // With no details at all, every ready row gets a null category rather than "No",
                // so a later connection's pass may ready it again. Each row is marked Invalid, and
                // stage 2 is skipped.
                if (readySvcsdtl.Count == 0)
                { 
                    foreach (var key in readyToSyncSvcs)
                    {
                        var row = ds.Rows.FindRowByReference(new AlfaReference(key));
                        if (row != null)
                        {
                            row.Category = null;
                            row.Values[ds.GetColIndex("AssetProvider")].Set("Invalid");
                        }
                    }
                    return;

                }
                

                // A service missing from the returned details is vetoed with "No" and Invalid.
                foreach(var key in readyToSyncSvcs)
                {
                    if (readySvcsdtl.FirstOrDefault(s => s.svcRef.ToString().Equals(key)) == null)
                    {
                        var row = ds.Rows.FindRowByReference(new AlfaReference(key));
                        if(row != null)
                        {
                            row.Category = "No";
                            row.Values[ds.GetColIndex("AssetProvider")].Set("Invalid");

                        }
                    }
                }


                // One owner set per connection, so the registry is asked per connection below.
                foreach (var key in readySvcsdtl.Select(s => s.Connection).Distinct().ToList())
                {
                    connOrgs.Add(key, new HashSet<string>());
                }

                foreach (var x in readySvcsdtl)
                {
                    // Only details with both a Briritor user and organisation give their owner
                    // key. The HashSet keeps each owner once per connection.
                    if (x.userRef != null && x.orgRef != null)
                    {
                        connOrgs[x.Connection].Add(x.csOwnerKey);
                    }
                    else
                    {
                        //remove from ready to sync
                        var row = ds.Rows.FindRowByReference(x.svcRef);
                        if (row != null)
                        {
                            row.Category = "No";
                            row.Values[ds.GetColIndex("AssetProvider")].Set("Invalid");
                        }
                    }
                }
            }
            //Stage 2
            if (connOrgs.Keys.Count > 0)
            {
                // The client returns, for the requested owners, the organisations each one may
                // provide for.
                List<csUser> lstusrorgs = _csClient.getProvidingOrg(connOrgs);
                var usrconproOrgs = new Dictionary<string, List<string>>();

                foreach (var usr in lstusrorgs)
                {
                    if (usr.providingOrganizations != null)
                    {
                        // Keyed by user key; a user returned twice makes Dictionary.Add throw.
                        usrconproOrgs.Add(usr.key, usr.providingOrganizations.Select(s => s.key).ToList());
                    }
                }

                // For example, if owner U provides for {O1, O2}, a service with organisation O2 is
                // Valid and one with O3 becomes No and Invalid. An owner absent from the reply
                // also becomes No and Invalid.
                foreach (var d in readySvcsdtl)
                {
                    if (d.csOwnerKey != null && usrconproOrgs.Keys.Contains(d.csOwnerKey))
                    {
                        if (usrconproOrgs[d.csOwnerKey].Contains(d.csOrgKey))
                        {
                            var row = ds.Rows.FindRowByReference(d.svcRef);
                            if (row != null)
                            {
                                // A valid row only gets its AssetProvider set and keeps its
                                // ReadyToSync category.
                                row.Values[ds.GetColIndex("AssetProvider")].Set("Valid");
                            }
                        }
                        else
                        {
                            var row = ds.Rows.FindRowByReference(d.svcRef);
                            if (row != null)
                            {
                                row.Category = "No";
                                row.Values[ds.GetColIndex("AssetProvider")].Set("Invalid");
                            }
                        }
                    }
                    else
                    {
                        var row = ds.Rows.FindRowByReference(d.svcRef);
                        if (row != null)
                        {
                            row.Category = "No";
                            row.Values[ds.GetColIndex("AssetProvider")].Set("Invalid");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-queries the usages and, for each usage with an external ID, appends OpenInSR to the
        /// row and colours it with the ForeColor and Color HTML strings of its connection instance.
        /// With several such usages, the last connection's colours remain. Only top-level rows are
        /// coloured.
        /// </summary>
        private void setSynchronozedServiceColor(AlfaDataSet ds)
        {
            List<string> lstRefs = new List<string>();
            for (int i = 0; i < ds.Count; i++)
            {
                lstRefs.Add(ds[i].Reference.ToString());
            }

            var _integrationConnections = DBQuery.GetExistingUsageInfo(this.Cntx, lstRefs);
            if (_integrationConnections.Count == 0)
            {
                return;
            }

            for (int i = 0; i < ds.Count; i++)
            {
                var serRef = ds[i].Reference.ToString();
                var icuprvs = _integrationConnections.Where(s => s.Object.ToString().Equals(serRef)).ToList();
                foreach (var pros in icuprvs)
                {
                    if (pros != null && !string.IsNullOrWhiteSpace(pros.ExternalID))
                    {
                        ds[i].Category = ds[i].Category == null ? "OpenInSR" : ds[i].Category + ",OpenInSR";
                        var conn = Cntx.GetInstance(pros.Connection);
                        ds[i].RowInfo = new AlfaDataSetRowInfo(
                            System.Drawing.ColorTranslator.FromHtml(conn.GetStrValue("ForeColor").ToString()),
                            System.Drawing.ColorTranslator.FromHtml(conn.GetStrValue("Color").ToString())
                        );
                        ds[i].RowInfo.FgColor = System.Drawing.ColorTranslator.FromHtml(conn.GetStrValue("ForeColor").ToString());
                    }
                }
            }
        }
    }
}
