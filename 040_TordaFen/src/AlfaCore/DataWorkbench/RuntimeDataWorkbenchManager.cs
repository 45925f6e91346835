/*
 * Holds runtime state for data workbenches and reaches stored configurations through a
 * ViewConfigurationTable built from the model source. GetConfig and GetInitialConfig read a
 * workbench configuration from XML in a usage instance. Row selections are keyed by workbench
 * name, configuration name and current user. Filtered data sets are kept per workbench name, each
 * with an apply flag. Content page items are cached in two Hashtables guarded by hashCpItemsObject
 * and topped up at most every three seconds, starting after the highest instance id seen so far.
 */
using QuanoLix;
using MibeNor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AlfaCore.DataWorkbench
{
    public class RuntimeDataWorkbenchManager
    {
        /// <summary>
        /// Highest InstanceId among content page items read so far; passed to
        /// GetDwbContentPageItemsQuery on each refresh.
        /// </summary>
        private int maxCpItemsAlfaInstId;
        private ContentAreaRepository.ViewConfigurationTable ct;

        private object hashCpItemsObject = new object();
        /// <summary>
        /// Time of the last content page query; MinValue makes the first lookup query at once.
        /// </summary>
        private DateTime hashCpDate = DateTime.MinValue;

        /// <summary>
        /// Maps a configuration name to its ContRepoViewEntry; hashContentRepoItems lists these
        /// names per view configuration reference, so ClearContentRepoItems can drop them together.
        /// </summary>
        private Hashtable hashCpItems = new Hashtable();
        private Hashtable hashContentRepoItems = new Hashtable(); //aRef, TorlafenStrArray configNames

        public RuntimeDataWorkbenchManager(AlfaModelSource ms)
        {
            this.MS = ms;
            this.ct = new ContentAreaRepository.ViewConfigurationTable(MS);
        }

        //<DataWorkbench.MaterialDocument, DataWorkbenchDataSet>
        public Dictionary<string, AlfaDataSet> filteredDatasets = new Dictionary<string, AlfaDataSet>();
        /// <summary>
        /// Whether the saved data set of a workbench counts as applied; SaveFilteredDataset sets it
        /// to true and FilteredDatasetSetApply switches it.
        /// </summary>
        public Dictionary<string, bool> filteredDatasets_Apply = new Dictionary<string, bool>();
        public Dictionary<string, AlfaIntArray> dwbSelectedIndexes = new Dictionary<string, AlfaIntArray>();
        public Dictionary<string, AlfaRefArray> dwbSelectedRefs = new Dictionary<string, AlfaRefArray>();

        /// <param name="owner">aRef of the user role</param>
        public DataWorkbenchConfig GetConfig(DataWorkbenchManager sharedDataWorkbenchManager, string wbName, AlfaReference owner, bool bCreateDefault=true, string configName = "")
        {
            // If no usage instance exists, or reading it throws, the result is a default config
            // from sharedDataWorkbenchManager when bCreateDefault is true, and null otherwise.
            // After an exception, the default is built on the same object, which already carries
            // Owner and possibly Reference.
            DataWorkbenchConfig cnfg = new DataWorkbenchConfig() { Owner = owner };
            //instance of DataWorkbench class exists in two contexts: DataWorkbenchConfig and ContentOrganizerUsage
            AlfaInstance aConfigInst = GetDataWorkbenchUsageInstance(wbName, owner, configName);

            if (aConfigInst != null)
            {
                try
                {
                    cnfg.Reference = aConfigInst.Reference;
                    if (!string.IsNullOrEmpty(configName) && configName.StartsWith("DataWorkbench_i_"))
                        cnfg.IsUserContentRepositoryDwbInstance = true;
                    AlfaValue objectSpecificColValue = ct.GetObjectSpecificsColValue(aConfigInst);
                    if (objectSpecificColValue != null && objectSpecificColValue.Defined())
                    {
                        string xmlData = (string)objectSpecificColValue.Datum;
                        cnfg.ReadXml("DataWorkbenchConfig", xmlData);
                        // FindAll returns a separate list, so removing items from
                        // cnfg.Perspectives in the loop leaves dataSetDefs and its indices
                        // unchanged.
                        List<DataWorkbenchPerspectiveDef> dataSetDefs = cnfg.Perspectives.FindAll(p => p.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet);
                        bool bDataSetFound = false;
                        if (dataSetDefs != null && dataSetDefs.Count > 0)
                        {
                            // Keeps exactly one DataSet perspective: the first with IsCurrent set,
                            // or the last one if none is current. For example, [A, B current, C]
                            // keeps B; [A, B, C] keeps C; [A current, B current] keeps A.
                            for (int i = 0; i < dataSetDefs.Count; i++)
                            {
                                if (dataSetDefs[i].IsCurrent && !bDataSetFound)
                                    bDataSetFound = true;
                                else if (i != dataSetDefs.Count - 1 || bDataSetFound)
                                    cnfg.Perspectives.Remove(dataSetDefs[i]);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, e.Message, null);
                    if (bCreateDefault)
                        sharedDataWorkbenchManager.CreateDefaultConfig(cnfg);
                    else
                        cnfg = null;
                }
            }
            else {
                if (bCreateDefault)
                    sharedDataWorkbenchManager.CreateDefaultConfig(cnfg);
                else
                    cnfg = null;
            }
                return cnfg;
        }

        /// <summary>
        /// Re-reads the stored XML of the instance at cnfg.Reference into a fresh config, keeping
        /// Owner and the content repository flag, without pruning perspectives. Returns null when
        /// the instance is missing or reading throws.
        /// </summary>
        public DataWorkbenchConfig GetInitialConfig(DataWorkbenchConfig cnfg, AlfaReference workbench)
        {
            DataWorkbenchConfig newConfig = new DataWorkbenchConfig() { Owner = cnfg.Owner };
            //instance of DataWorkbench class exists in two contexts: DataWorkbenchConfig and ContentOrganizerUsage
            AlfaInstance aConfigInst = MS.GetInstance(cnfg.Reference);

            if (aConfigInst != null)
            {
                try
                {
                    newConfig.Reference = aConfigInst.Reference;
                    newConfig.IsUserContentRepositoryDwbInstance = cnfg.IsUserContentRepositoryDwbInstance;
                    AlfaValue objectSpecificColValue = ct.GetObjectSpecificsColValue(aConfigInst);
                    if (objectSpecificColValue != null && objectSpecificColValue.Defined())
                    {
                        string xmlData = (string)objectSpecificColValue.Datum;
                        newConfig.ReadXml("DataWorkbenchConfig", xmlData);
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, e.Message, null);
                    newConfig = null;
                }
            }
            else
                newConfig = null;
            return newConfig;
        }

        public AlfaInstance UpdateUsage(AlfaReference workbench, string aName, AlfaReference owner, DataWorkbenchConfig cnfg, bool bDelete = false, string configName = "", bool bPersistChanges = false) {
            return ct.UpdateDWBUsage(workbench, aName, owner, cnfg, bDelete, configName, bPersistChanges);
        }

        public bool IsDataWorkbenchUsageCardPrototype(string dwName, string configName)
        {
            return ct.IsDataWorkbenchUsageCardPrototype(dwName, configName);
        }
        public AlfaInstance GetDataWorkbenchUsageInstance(string workbenchName, AlfaReference owner, string configName)
        {
            return ct.GetDataWorkbenchUsageInstance(workbenchName, owner, configName);
        }
        public AlfaRefArray GetDataWorkbenchUsageInstances(string workbenchName, AlfaReference owner)
        {
            return ct.GetDataWorkbenchUsageInstances(workbenchName, owner);
        }
        /// <summary>
        /// For example, name Orders and config Main give "Orders_Main_" followed by the user's
        /// reference, so each user keeps a separate selection for the same workbench.
        /// </summary>
        private string GetDwbKeyRuntimeRowSelection(DataWorkbenchDef aDef)
        {
            return aDef.Name + "_" + aDef.ConfigName + "_" + MS.User.Reference.ToString();
        }
        public void SaveSelectedRefs(DataWorkbenchDef aDef, AlfaRefArray selected)
        {
            string key = GetDwbKeyRuntimeRowSelection(aDef);
            dwbSelectedRefs[key] = selected;
        }
        /// <summary>
        /// Returns null when nothing was saved under this key.
        /// </summary>
        public AlfaRefArray GetSelectedRefs(DataWorkbenchDef aDef)
        {
            string key = GetDwbKeyRuntimeRowSelection(aDef);
            AlfaRefArray retval = null;
            if (dwbSelectedRefs.ContainsKey(key))
            {
                retval = dwbSelectedRefs[key];
            }
            return retval;
        }
        public void ClearSelectedRefs(DataWorkbenchDef aDef)
        {
            string key = GetDwbKeyRuntimeRowSelection(aDef);
            if (dwbSelectedRefs.ContainsKey(key))
            {
                dwbSelectedRefs.Remove(key);
            }
        }

        public void SaveSelectedIndexes(DataWorkbenchDef aDef, AlfaIntArray selectedIndexes)
        {
            string key = GetDwbKeyRuntimeRowSelection(aDef);
            dwbSelectedIndexes[key] = selectedIndexes;
        }
        public AlfaIntArray GetSelectedIndexes(DataWorkbenchDef aDef)
        {
            string key = GetDwbKeyRuntimeRowSelection(aDef);
            AlfaIntArray retval = null;
            if (dwbSelectedIndexes.ContainsKey(key))
            {
                retval = dwbSelectedIndexes[key];
            }
            return retval;
        }
        /// <summary>
        /// True for any saved entry, even one saved as null.
        /// </summary>
        public bool HasSelectedIndexes(DataWorkbenchDef aDef)
        {
            string key = GetDwbKeyRuntimeRowSelection(aDef);
            return dwbSelectedIndexes.ContainsKey(key);
        }

        public void ClearSelectedIndexes(DataWorkbenchDef aDef)
        {
            string key = GetDwbKeyRuntimeRowSelection(aDef);
            if (dwbSelectedIndexes.ContainsKey(key))
            {
                dwbSelectedIndexes.Remove(key);
            }
        }

        /// <summary>
        /// Replaces any earlier data set for the name and marks it applied.
        /// </summary>
        public void SaveFilteredDataset(string aWorkbenchName, AlfaDataSet ds)
        {
            filteredDatasets[aWorkbenchName] = ds;
            filteredDatasets_Apply[aWorkbenchName] = true;
        }

        /// <summary>
        /// Returns null unless a data set is saved and its apply flag is true.
        /// </summary>
        public AlfaDataSet GetFilteredDataset(string aWorkbenchName)
        {
            AlfaDataSet retval = null;
            if (filteredDatasets.ContainsKey(aWorkbenchName) && IsFilterApplied(aWorkbenchName))
            {
                retval = filteredDatasets[aWorkbenchName];
            }
            return retval;
        }
        public bool HasFilteredDataset(string aWorkbenchName)
        {
            return filteredDatasets.ContainsKey(aWorkbenchName);
        }

        public bool IsFilterApplied(string aWorkbenchName)
        {
            if (!HasFilteredDataset(aWorkbenchName))
                return false;
            if (!filteredDatasets_Apply.ContainsKey(aWorkbenchName))
                return false;
            return filteredDatasets_Apply[aWorkbenchName];
        }

        public void ClearFilteredDataset(string aWorkbenchName)
        {
            if (filteredDatasets.ContainsKey(aWorkbenchName))
            {
                filteredDatasets.Remove(aWorkbenchName);
            }
            if (filteredDatasets_Apply.ContainsKey(aWorkbenchName))
            {
                filteredDatasets_Apply.Remove(aWorkbenchName);
            }
        }
        /// <summary>
        /// Only changes an existing flag, so a name that was never saved stays unapplied.
        /// </summary>
        public void FilteredDatasetSetApply(string aWorkbenchName, bool bApply)
        {
            if (filteredDatasets_Apply.ContainsKey(aWorkbenchName))
            {
                filteredDatasets_Apply[aWorkbenchName] = bApply;
            }
        }
        public AlfaModelSource MS { get; protected set; }

        /// <summary>
        /// Removes every cached item registered under aRef, then the aRef entry itself; unknown
        /// references are ignored.
        /// </summary>
        public void ClearContentRepoItems(AlfaReference aRef)
        {
            lock (hashCpItemsObject)
            {
                if (!hashContentRepoItems.ContainsKey(aRef))
                    return;
                AlfaStrArray cnfgNames = (AlfaStrArray)hashContentRepoItems[aRef];
                if (cnfgNames != null)
                {
                    for (int i = 0; i < cnfgNames.Count; i++)
                    {
                        if (hashCpItems.ContainsKey(cnfgNames[i]))
                            hashCpItems.Remove(cnfgNames[i]);
                    }
                }
                hashContentRepoItems.Remove(aRef);
            }
        }

        /// <summary>
        /// Caller must hold hashCpItemsObject. The query runs only when more than three seconds
        /// have passed since the last one, so repeated misses inside that window return without
        /// querying. Each item is stored under its alias name, and that name is added once to the
        /// list for its view configuration reference.
        /// </summary>
        private void GetContentPageItems()
        {
            int elapsedTime = 3;
            if ((DateTime.Now - hashCpDate).TotalSeconds > elapsedTime)
            {
                var dd = ct.GetDwbContentPageItemsQuery(maxCpItemsAlfaInstId);
                Dictionary<AlfaReference, ContRepoViewEntry> cpItemsReader = dd.Item1;
                Dictionary<AlfaReference, string> aliasNames = dd.Item2;
                foreach (KeyValuePair<AlfaReference, ContRepoViewEntry> cpKeyValuePair in cpItemsReader)
                {
                    AlfaReference aRef = cpKeyValuePair.Key;
                    ContRepoViewEntry cpItem = cpKeyValuePair.Value;
                    aliasNames.TryGetValue(aRef, out string aName);
                    if (aRef.InstanceId > maxCpItemsAlfaInstId)
                        maxCpItemsAlfaInstId = aRef.InstanceId;
                    hashCpItems[aName] = cpItem;
                    // The Hashtable indexer gives null for a missing key, so a new list is started
                    // for a new view configuration reference.
                    AlfaStrArray cpConfigNames = (AlfaStrArray)hashContentRepoItems[cpItem.ViewConfigRef];
                    if (cpConfigNames == null)
                        cpConfigNames = new AlfaStrArray();
                    if (!cpConfigNames.Contains(aName))
                        cpConfigNames.Add(aName);
                    hashContentRepoItems[cpItem.ViewConfigRef] = cpConfigNames;
                }
                hashCpDate = DateTime.Now;
            }
        }

        /// <summary>
        /// A missing name triggers one refresh before the second lookup; the result is true only
        /// for a stored non-null entry.
        /// </summary>
        public bool IsContentPageItem(string configName)
        {
            lock (hashCpItemsObject)
            {
                if (!hashCpItems.ContainsKey(configName))
                    GetContentPageItems();
                if (hashCpItems.ContainsKey(configName) && (ContRepoViewEntry)hashCpItems[configName] != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// On a miss, refreshes and looks again; the Hashtable indexer returns null for a name that
        /// is still unknown, so the caller gets null rather than an exception.
        /// </summary>
        public ContRepoViewEntry GetContentPageItemSettings(string configName)
        {
            lock (hashCpItemsObject)
            {
                if (hashCpItems.ContainsKey(configName))
                    return (ContRepoViewEntry)hashCpItems[configName];
                else
                    GetContentPageItems();
                return (ContRepoViewEntry)hashCpItems[configName];
            }
        }
    }
}
