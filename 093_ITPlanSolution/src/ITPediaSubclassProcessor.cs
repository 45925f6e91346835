/*
 * Creates or updates repository objects for the subclasses of the mapped ITPedia class.
 * FindSubClassKeyColumns pairs each active subclass mapping with primary import entry columns and
 * records the ID and name columns in the manager's SubClassesInfo. CreateOrUpdateSubClassObjects
 * then takes the manager's SubClassObjDetails, grouped by subclass name, and queries existing
 * objects by ID. It updates the matches and creates the rest in batches, writing each resulting
 * reference back onto its status entry.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ITPlanSolution
{
    public class ITPediaSubclassProcessor
    {
        private IAlfaContext  _cntx;
        private ITPediaManager _aITPediaMgr;
        public ITPediaSubclassProcessor(IAlfaContext Cntx, ITPediaManager aITPediaMgr)
        {
            _cntx = Cntx;
            _aITPediaMgr = aITPediaMgr;
        }
        /// <summary>
        /// Adds one info entry for each active subclass mapping that has attributes; column fields
        /// stay null when no match is found.
        /// </summary>
        public void FindSubClassKeyColumns(ADIF_ImportEntry anPrimaryEntry)
        {
            if (_aITPediaMgr == null || anPrimaryEntry == null)
                return;
     
            if (_aITPediaMgr.aClassMapping.Subclasses == null || !_aITPediaMgr.aClassMapping.Subclasses.Any())
                return;
            if (!_aITPediaMgr.SubClassesInfo.Any())
                _aITPediaMgr.SubClassesInfo = new List<ITPediaSubClassInfo>();
            _aITPediaMgr.aClassMapping.Subclasses.ForEach(anSubClassMapping => 
            {
                if (anSubClassMapping == null || anSubClassMapping.Attributes == null || !anSubClassMapping.Attributes.Any())
                    return;
                if (!anSubClassMapping.Active)
                    return;

                ITPediaSubClassInfo aSubClassInfo = new ITPediaSubClassInfo() { sClassName = anSubClassMapping.ClassName};
                
                // The ID column is the first key attribute; for key_attr "Code,Label" it is
                // "Code".
                aSubClassInfo.colITPObjID = anSubClassMapping.KeyAttr.FirstOrDefault();

                // The first primary entry column that maps to this subclass and differs
                // from the ID column becomes the name column.
                foreach (ADIF_Attribute? anAttr in anPrimaryEntry.Attributes)
                {
                    // Both loops stop once the name column and the repository ID attribute are
                    // found.
                    if (string.IsNullOrWhiteSpace(aSubClassInfo.colITPObjName) == false && string.IsNullOrWhiteSpace(aSubClassInfo.colAlfaClassObjID) == false)
                        break;
                    foreach (ITPediaAttributeMapping itm in anSubClassMapping.Attributes)
                    {
                        if (string.IsNullOrWhiteSpace(aSubClassInfo.colITPObjName) == false && string.IsNullOrWhiteSpace(aSubClassInfo.colAlfaClassObjID) == false)
                            break;
                        if (string.Equals(anAttr.DBColumn, itm.ItpAttr, StringComparison.OrdinalIgnoreCase))
                        {
                            if(string.IsNullOrWhiteSpace(aSubClassInfo.colITPObjName) && !string.Equals(aSubClassInfo.colITPObjID, anAttr.DBColumn, StringComparison.OrdinalIgnoreCase))
                            {
                                aSubClassInfo.colITPObjName = anAttr.DBColumn;
                                aSubClassInfo.colAlfaClassObjName = itm.AlfaAttr;
                            }
                            
                        }
                        // The repository ID attribute can still be set on a later pass; the
                        // loops stop once both the name column and the ID attribute are found.
                        if(string.Equals(aSubClassInfo.colITPObjID, itm.ItpAttr, StringComparison.OrdinalIgnoreCase) == true)
                        {
                            aSubClassInfo.colAlfaClassObjID = itm.AlfaAttr;
                        }
                    }
                }
                // Added even when no name column was found.
                _aITPediaMgr.SubClassesInfo.Add(aSubClassInfo);
            });
        }

        /// <summary>
        /// For each subclass name in SubClassObjDetails, existing objects are found by ID and
        /// updated; the others are created with reserved instance IDs and inserted in pages. The
        /// info entry is looked up by class name, ignoring case.
        /// </summary>
        public void CreateOrUpdateSubClassObjects()
        {
            if (_aITPediaMgr.SubClassObjDetails == null || !_aITPediaMgr.SubClassObjDetails.Any())
                return;
            _aITPediaMgr.SubClassObjDetails.DoForEach(anItem =>
            {
                ITPediaSubClassInfo anITPSubclassinfo = _aITPediaMgr.SubClassesInfo.Find(item => { return string.Equals(item.sClassName, anItem.Key, StringComparison.OrdinalIgnoreCase); });
                // Each ID is quoted for the IN list, with quotes doubled: O'Neil becomes
                // 'O''Neil'.
                List<string> keys = anItem.Value.Select(itm => ("'" + (itm.sObjID ?? string.Empty).Replace("'", "''") + "'")).ToList();
                AlfaDataSet alfaDataSet = FindExistingObjects(anItem.Key, anITPSubclassinfo.colAlfaClassObjID,keys);
                List<ITPediaSubclassStatus> anToBeCreatedSubclassesStatus = new List<ITPediaSubclassStatus>();
                foreach (ITPediaSubclassStatus anSubClassStatus in anItem.Value)
                {
                    var anRow = alfaDataSet.FindRowByValue(anITPSubclassinfo.colAlfaClassObjID, anSubClassStatus.sObjID);
                    if(anRow != null)
                    {
                        // Column 0 is REFSTR, the first column selected in FindExistingObjects.
                        AlfaReference anRef = anRow.GetReference(0);
                        AlfaInstance anSubClassInstance = _cntx.GetInstanceForUpdate(anRef);
                        // false marks an update; the create path passes true.
                        anSubClassInstance.CreateUpdateInfo(_aITPediaMgr.aUserInfo.Item2, _aITPediaMgr.aUserInfo.Item1, DateTime.Now, false);

                        anSubClassInstance.PutValue(anITPSubclassinfo.colAlfaClassObjID, anSubClassStatus.sObjID);
                        anSubClassInstance.PutValue(anITPSubclassinfo.colAlfaClassObjName, anSubClassStatus.sObjName);
                        anSubClassStatus.anObjRef = anSubClassInstance.Reference;
                    }
                    else
                    {
                        anToBeCreatedSubclassesStatus.Add(new ITPediaSubclassStatus()
                        {
                            sObjName = anSubClassStatus.sObjName,
                            sObjID = anSubClassStatus.sObjID,
                            lstOwnerReference = anSubClassStatus.lstOwnerReference
                        });
                    }
                }
                // This return leaves only the current subclass's lambda, so the remaining
                // subclasses are still processed.
                if (!anToBeCreatedSubclassesStatus.Any())
                    return;
                AlfaInstArray aBaseInstancesLst = new AlfaInstArray(ITPediaManager.iInstancePageSize);
                bool isInTransaction = _cntx.ModelSource.DB.IsInTransaction;
                int recCount = anToBeCreatedSubclassesStatus.Count;
                AlfaClass aTeamClass = _cntx.FindClassByName(anItem.Key);
                // Reserves one ID per new object and numbers them upward from the returned start;
                // for 3 records starting at n, the objects get n, n+1 and n+2.
                int aInstanceNum = _cntx.ModelSource.ReserveInstanceId(aTeamClass, recCount);
                foreach (ITPediaSubclassStatus anSubClassStatus in anToBeCreatedSubclassesStatus)
                {
                    AlfaInstance anSubclassInstance = aTeamClass.CreateInstance(aInstanceNum);
                    anSubclassInstance.PutValue(anITPSubclassinfo.colAlfaClassObjID, anSubClassStatus.sObjID);
                    anSubclassInstance.PutValue(anITPSubclassinfo.colAlfaClassObjName, anSubClassStatus.sObjName);
                    anSubclassInstance.CreateUpdateInfo(_aITPediaMgr.aUserInfo.Item2, _aITPediaMgr.aUserInfo.Item1, DateTime.Now, true);
                        
                    // Writes the new reference onto the matching entry of the original status
                    // list, which is what later processing reads.
                    anItem.Value.Find(item => {
                        if (item.sObjID == anSubClassStatus.sObjID)
                            return true; 
                        return false;
                        }).anObjRef = anSubclassInstance.Reference;
                    aBaseInstancesLst.Add(anSubclassInstance);
                    // Flushes each full page; for 450 new objects, two pages of 200 are inserted
                    // here and the last 50 below.
                    if (aBaseInstancesLst.Count == ITPediaManager.iInstancePageSize)
                    {
                        _cntx.ModelSource.InsertInstancesIntoDatabase(aBaseInstancesLst, isInTransaction);
                        aBaseInstancesLst.Clear();
                    }
                    aInstanceNum++;
                }

                if (aBaseInstancesLst.Count > 0)
                {
                    _cntx.ModelSource.InsertInstancesIntoDatabase(aBaseInstancesLst, isInTransaction);
                    aBaseInstancesLst.Clear();
                }
            });

        }

        /// <summary>
        /// Returns REFSTR and the ID column for rows whose ID is in the already quoted key list;
        /// the keys are joined with commas inside IN ( ).
        /// </summary>
        private AlfaDataSet FindExistingObjects(string sClassName,string sClassCol, List<string> keys)
        {
            AlfaClass aClass = _cntx.FindClassByName(sClassName);
            string valuesToMatch = (keys.Count > 0 ? string.Join(",", keys) : string.Empty);
            string sql = $"Select REFSTR, {sClassCol} From {aClass.DBTableName} where {sClassCol} in ({valuesToMatch})";
            AlfaDataSet anTeamDataSet = _cntx.ModelSource.GetDataSetSql(sql);
            LogHelper.WriteDebug(LogSubjects.ADIF, "Finding duplicate records in Vendor with  : " + sql);
            return anTeamDataSet;
        }
    }

}
