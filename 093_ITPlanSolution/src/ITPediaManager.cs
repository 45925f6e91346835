/*
 * Drives ITPedia processing for one context by reading the ITPedia configuration on first use and
 * holding the state that the helper processors share. Each processor gets this manager and reads
 * or fills its properties: the class mapping, the subclass column info, the subclass objects per
 * class name and the time statuses. ProcessSelectedItems runs that pipeline in a fixed order and
 * ends with a data quality rescan of the processed instances. The manager also builds the search
 * filter list from the class mapping and runs two ADIF export schemes in sequence.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataQualityRules;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ITPlanSolution
{
    public class ITPediaManager
    {
        private ITPediaConfig _ITPediaconfig = null;
        /// <summary>
        /// Loaded once by InitConfig and reused by every method that needs configuration.
        /// </summary>
        private ITPediaConfig config = null;

        /// <summary>
        /// Batch size for database inserts and the capacity of the instance arrays the subclass
        /// processor allocates.
        /// </summary>
        public static int iInstancePageSize = 200;
        private IAlfaContext cntx = null;

        public static string ITPediaWizard = "Wizard:COM_Wizard_ITPedia";
        public static string ITPediaEditor = "ITPedia_ComponentSelector";
        public static string ITPediaMergeEditor = "ITPedia_MergeDuplicates";
        public Dictionary<AlfaReference,AlfaValue> dtProdAlfaObj_IDs
        {
            set { _dtProdAlfaObj_IDs = value; }
            get { return _dtProdAlfaObj_IDs; }
        }
        public string sLifeCycleKeyCol { set { _sLifeCycleKeyCol = value; } get { return _sLifeCycleKeyCol; } }
        public ITPediaClassMapping aClassMapping { set { _aClassMapping = value; } get { return _aClassMapping; } }
        public string sITPediaVendorIDCol { set { _ITPediaVendorIDCol = value; }
            get { return _ITPediaVendorIDCol; }
        }
        public string sITPediaVendorNameCol { set { _ITPediaVendorNameCol = value; } get { return _ITPediaVendorNameCol; } }
        public List<ITPediaSubClassInfo> SubClassesInfo { set { _lstITPSubClassesInfo = value; } get { return _lstITPSubClassesInfo; } }

        public Dictionary<string, List<ITPediaSubclassStatus>> SubClassObjDetails { set { _dtSubClassObjDetails = value; } get { return _dtSubClassObjDetails; } }
        public List<ITPediaTimeStatus> TimeStatuses { set { _lstTimeStatuses = value; } get { return _lstTimeStatuses; } }

        private string _sLifeCycleKeyCol = string.Empty;

       
        private string _ITPediaVendorIDCol = string.Empty;

        private string _ITPediaVendorNameCol = string.Empty;

        private List<ITPediaSubClassInfo> _lstITPSubClassesInfo = new List<ITPediaSubClassInfo>();
       
        /// <summary>
        /// Null until assigned from outside, so UpdatePostDataQualityIndex checks for null before
        /// reading the keys.
        /// </summary>
        private Dictionary<AlfaReference, AlfaValue>? _dtProdAlfaObj_IDs;
       
        private Dictionary<string, List<ITPediaSubclassStatus>> _dtSubClassObjDetails = new Dictionary<string, List<ITPediaSubclassStatus>>();
        private List<ITPediaTimeStatus> _lstTimeStatuses = new List<ITPediaTimeStatus>();
        private ITPediaClassMapping _aClassMapping;
        /// <summary>
        /// Set at the start of ProcessSelectedItems; the subclass processor stamps its creates and
        /// updates with Item2 and Item1 of this pair.
        /// </summary>
        private (AlfaReference, string) _aUserInfo;

        public (AlfaReference, string) aUserInfo { get { return _aUserInfo; } }

        public List<AlfaReference> NewBaseInstances { set { _createdInstances = value; } get { return _createdInstances; } }
        private List<AlfaReference> _createdInstances = new List<AlfaReference>();

        public ITPediaManager(IAlfaContext aCntx)
        {
            cntx = aCntx;
            
        }

        /// <summary>
        /// Returns false when the configuration is inactive; otherwise returns true if any
        /// configured class name matches sClassName, ignoring case. The loop always visits every
        /// configured class, even after a match.
        /// </summary>
        public bool CanPerformITPediaOperation(string sClassName)
        {
            bool bRet = false;
            InitConfig();
            if (config.IsActive == false)
                return bRet;
            config.ConfiguredClasses.ForEach(cls =>
            {
                if(string.Equals(cls.ClassName, sClassName,StringComparison.OrdinalIgnoreCase))
                        bRet = true;
            });
            return bRet;                   
        }
        
        /// <summary>
        /// Acts as a one-entry cache: the lookup runs again only when the requested class differs
        /// from the cached mapping's name, ignoring case.
        /// </summary>
        public void ReadClassMappingByName(string sClassName)
        {
            InitConfig();
            if (_aClassMapping != null && string.Equals(_aClassMapping.ClassName, sClassName, StringComparison.OrdinalIgnoreCase))
                return;
            _aClassMapping = config.FindClassMappingByName(sClassName);
        }

        /// <summary>
        /// Only locates the life cycle key column; no rows are processed.
        /// </summary>
        public void ReadLifeCycleKeyColumn(ADIF_ImportEntry anPrimaryEntry, ADIF_ImportEntry anLifeCycleEntry)
        {
            ITPediaTimeStatusProcessor anTimeStatusProcessor = new ITPediaTimeStatusProcessor(cntx, this, anLifeCycleEntry);
            anTimeStatusProcessor.FindLifeCycleKeyColumn(anPrimaryEntry);
        }

        /// <summary>
        /// The order matters: user info and the class mapping must exist before the subclass
        /// processor reads them, and FindSubClassKeyColumns fills SubClassesInfo before
        /// CreateOrUpdateSubClassObjects looks entries up in it. Subclass objects receive
        /// references before UpdatePostSubClassProcessing runs, and the rescan runs last over the
        /// collected instance keys.
        /// </summary>
        public void ProcessSelectedItems(AlfaDataSet dsWithCurrentSelection, string sClassName,
            ADIF_ImportEntry anPrimaryEntry, ADIF_ImportEntry anLifeCycleEntry)
        {
            _aUserInfo = cntx.ModelSource.GetUserTrackingInfo();
            ReadClassMappingByName(sClassName);
            ITPediaSubclassProcessor anSubClassProcessor = new ITPediaSubclassProcessor(cntx, this);
            anSubClassProcessor.FindSubClassKeyColumns(anPrimaryEntry);
            ITPediaADIFClassProcessor anADIFClassProcessor = new ITPediaADIFClassProcessor(cntx, this, anPrimaryEntry, anLifeCycleEntry);
            anADIFClassProcessor.ProcessSelectedItems(dsWithCurrentSelection);
            ITPediaTimeStatusProcessor anTimeStatusProcessor = new ITPediaTimeStatusProcessor(cntx, this, anLifeCycleEntry);
            anTimeStatusProcessor.ProcessForLifeCycleEntry(anPrimaryEntry.DateFormat);
            anSubClassProcessor.CreateOrUpdateSubClassObjects();
            anADIFClassProcessor.UpdatePostSubClassProcessing();
            anADIFClassProcessor.UpdatePostTimeStatusProcessing();
            UpdatePostDataQualityIndex();
        }


        /// <summary>
        /// Keeps only attributes with a SearchableKey greater than zero and sorts them by that key.
        /// For example, keys 3, 0 and 1 give two filters, in the order 1 then 3.
        /// </summary>
        public List<ITPediaFilterObject> GetFilterControlDetails(string sClassName)
        {
            ReadClassMappingByName(sClassName);
            List<ITPediaFilterObject> ls = new List<ITPediaFilterObject>();
            foreach (ITPediaAttributeMapping itm in _aClassMapping.Attributes)
            {
                if (itm.SearchableKey > 0)
                {
                    //DispName is ITPedia Attribute and FilterName is ADIF attribute name.
                    ITPediaFilterObject aFilter = new ITPediaFilterObject() { DispName = itm.ItpAttr, FilterName = itm.ItpAttr, FilterOrder = itm.SearchableKey };
                    ls.Add(aFilter);
                }
            }
            return ls.OrderBy(anFilter => anFilter.FilterOrder).ToList();
        }

        public int GetMaxRecordCountFromConfig()
        {
            InitConfig();
            return config.MaxRecordCount;           
        }

        /// <summary>
        /// Runs the bulk-entry export and then the delete export, one after the other, because each
        /// export call runs synchronously.
        /// </summary>
        public void UpdateFromBriritorToITPedia()
        {
            ADIF_SchemeManager aScmMgr = new ADIF_SchemeManager(cntx.ModelSource);
            string srcSchemeName = "ITPedia_MyProductsBulkEntry_Export";
            ExecuteExportADIF(aScmMgr, srcSchemeName);

            srcSchemeName = "ITPedia_MyProductDelete_Export";
            ExecuteExportADIF(aScmMgr, srcSchemeName);           
        }

        /// <summary>
        /// Runs the scheme with empty arguments and inputs, with verbose output and with commit
        /// enabled. The second log line is written only after RunExport returns.
        /// </summary>
        private void ExecuteExportADIF(ADIF_SchemeManager manager, string srcSchemeName)
        {
            LogHelper.WriteInfo(LogSubjects.ADIF, srcSchemeName + " - Execution started.");
            ADIF_Arguments aArgs = new ADIF_Arguments();
            AlfaStrArray Inputs = new AlfaStrArray();
            ADIF_Button aButton = new ADIF_Button();
            aButton.Type = "Export";
            aButton.Scheme = srcSchemeName;
            aButton.Verbose = true;
            aButton.WithoutCommit = false;
            //Running the Export process file synchronously
            aButton.Synchron = true;
            manager.RunExport(aButton, aArgs, Inputs);
            LogHelper.WriteInfo(LogSubjects.ADIF, srcSchemeName + " - Execution registered.");
        }

        /// <summary>
        /// Reads the XML configuration once per manager; later calls return at once because config
        /// is no longer null.
        /// </summary>
        private void InitConfig()
        {
            if (config != null)
                return;
            config = new ITPediaConfig();
            config.ReadXml(cntx);
        }


        //Update Data quality index for the processed instances
        private void UpdatePostDataQualityIndex()
        {
            // Nothing to rescan when no instances were recorded; otherwise every key of the
            // dictionary is passed in a single rescan event.
            if (_dtProdAlfaObj_IDs == null || !_dtProdAlfaObj_IDs.Any())
                return;
            var lstInsRefID = _dtProdAlfaObj_IDs.Keys;
            AlfaRefArray arRefIds = new AlfaRefArray();
            arRefIds.AddRange(lstInsRefID);
            DataQualityRulesManager.GenerateRescanDataQualityRulesEvent(cntx.ModelSource, arRefIds, false);
        }
    }

}
