/*
 * Loads, for a chosen set of capabilities, the related business functions, services, applications,
 * ICT objects, organisational units, processes and business support records into AlfaDataSets, and
 * answers lookup queries over them. Create must run first: it resets all state, loads the
 * capabilities, then calls the private builders in a fixed order (functions, services,
 * applications, processes, business support), because each builder reads datasets made by the
 * earlier ones and returns early when its input is missing or empty. The Consider* flags choose
 * which builders run, and Maturity chooses how applications and processes are tied to
 * capabilities. The builders also fill four hashtables (function to capability, process to
 * applications, capability to applications, function/ICT pair to support records), which the Get*
 * methods read. The Get* methods return empty arrays or images, not null, when a dataset was not
 * built or a lookup finds nothing.
 */
using System;
using System.Text;
using AlfaCore;
using QuanoLix;
using System.Collections;

namespace ITPlanSolution
{
    public class CapabilityUsage
    {
        /// <summary>
        /// Set once by the constructor; every dataset query, class id lookup and retired-state
        /// lookup goes through it.
        /// </summary>
        private IAlfaContext cntx;
        /// <summary>
        /// Each flag enables one part of Create. bICTObjects and bOrgaUnits are read only inside
        /// CreateApplicationDataSet, and bOrgaUnits only inside the ICT object branch, so
        /// organisational units load only when ICT objects do.
        /// </summary>
        private bool bProcesses = false, bICTObjects = false, bApplications = false, bFunctions = false;
        private bool bServices = false, bOrgaUnits = false, bBusinessSupport = false;
        /// <summary>
        /// Null until Create builds them; Create resets each to null first, so any builder that is
        /// skipped or returns early leaves its dataset null.
        /// </summary>
        private AlfaDataSet dsCap = null, dsFun = null, dsService = null, dsApp = null, dsICT = null, dsOrga = null, dsProcess = null;
        private AlfaDataSet dsBSP = null;
        private CapMaturity maurity = CapMaturity.Maturity3;
        /// <summary>
        /// Maps each function reference to the capability reference whose LevelIDNum is a prefix of
        /// the function's; filled by CreateFunctionDataSet.
        /// </summary>
        private Hashtable funCapHash = new Hashtable();
        /// <summary>
        /// Maps each process reference to an AlfaRefArray of the application references linked to
        /// it; filled by CreateProcessDataSet.
        /// </summary>
        private Hashtable procAppHash = new Hashtable();
        /// <summary>
        /// Maps a capability reference to an AlfaRefArray of application references; filled only
        /// when Maturity is Maturity1.
        /// </summary>
        private Hashtable capAppHash = new Hashtable();
        /// <summary>
        /// Keyed by the string "function_ict" built from the two references' ToString values; each
        /// value is an AlfaRefArray of business support row references.
        /// </summary>
        private Hashtable bspHash = new Hashtable();
        /// <summary>
        /// Replaced in Create by the context's retired state name, then used in every NOT LIKE
        /// filter that excludes retired applications and support records.
        /// </summary>
        private string retState = "Retired";
        /// <summary>
        /// Empty means the service query excludes retired applications; otherwise it keeps only
        /// applications whose ObjectState equals this value.
        /// </summary>
        private string appState = "";
        /// <summary>
        /// DateTime.MinValue turns the filter off; any other value keeps only applications whose
        /// StartDate to EndDate range includes it.
        /// </summary>
        private DateTime appDate = DateTime.MinValue;
        /// <summary>
        /// Same rule as appDate, applied to BusinessSupport StartDate and EndDate in
        /// CreateBusinessSupportDataSet.
        /// </summary>
        private DateTime bspDate = DateTime.MinValue;

        /// <summary>
        /// Only stores the context; no data is loaded until Create is called.
        /// </summary>
        public CapabilityUsage(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }
        public string AppState
        {
            get { return appState; }
            set { appState = value; }
        }
        public DateTime AppDate
        {
            get { return appDate; }
            set { appDate = value; }
        }
        public DateTime BusinessSupportDate
        {
            get { return bspDate; }
            set { bspDate = value; }
        }
        /// <summary>
        /// Read by the builders during Create and again by GetApplicationsByCpability and
        /// GetProcessesByCapability. Changing it between the two makes a Maturity1 query read
        /// capAppHash, which only a Maturity1 Create fills.
        /// </summary>
        public CapMaturity Maturity
        {
            get { return maurity; }
            set { maurity = value; }

        }

        /// <summary>
        /// Under Maturity2 and Maturity3, applications come from the services' providers, so this
        /// needs ConsiderServices, which in turn needs ConsiderFunctions to produce any services.
        /// </summary>
        public bool ConsiderApplications
        {
            get { return bApplications; }
            set { bApplications = value; }
        }

        /// <summary>
        /// Has an effect only if CreateApplicationDataSet runs and gets as far as its ICT object
        /// step.
        /// </summary>
        public bool ConsiderICTObjects
        {
            get { return bICTObjects; }
            set { bICTObjects = value; }
        }
        /// <summary>
        /// Processes are found from the loaded applications, so this does nothing unless the
        /// application dataset is built and not empty.
        /// </summary>
        public bool ConsiderProcesses
        {
            get { return bProcesses; }
            set { bProcesses = value; }
        }
        public bool ConsiderFunctions
        {
            get { return bFunctions; }
            set { bFunctions = value; }
        }
        public bool ConsiderServices
        {
            get { return bServices; }
            set { bServices = value; }
        }
        /// <summary>
        /// Owners are read from the loaded ICT objects, so this also needs ConsiderICTObjects.
        /// </summary>
        public bool ConsiderOrgaUnits
        {
            get { return bOrgaUnits; }
            set { bOrgaUnits = value; }
        }
        /// <summary>
        /// Support records are filtered by the loaded functions, so this needs ConsiderFunctions.
        /// </summary>
        public bool ConsiderBusinessSupport
        {
            get { return bBusinessSupport; }
            set { bBusinessSupport = value; }
        }

        /// <summary>
        /// These getters return null before Create, and after it for any dataset whose builder did
        /// not run.
        /// </summary>
        public AlfaDataSet CapDataSet
        {
            get { return dsCap; }
        }
        public AlfaDataSet FunsDataSet
        {
            get { return dsFun; }
        }
        public AlfaDataSet ServiceDataSet
        {
            get { return dsService; }
        }
        public AlfaDataSet AppDataSet
        {
            get { return dsApp; }
        }
        public AlfaDataSet ICTDataSet
        {
            get { return dsICT; }
        }
        public AlfaDataSet ProcessDataSet
        {
            get { return dsProcess; }
        }
        public AlfaDataSet BusinessSupportDataSet
        {
            get { return dsBSP; }
        }

        public AlfaDataSet OrgaDataSet
        {
            get { return dsOrga; }
        }
        ///////////////////////////////////////////////
        // Access methods
        /////////////////////////////////////////////
        public AlfaRefImageArray GetCapabilities()
        {
            // One image per capability row, using the Name column that Create built from LevelID
            // and Name.
            if (dsCap == null || dsCap.Count == 0) return new AlfaRefImageArray();
            AlfaRefImageArray ret = new AlfaRefImageArray();
            for (int i = 0; i < dsCap.Count; i++) ret.Add(dsCap.GetRefImage(i, "Name"));
            return ret;
        }
        public AlfaRefImageArray GetProcesses()
        {
            if (dsProcess == null || dsProcess.Count == 0) return new AlfaRefImageArray();
            AlfaRefImageArray ret = new AlfaRefImageArray();
            for (int i = 0; i < dsProcess.Count; i++)
            {
                AlfaReference pref = dsProcess[i].Reference;
                // dsProcess comes from a join and can hold one row per process and linked
                // application, so a process already added is skipped and each process appears
                // once.
                if (ret.IndexOf(pref) == -1) ret.Add(dsProcess.GetRefImage(i, "Name"));
            }
            return ret;
        }
        public AlfaRefImageArray GetProcessesByCapability(AlfaReference aCapRef)
        {
            AlfaRefImageArray ret = new AlfaRefImageArray();
            if (dsProcess == null || dsProcess.Count == 0) return ret;
            // Processes are found through applications: first the capability's applications, then
            // every process linked to any of them. Example: the capability's applications are {A1,
            // A2} and process P is linked to A2 and A3, so P is returned once.
            AlfaRefImageArray apps = this.GetApplicationsByCpability(aCapRef);
            if (apps.Count == 0) return ret;
            AlfaRefArray arr = apps.GetReferences();
            // Maturity1 reads the process-to-applications table built in CreateProcessDataSet; a
            // process matches if its application list shares any member with the capability's
            // applications.
            if (this.Maturity == CapMaturity.Maturity1)
            {
                IDictionaryEnumerator enm = procAppHash.GetEnumerator();
                while (enm.MoveNext())
                {
                    AlfaReference key = (AlfaReference)enm.Key;
                    AlfaRefArray val = (AlfaRefArray)enm.Value;
                    if (val.HasIntersection(arr) && !ret.Contains(key))
                    {
                        // Only the first row of the process is needed for its Name image; keys
                        // missing from dsProcess are skipped.
                        int idx = dsProcess.Rows.IndexOf(key);
                        if (idx != -1) ret.Add(dsProcess.GetRefImage(idx, "Name"));
                    }
                }
                return ret;
            }
            // For other maturities each row carries one application in its Application column, so
            // the rows are scanned and matched one by one.
            for (int i = 0; i < dsProcess.Count; i++)
            {
                AlfaReference pref = dsProcess[i].Reference;
                if (ret.IndexOf(pref) == -1)
                {
                    AlfaReference appRef = dsProcess.GetReference(i, "Application");
                    if (arr.Contains(appRef)) ret.Add(dsProcess.GetRefImage(i, "Name"));
                }
            }
            return ret;
        }
        public AlfaRefImageArray GetICTObjectsByCapability(AlfaReference aCapRef)
        {
            AlfaRefImageArray ret = new AlfaRefImageArray();
            if (dsApp == null || dsICT == null || dsICT.Count == 0) return ret;
            // Goes through the capability's applications: each one's ICTObject column is looked up
            // in dsICT, and ret.Contains keeps an ICT object once when several applications share
            // it. Applications or ICT objects missing from their datasets are skipped.
            AlfaRefImageArray apps = this.GetApplicationsByCpability(aCapRef);
            if (apps.Count == 0) return ret;
            for (int i = 0; i < apps.Count; i++)
            {
                int idx = dsApp.Rows.IndexOf(apps[i]);
                if (idx != -1)
                {
                    AlfaReference ictRef = dsApp.GetReference(idx, "ICTObject");
                    if (!ret.Contains(ictRef))
                    {
                        idx = dsICT.Rows.IndexOf(ictRef);
                        if (idx != -1) ret.Add(dsICT.GetRefImage(idx, "Name"));
                    }
                }
            }
            return ret;
        }
        public AlfaRefImageArray GetICTObjects()
        {
            if (dsICT == null || dsICT.Count == 0) return new AlfaRefImageArray();
            // Images are built from the Name column, then RemoveDuplications drops repeated
            // entries.
            AlfaRefImageArray ret = dsICT.GetRefImages("Name",true);
            ret.RemoveDuplications();
            return ret;
        }
        public AlfaRefImage GetICTObject(AlfaReference anICTObject)
        {
            if (dsICT == null || dsICT.Count == 0) return new AlfaRefImage();
            int idx = dsICT.Rows.IndexOf(anICTObject);
            if (idx == -1) return new AlfaRefImage();
            return dsICT.GetRefImage(idx, "Name");
        }
        public AlfaRefImage GetICTObjectOwner(AlfaReference anICTObject)
        {
            // Both the ICT and organisational unit datasets must be present and non-empty; each
            // step below returns an empty image when its lookup fails.
            if (dsICT == null || dsICT.Count == 0 || dsOrga == null || dsOrga.Count == 0) return new AlfaRefImage();
            int idx = dsICT.Rows.IndexOf(anICTObject);
            if (idx == -1) return new AlfaRefImage();
            // The ICT row's Owner reference is resolved against dsOrga to get the unit's Name
            // image.
            AlfaReference orgaRef = dsICT.GetReference(idx, "Owner");
            if (orgaRef.IsEmpty) return new AlfaRefImage();
            idx = dsOrga.Rows.IndexOf(orgaRef);
            if (idx == -1) return new AlfaRefImage();
            return dsOrga.GetRefImage(idx, "Name");
        }
        public AlfaRefImageArray GetOrgaUnits()
        {
            if (dsOrga == null || dsOrga.Count == 0) return new AlfaRefImageArray();
            AlfaRefImageArray ret = dsOrga.GetRefImages("Name",true);
            ret.RemoveDuplications();
            return ret;
        }
        public AlfaRefImageArray GetICTObjectsByOrgaUnit(AlfaReference anOrgaUnit)
        {
            AlfaRefImageArray ret = new AlfaRefImageArray();
            if (dsICT == null || dsICT.Count == 0) return ret;
            // Scans every ICT row and compares Owner directly, so this needs only dsICT and works
            // even when organisational units were not loaded.
            for (int i = 0; i < dsICT.Count; i++)
            {
                AlfaReference orgaRef = dsICT.GetReference(i, "Owner");
                if (orgaRef.Equals(anOrgaUnit)) ret.Adjoin(dsICT.GetRefImage(i, "Name", "",true));
            }
            return ret;
        }
        public AlfaRefImage GetOrgaUnit(AlfaReference anOrgaRef)
        {
            if (dsOrga == null || dsOrga.Count == 0) return new AlfaRefImage();
            int idx = dsOrga.Rows.IndexOf(anOrgaRef);
            if (idx == -1) return new AlfaRefImage();
            return dsOrga.GetRefImage(idx, "Name");
        }
        public AlfaRefImage GetICTObjectByApplication(AlfaReference anApp)
        {
            if (dsApp == null || dsICT == null) return new AlfaRefImage();
            // Two-step lookup: application row, then its ICTObject reference, then that ICT row's
            // Name; an empty image comes back at any failed step.
            int idx = dsApp.Rows.IndexOf(anApp);
            if (idx == -1) return new AlfaRefImage();
            AlfaReference ictRef = dsApp.GetReference(idx, "ICTObject");
            if (ictRef.IsEmpty) return new AlfaRefImage();
            idx = dsICT.Rows.IndexOf(ictRef);
            if (idx == -1) return new AlfaRefImage();
            return dsICT.GetRefImage(idx, "Name");
        }
        public AlfaReference GetFunctionCapability(AlfaReference aFunRef)
        {
            AlfaReference capRef = (AlfaReference)funCapHash[aFunRef];
            // Because a function missing from funCapHash maps to itself, it only matches a
            // capability with the same reference in the comparisons that call this method.
            if (capRef == null) return aFunRef; /// leaf functions inherit capability to itself
            return capRef;
        }
        public AlfaRefImageArray GetFunctionsByCapability(AlfaReference aCapRef)
        {
            if (dsFun == null) return new AlfaRefImageArray();
            AlfaRefImageArray ret = new AlfaRefImageArray();
            // Reverse lookup over the whole function-to-capability table; results follow Hashtable
            // enumeration order, not dataset order.
            IDictionaryEnumerator enm = funCapHash.GetEnumerator();
            while (enm.MoveNext())
            {
                AlfaReference key = (AlfaReference)enm.Key;
                AlfaReference val = (AlfaReference)enm.Value;
                if (val.Equals(aCapRef))
                {
                    int idx = dsFun.Rows.IndexOf(key);
                    if (idx != -1) ret.Add(dsFun.GetRefImage(idx, "Name"));
                }
            }
            return ret;
        }
        public AlfaRefImageArray GetFunctionsByApplication(AlfaReference aCapRef, AlfaReference appRef)
        {
            // Returns the functions the given application provides through services whose function
            // belongs to the capability aCapRef; functions not in dsFun are skipped.
            if (dsFun == null || dsService == null) return new AlfaRefImageArray();
            AlfaRefImageArray ret = new AlfaRefImageArray();
            for (int i = 0; i < dsService.Count; i++)
            {
                AlfaReference provRef = dsService.GetReference(i, "Provider");
                if (provRef.Equals(appRef))
                {
                    AlfaReference funRef = dsService.GetReference(i, "Function");
                    if (!ret.Contains(funRef) && this.GetFunctionCapability(funRef).Equals(aCapRef))
                    {
                        int idx = dsFun.Rows.IndexOf(funRef);
                        if (idx != -1) ret.Add(dsFun.GetRefImage(idx, "Name"));
                    }
                }
            }
            return ret;
        }
        public AlfaRefImageArray GetApplicationsByCpability(AlfaReference aCapRef)
        {
            AlfaRefImageArray ret = new AlfaRefImageArray();
            // Maturity1 reads the precomputed capability-to-applications table; applications no
            // longer in dsApp are dropped.
            if (this.Maturity == CapMaturity.Maturity1)
            {
                if (dsApp == null) return ret;
                AlfaRefArray arr = (AlfaRefArray)capAppHash[aCapRef];
                if (arr == null || arr.Count == 0) return ret;
                for (int j = 0; j < arr.Count; j++)
                {
                    int idx = dsApp.Rows.IndexOf(arr[j]);
                    if (idx != -1) ret.Add(dsApp.GetRefImage(idx, "Name"));
                }
                return ret;
            }
            // Other maturities scan the services: a service counts if its function maps to the
            // capability, and its Provider is added once. Example: services (F1 provided by A1)
            // and (F2 provided by A1), both functions under the capability, give A1 once.
            if (dsApp == null || dsService == null) return ret;
            for (int i = 0; i < dsService.Count; i++)
            {
                AlfaReference funRef = dsService.GetReference(i, "Function");
                // Empty function references are skipped because GetFunctionCapability would return
                // the empty reference itself.
                if (!funRef.IsEmpty && this.GetFunctionCapability(funRef).Equals(aCapRef))
                {
                    AlfaReference provRef = dsService.GetReference(i, "Provider");
                    if (!ret.Contains(provRef))
                    {
                        int idx = dsApp.Rows.IndexOf(provRef);
                        if (idx != -1) ret.Add(dsApp.GetRefImage(idx, "Name"));
                    }
                }
            }
            return ret;
        }

        public AlfaRefImageArray GetApplicationsByICTObjects(AlfaReference anICTObj)
        {
            if (dsApp == null) return new AlfaRefImageArray();
            AlfaRefImageArray ret = new AlfaRefImageArray();
            // Linear scan over every application row comparing its ICTObject; no de-duplication is
            // done here.
            for (int i = 0; i < dsApp.Count; i++)
            {
                AlfaReference ictRef = dsApp.GetReference(i, "ICTObject");
                if (anICTObj.Equals(ictRef)) ret.Add(dsApp.GetRefImage(i, "Name"));
            }
            return ret;
        }
        public AlfaRefImageArray GetApplicationsByProcess(AlfaReference aProc)
        {
            if (dsProcess == null || dsApp == null) return new AlfaRefImageArray();
            AlfaRefImageArray ret = new AlfaRefImageArray();
            // Uses the process-to-applications table, so no rows are scanned; an unknown process
            // gives an empty result.
            AlfaRefArray arr = (AlfaRefArray)procAppHash[aProc];
            if (arr == null) return ret;
            for (int i = 0; i < arr.Count; i++)
            {
                int idx = dsApp.Rows.IndexOf(arr[i]);
                if (idx != -1) ret.Add(dsApp.GetRefImage(idx, "Name"));
            }
            return ret;
        }
        public AlfaRefImageArray GetApplicationsByFunction(AlfaReference aFun)
        {
            if (dsApp == null || dsService == null) return new AlfaRefImageArray();
            AlfaRefImageArray ret = new AlfaRefImageArray();

            // Collects the providers of every service for this function, each provider at most
            // once and only if it is in dsApp.
            for (int i = 0; i < dsService.Count; i++)
            {
                AlfaReference funRef = dsService.GetReference(i, "Function");
                if (aFun.Equals(funRef))
                {
                    AlfaReference provRef = dsService.GetReference(i, "Provider");
                    if (!ret.Contains(provRef))
                    {
                        int idx = dsApp.Rows.IndexOf(provRef);
                        if (idx != -1) ret.Add(dsApp.GetRefImage(idx, "Name"));
                    }
                }
            }
            return ret;
        }
        public AlfaRefImageArray GetICTObjectsByProcess(AlfaReference aProc)
        {
            if (dsProcess == null || dsApp == null || dsICT == null) return new AlfaRefImageArray();
            AlfaRefImageArray ret = new AlfaRefImageArray();
            AlfaRefArray arr = (AlfaRefArray)procAppHash[aProc];
            if (arr == null) return ret;
            for (int i = 0; i < arr.Count; i++)
            {
                // Each linked application's ICT object is resolved; applications without a known
                // ICT object give empty images, which are skipped.
                AlfaRefImage ret2 = this.GetICTObjectByApplication(arr[i]);
                if (!ret2.IsEmpty) ret.Adjoin(ret2);
            }
            return ret;
        }
        public AlfaRefArray GetICTFunctionBusinessSupport(AlfaReference aFun, AlfaReference anICT)
        {
            // The key must be built exactly as in CreateBusinessSupportDataSet. When found, the
            // array stored in the table is returned as is, so a caller that changes it changes
            // what later calls see.
            string key = aFun.ToString() + "_" + anICT.ToString();
            AlfaRefArray ret = (AlfaRefArray)bspHash[key];
            if (ret == null) return new AlfaRefArray();
            return ret;
        }

        ////////////////////////////////////////////////////
        // dataset creation
        //

        public void Create(AlfaRefArray capRefs)
        {
            // Everything is reset so that a second Create with fewer flags does not leave datasets
            // or table entries from an earlier run.
            dsCap = null;
            dsFun = null;
            dsService = null;
            dsApp = null;
            dsICT = null;
            dsOrga = null;
            dsProcess = null;
            dsBSP = null;

            funCapHash.Clear();
            procAppHash.Clear();
            capAppHash.Clear();
            bspHash.Clear();

            // Read once per Create; every NOT LIKE filter in the builders uses it.
            retState = ObjectStateManager.GetRetiredStateName(cntx);

            // Capabilities are ordered by LevelIDNum, then LevelID and Name are joined into Name.
            // The order matters for the prefix matches in the builders, which stop at the first
            // match: with capabilities 1 and 1.2 both selected, a function 1.2.3 is assigned to 1,
            // since a prefix sorts before the longer strings that extend it.
            dsCap = cntx.GetDataSet(capRefs, "LevelIDNum,LevelID,Name", "LevelIDNum");
            dsCap.JoinColumns("LevelID,Name", "Name");

            // The order is required: services need functions, applications need services except
            // for stand-alone Maturity1 applications, processes need applications, and business
            // support needs functions.
            if (bFunctions) CreateFunctionDataSet();
            if (bServices) CreateServiceDataSet();
            if (bApplications) CreateApplicationDataSet();
            if (bProcesses) CreateProcessDataSet();
            if (bBusinessSupport) CreateBusinessSupportDataSet();
        }


        /// <summary>
        /// Two queries: the first finds the LevelIDNum of each given reference, the second fetches
        /// every row of the class whose LevelIDNum starts with one of those, which yields the given
        /// items plus everything below them. It returns null when none of the references is found.
        /// </summary>
        private AlfaDataSet CreateCapabilityDataSet(string aClassName, AlfaRefArray capRefs)
        {
            AlfaSql sqlCap = new AlfaSql(aClassName, "LevelIDNum");
            // The Where strings use a prefix form: the operator follows the opening parenthesis
            // and applies to every term up to the matching closing one.
            sqlCap.Where = "(OR";
            for (int i = 0; i < capRefs.Count; i++)
            {
                sqlCap.Where += " RefStr = '" + capRefs[i] + "'";
            }
            sqlCap.Where += ")";

            AlfaDataSet tmpDs = cntx.GetDataSet(sqlCap);
            if (tmpDs.Count == 0) return null;

            sqlCap = new AlfaSql(aClassName, "LevelIDNum,LevelID,Name", "LevelIDNum");
            sqlCap.Where = "(OR";
            for (int i = 0; i < tmpDs.Count; i++)
            {
                sqlCap.Where += " LevelIDNum like '" + tmpDs.GetString(i, "LevelIDNum") + "%' ";
            }
            sqlCap.Where += " )";

            AlfaDataSet ret = cntx.GetDataSet(sqlCap);
            ret.JoinColumns("LevelID,Name", "Name");

            return ret;

        }
        private void CreateFunctionDataSet()
        {
            if (dsCap == null || dsCap.Count == 0) return;
            // Only capability rows of class Domain are expanded into BusinessFunction descendants
            // by LevelIDNum prefix; other capability rows stand for themselves.
            int domainClassId = cntx.GetClassId("Domain");
            AlfaSql sqlFun = new AlfaSql("BusinessFunction", "LevelIDNum,LevelID,Name", "LevelIDNum");
            string where = "";
            for (int i = 0; i < dsCap.Count; i++)
            {
                // One LIKE term per Domain row; an empty string afterwards means no Domain
                // capabilities were selected.
                if (dsCap[i].Reference.ClassId == domainClassId) where += " LevelIDNum like '" + dsCap.GetString(i, "LevelIDNum") + "%'";

            }
            if (where != "")
            {
                where = "(OR" + where + ")";
                sqlFun.Where = where;
                dsFun = cntx.GetDataSet(sqlFun);
                dsFun.JoinColumns("LevelID,Name", "Name");
                for (int i = 0; i < dsCap.Count; i++)
                {
                    // Non-Domain capabilities are added as functions themselves, unless the query
                    // already returned them, so no reference appears twice.
                    if (dsCap[i].Reference.ClassId != domainClassId && dsFun.Rows.IndexOf(dsCap[i].Reference) == -1) dsFun.Rows.Add(dsCap[i]);
                }
            }
            else dsFun = dsCap;
            // Process functions
            for (int i = 0; i < dsFun.Count; i++)
            {
                AlfaReference funRef = dsFun[i].Reference;
                string levelIdNum = dsFun.GetString(i, "LevelIDNum");
                for (int j = 0; j < dsCap.Count; j++)
                {
                    string levelIdNum2 = dsCap.GetString(j, "LevelIDNum");
                    if (levelIdNum.StartsWith(levelIdNum2))
                    {
                        funCapHash.Add(funRef, dsCap[j].Reference);
                        break;
                    }
                }
            }
        }
        private void CreateServiceDataSet()
        {
            if (dsFun == null || dsFun.Count == 0) return;
            // The inner joins drop any service whose function, provider application, that
            // application's ICT object or the object's owner unit cannot be joined.
            AlfaSql sqlSrv = new AlfaSql("BusinessService", "BusinessFunction.Name,BusinessService.Function,BusinessService.Provider,BusinessService.CostCoverage,Application.ICTObject,ICTObject.Owner", "");
            sqlSrv.Join = "InnerJoin BusinessFunction ON BusinessService.Function = BusinessFunction.RefStr\r\n" +
              "InnerJoin Application ON BusinessService.Provider = Application.RefStr\r\n" +
              "InnerJoin ICTObject ON Application.ICTObject = ICTObject.RefStr\r\n" +
              "InnerJoin OrgaUnit ON ICTObject.Owner = OrgaUnit.RefStr";
            sqlSrv.Where = "(AND Application.ICTObject IS NOT NULL ";
            // No state given: retired applications are left out. State given: only applications in
            // exactly that state are kept.
            if (this.appState == "")
            {
                sqlSrv.Where += "Application.ObjectState NOT LIKE '" + retState + "' Application.ICTObject IS NOT NULL ";
            }
            else
            {
                sqlSrv.Where += "Application.ObjectState = '" + this.appState + "' ";
            }
            if (this.appDate != DateTime.MinValue)
            {
                // The date is formatted for the model's database driver and must lie between the
                // application's StartDate and EndDate.
                string dt = AlfaSql.GetDateSql(this.appDate, cntx.ModelSource.DatabaseDriver);
                sqlSrv.Where += "Application.StartDate <= " + dt + " Application.EndDate >= " + dt + " ";
            };
            // Keeps only services whose function is one of the loaded function rows, passed as a
            // comma-separated list of references.
            sqlSrv.Where += "BusinessService.Function ContainsOR '" + dsFun.GetRowsReferences().ToCommaString() + "'";
            sqlSrv.Where += ")";
            dsService = cntx.GetDataSet(sqlSrv);
            // The short column names are the ones the Get* methods and the later builders read.
            dsService.RenameColumn("BusinessFunction.Name", "FunctionName");
            dsService.RenameColumn("BusinessService.Function", "Function");
            dsService.RenameColumn("BusinessService.Provider", "Provider");
            dsService.RenameColumn("BusinessService.CostCoverage", "CostCoverage");
            dsService.RenameColumn("Application.ICTObject", "ICTObject");
            dsService.RenameColumn("ICTObject.Owner", "ICTObjectOwner");

        }
        private void CreateApplicationDataSet()
        {
            if (this.Maturity == CapMaturity.Maturity1)
            {
                // Without services, Maturity1 finds applications through their Domain: non-retired
                // applications with an ICT object whose domain's LevelIDNum starts with any
                // selected capability's LevelIDNum.
                if (dsService == null)
                {// stand-alone applications
                    AlfaSql sqlApp = new AlfaSql("Application", "Application.Name,Application.Version,Application.ICTObject,Domain.LevelIDNum", "Application.Name,Application.Version");
                    sqlApp.Join = "InnerJoin Domain ON Domain.REFSTR = Application.Domain";
                    sqlApp.Where = "(AND Application.ICTObject IS NOT NULL Application.ObjectState NOT LIKE '" + retState + "' ";
                    sqlApp.Where += "(OR";
                    for (int i = 0; i < dsCap.Count; i++)
                    {
                        sqlApp.Where += " Domain.LevelIDNum LIKE '" + dsCap.GetString(i, "LevelIDNum") + "%'";
                    }
                    sqlApp.Where += ")";
                    sqlApp.Where += ")";
                    dsApp = cntx.GetDataSet(sqlApp);
                    dsApp.JoinColumns("Application.Name,Application.Version", "Application.Name");
                    dsApp.RenameColumn("Application.Name", "Name");
                    dsApp.RenameColumn("Application.ICTObject", "ICTObject");
                    // Each application is added to the first capability, in dsCap order, whose
                    // LevelIDNum prefixes its domain's. Example: a domain 3.2.1 with capabilities
                    // 3 and 3.2 selected goes to 3.
                    for (int i = 0; i < dsApp.Count; i++)
                    {
                        string levelIdNum = dsApp.GetString(i, "Domain.LevelIDNum");
                        for (int j = 0; j < dsCap.Count; j++)
                        {
                            string levelIdNum2 = dsCap.GetString(j, "LevelIDNum");
                            if (levelIdNum.StartsWith(levelIdNum2))
                            {
                                AlfaRefArray arr = (AlfaRefArray)capAppHash[dsCap[j].Reference];
                                if (arr == null)
                                {
                                    arr = new AlfaRefArray();
                                    capAppHash.Add(dsCap[j].Reference, arr);
                                }
                                arr.Adjoin(dsApp[i].Reference);
                                break;
                            }
                        }
                    }

                }
                else
                {
                    // With services, Maturity1 loads the providing applications and fills
                    // capAppHash from each service's function capability to its provider.
                    AlfaRefArray appRefs = dsService.GetColumnRefArray("Provider");
                    AlfaSelectSql sqlApp = new AlfaSelectSql("Application", appRefs, "Name,Version,ICTObject", "Name,Version");
                    dsApp = cntx.GetDataSet(sqlApp);
                    dsApp.JoinColumns("Name,Version", "Name");
                    for (int i = 0; i < dsService.Count; i++)
                    {
                        AlfaReference capRef = this.GetFunctionCapability(dsService.GetReference(i, "Function"));
                        AlfaRefArray arr = (AlfaRefArray)capAppHash[capRef];
                        if (arr == null)
                        {
                            arr = new AlfaRefArray();
                            capAppHash.Add(capRef, arr);
                        }
                        arr.Adjoin(dsService.GetReference(i, "Provider"));
                    }
                }
            }
            if (this.Maturity == CapMaturity.Maturity2 || this.Maturity == CapMaturity.Maturity3)
            {
                // Without services there are no providers to load, and returning here also skips
                // the ICT object and organisational unit steps.
                if (dsService == null || dsService.Count == 0) return;
                AlfaRefArray appRefs = dsService.GetColumnRefArray("Provider");
                // Providers repeat across services, so duplicates are removed before the OR list
                // is built.
                appRefs.RemoveDuplications();
                AlfaSql sqlApp = new AlfaSql("Application", "Name,Version,ICTObject", "Name,Version");
                sqlApp.Where = "(OR";
                for (int i = 0; i < appRefs.Count; i++)
                {
                    sqlApp.Where += " RefStr = '" + appRefs[i] + "'";
                }
                sqlApp.Where += ")";
                dsApp = cntx.GetDataSet(sqlApp);
                dsApp.JoinColumns("Name,Version", "Name");
            }
            if (bICTObjects)
            {
                // ICT objects are gathered from all loaded applications; if there are none, dsICT
                // stays null and organisational units are not loaded.
                AlfaRefArray ictRefs = dsApp.GetColumnRefArray("ICTObject");
                ictRefs.RemoveDuplications();
                if (ictRefs.Count == 0) return;
                AlfaSql sqlICT = new AlfaSql("ICTObject", "Name,Owner", "Name");
                sqlICT.Where = "(OR";
                for (int i = 0; i < ictRefs.Count; i++)
                {
                    sqlICT.Where += " RefStr = '" + ictRefs[i] + "'";
                }
                sqlICT.Where += ")";
                dsICT = cntx.GetDataSet(sqlICT);
                if (bOrgaUnits)
                {
                    // Owners of the loaded ICT objects, de-duplicated, decide which organisational
                    // units are fetched.
                    ictRefs = dsICT.GetColumnRefArray("Owner");
                    ictRefs.RemoveDuplications();
                    if (ictRefs.Count == 0) return;
                    sqlICT = new AlfaSql("OrgaUnit", "Name", "Name");
                    sqlICT.Where = "(OR";
                    for (int i = 0; i < ictRefs.Count; i++)
                    {
                        sqlICT.Where += " RefStr = '" + ictRefs[i] + "'";
                    }
                    sqlICT.Where += ")";
                    dsOrga = cntx.GetDataSet(sqlICT);
                }
            }

        }
        private void CreateProcessDataSet()
        {
            // The three maturities differ only in how a process reaches an application. Maturity1
            // uses the application's Processes attribute with no state filter. Maturity2 uses
            // BusinessSupport rows whose XObject is the process and whose Object is the
            // application. Maturity3 goes from BusinessSupport through its BusinessService to the
            // service provider.
            if (dsApp == null || dsApp.Count == 0) return;
            AlfaRefArray appRefs = dsApp.GetRowsReferences();
            appRefs.RemoveDuplications();
            if (maurity == CapMaturity.Maturity1)
            {
                AlfaSql sql = new AlfaSql("BusinessProcess", "BusinessProcess.LevelIDNum,BusinessProcess.LevelID,BusinessProcess.Name,Application.RefStr", "BusinessProcess.LevelIDNum");
                sql.Join = "InnerJoin Application ON Application.Processes = BusinessProcess.RefStr";
                sql.Where = "(OR";
                for (int i = 0; i < appRefs.Count; i++)
                {
                    sql.Where += " Application.RefStr = '" + appRefs[i] + "'";
                }
                sql.Where += ")";
                dsProcess = cntx.GetDataSet(sql);
                // LevelIDNum only sets the order and is then dropped; LevelID and Name are joined
                // into Name, and the application reference becomes the Application column read by
                // GetProcessesByCapability.
                dsProcess.RemoveColumn("BusinessProcess.LevelIDNum");
                dsProcess.JoinColumns("BusinessProcess.LevelID,BusinessProcess.Name", "BusinessProcess.Name");
                dsProcess.RenameColumn("BusinessProcess.Name", "Name");
                dsProcess.RenameColumn("Application.RefStr", "Application");
            }
            if (maurity == CapMaturity.Maturity2)
            {
                AlfaSql sql = new AlfaSql("BusinessProcess", "BusinessProcess.LevelIDNum,BusinessProcess.LevelID,BusinessProcess.Name,Application.RefStr", "BusinessProcess.LevelIDNum");
                sql.Join =
                    "InnerJoin BusinessSupport ON BusinessSupport.XObject = BusinessProcess.RefStr\r\n" +
                    "InnerJoin Application ON BusinessSupport.Object = Application.RefStr";
                // Retired applications and retired support records are both excluded.
                sql.Where = "(AND Application.ObjectState NOT LIKE '" + retState + "' BusinessSupport.ObjectState NOT LIKE '" + retState + "' ";
                sql.Where += "(OR";
                for (int i = 0; i < appRefs.Count; i++)
                {
                    sql.Where += " Application.RefStr = '" + appRefs[i] + "'";
                }
                sql.Where += ")";
                sql.Where += ")";
                dsProcess = cntx.GetDataSet(sql);
                dsProcess.RemoveColumn("BusinessProcess.LevelIDNum");
                dsProcess.JoinColumns("BusinessProcess.LevelID,BusinessProcess.Name", "BusinessProcess.Name");
                dsProcess.RenameColumn("BusinessProcess.Name", "Name");
                dsProcess.RenameColumn("Application.RefStr", "Application");
            }
            if (maurity == CapMaturity.Maturity3)
            {
                AlfaSql sql = new AlfaSql("BusinessProcess", "BusinessProcess.LevelIDNum,BusinessProcess.LevelID,BusinessProcess.Name,Application.RefStr", "BusinessProcess.LevelIDNum");
                sql.Join =
                    "InnerJoin BusinessSupport ON BusinessSupport.XObject = BusinessProcess.RefStr\r\n" +
                    "InnerJoin BusinessService ON BusinessSupport.BusinessServices = BusinessService.RefStr\r\n" +
                    "InnerJoin Application ON BusinessService.Provider = Application.RefStr";
                sql.Where = "(AND Application.ObjectState NOT LIKE '" + retState + "' BusinessSupport.ObjectState NOT LIKE '" + retState + "' ";
                sql.Where += "(OR";
                for (int i = 0; i < appRefs.Count; i++)
                {
                    sql.Where += " Application.RefStr = '" + appRefs[i] + "'";
                }
                sql.Where += ")";
                sql.Where += ")";
                dsProcess = cntx.GetDataSet(sql);
                dsProcess.RemoveColumn("BusinessProcess.LevelIDNum");
                dsProcess.JoinColumns("BusinessProcess.LevelID,BusinessProcess.Name", "BusinessProcess.Name");
                dsProcess.RenameColumn("BusinessProcess.Name", "Name");
                dsProcess.RenameColumn("Application.RefStr", "Application");
            }

            // Groups rows by process. Example: rows (P1, A1), (P1, A2) and (P2, A1) give P1 mapped
            // to {A1, A2} and P2 mapped to {A1}.
            for (int i = 0; i < dsProcess.Count; i++)
            {
                AlfaRefArray arr = (AlfaRefArray)procAppHash[dsProcess[i].Reference];
                if (arr == null)
                {
                    arr = new AlfaRefArray();
                    procAppHash.Add(dsProcess[i].Reference, arr);
                }
                arr.Adjoin(dsProcess.GetReference(i, "Application"));
            }

        }
        private void CreateBusinessSupportDataSet()
        {
            // Support records are selected through the loaded functions, so nothing is built
            // without them.
            if (dsFun == null || dsFun.Count == 0) return;
            AlfaRefArray funRefs = dsFun.GetRowsReferences();
            funRefs.RemoveDuplications();
            AlfaSql sql = new AlfaSql("BusinessSupport", "BusinessSupport.Object,BusinessSupport.XObject,BusinessSupport.YObject,BusinessService.RefStr,BusinessFunction.RefStr,Application.RefStr,ICTObject.RefStr");
            // Each support record is joined to its service, the service's function, the supporting
            // application and that application's ICT object, so every row carries a function and
            // an ICT reference.
            sql.Join =
                "INNERJOIN BusinessService ON BusinessSupport.BusinessServices = BusinessService.RefStr\r\n" +
                "INNERJOIN BusinessFunction ON BusinessFunction.RefStr = BusinessService.Function\r\n" +
                "INNERJOIN Application ON BusinessSupport.Object = Application.RefStr\r\n" +
                "INNERJOIN ICTObject ON ICTObject.RefStr = Application.ICTObject";
            // Keeps non-retired records whose service function is among the loaded functions; the
            // date filter below is added only when BusinessSupportDate is set.
            sql.Where = "(AND BusinessService.Function ContainsOR '" + funRefs.ToCommaString() + "'\r\n" +
                        "BusinessSupport.ObjectState NOT LIKE '" + retState + "'\r\n";
            if (this.bspDate != DateTime.MinValue)
            {
                string dt = AlfaSql.GetDateSql(this.bspDate, cntx.ModelSource.DatabaseDriver);
                sql.Where += "BusinessSupport.StartDate <= " + dt + " BusinessSupport.EndDate >= " + dt + " ";
            };
            sql.Where += ")";
            dsBSP = cntx.GetDataSet(sql);
            dsBSP.RenameColumn("BusinessSupport.Object", "Object");
            dsBSP.RenameColumn("BusinessSupport.XObject", "XObject");
            dsBSP.RenameColumn("BusinessSupport.YObject", "YObject");
            dsBSP.RenameColumn("BusinessService.RefStr", "Service");
            dsBSP.RenameColumn("BusinessFunction.RefStr", "Function");
            dsBSP.RenameColumn("Application.RefStr", "Application");
            dsBSP.RenameColumn("ICTObject.RefStr", "ICTObject");
            this.bspHash = new Hashtable();
            // Groups support row references by function and ICT object pair; rows with an empty
            // function or ICT reference are not added to the table.
            for (int i = 0; i < dsBSP.Count; i++)
            {
                AlfaReference funRef = dsBSP.GetReference(i, "Function");
                AlfaReference ictRef = dsBSP.GetReference(i, "ICTObject");
                if (!funRef.IsEmpty && !ictRef.IsEmpty)
                {
                    string key = funRef.ToString() + "_" + ictRef.ToString();
                    AlfaRefArray arr = (AlfaRefArray)bspHash[key];
                    if (arr == null)
                    {
                        arr = new AlfaRefArray();
                        bspHash.Add(key, arr);
                    }
                    arr.Adjoin(dsBSP[i].Reference);
                }
            }

        }

    }

}
