/*
 * Static helpers that maintain an IT master plan. They remove the plan's folders, maps and
 * tactical support records, check solution map states into the plan, and copy maps and folder
 * trees into it. Copies are made in two passes: first new instances are created and old-to-new
 * pairs are kept in hash tables, then relations between the copies are rebuilt from those tables.
 * Table and column names for native SQL come from the model's class metadata.
 */
using System;
using System.Collections;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
    public class ITMasterPlanManager
	{
        /// <summary>
        /// Turns a reference into text for a quoted SQL literal by doubling single quotes.
        /// </summary>
        private static string SqlText(AlfaReference aRef)
        {
            return Convert.ToString(aRef).Replace("'", "''");
        }

        /// <summary>
        /// Removes, by direct native SQL, all folder, map and tactical support rows whose
        /// ITMasterPlan column holds the plan reference. The plan row itself is not deleted here.
        /// </summary>
        public static void DeleteMasterPlan(IAlfaContext aCntx, AlfaReference aPlanRef)
        {
            AlfaClass alfaClass = aCntx.ModelSource.FindClassByName("ITMasterPlanFolder");
            string sSql = "DELETE FROM " + alfaClass.DBTableName + " WHERE " + alfaClass.DBFieldName("ITMasterPlan") + " = '" + SqlText(aPlanRef) + "'";
            aCntx.ModelSource.ExecuteNativeSqlDirect(sSql, true);
            alfaClass = aCntx.ModelSource.FindClassByName("ITMasterPlanMap");
            sSql = "DELETE FROM " + alfaClass.DBTableName + " WHERE " + alfaClass.DBFieldName("ITMasterPlan") + " = '" + SqlText(aPlanRef) + "'";
            aCntx.ModelSource.ExecuteNativeSqlDirect(sSql, true);
            alfaClass = aCntx.ModelSource.FindClassByName("TacticalBusinessSupport");
            sSql = "DELETE FROM " + alfaClass.DBTableName + " WHERE " + alfaClass.DBFieldName("ITMasterPlan") + " = '" + SqlText(aPlanRef) + "'";
            aCntx.ModelSource.ExecuteNativeSqlDirect(sSql, true);
        }

        /// <summary>
        /// Copies each state row of the solution's maps into a TacticalBusinessSupport of the plan,
        /// unless one with the same plan, Object, XObject and YObject already exists. Returns how
        /// many were created. Example: three state rows, one of them already present in the plan,
        /// returns 2.
        /// </summary>
        public static int CheckInSolution(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference aPlanRef)
        {
            AlfaModelSource alfaModelSource = aCntx.ModelSource;
            ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);
            AlfaInstance solIns = aCntx.GetInstance(aSolRef);
            AlfaRefArray maps = aCntx.GetRefArrayValue(solIns, "Maps");
            if (maps.Count == 0)
                return 0;
            // The ContainsOR condition on SolutionMap selects state rows belonging to any of the
            // solution's maps.
            AlfaSql alfaSql = new AlfaSql("ITSolutionMapState", "Object,XObject,YObject,StartDate,EndDate,SolutionMap");
            alfaSql.Where = "SolutionMap ContainsOR '" + maps.ToCommaString() + "'";
            AlfaDataSet ds = aCntx.GetDataSet(alfaSql);
            // Life cycles for all state rows are fetched in one call and looked up later by row
            // reference.
            Hashtable tls = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(aCntx, ds.GetRowsReferences());
            int iCount = 0;
            for (int i = 0; i < ds.Count; i++)
            {
                ds.GetReference(i, "SolutionMap");
                AlfaReference objRef = ds.GetReference(i, "Object");
                AlfaReference xObjRef = ds.GetReference(i, "XObject");
                AlfaReference yObjRef = ds.GetReference(i, "YObject");
                alfaSql = new AlfaSql("TacticalBusinessSupport", "StartDate,EndDate");
                alfaSql.Where = "(AND ITMasterPlan Contains '" + aPlanRef + "' Object Contains '" + objRef + "' XObject Contains '" + xObjRef + "' YObject Contains '" + yObjRef + "')";
                // A copy is made only when no matching record exists, so running the check-in
                // again adds only states that are new since the last run.
                if (aCntx.GetDataSet(alfaSql).Count == 0)
                {
                    AlfaInstance solMatch = aCntx.GetInstance(ds[i].Reference);
                    if (solMatch != null)
                    {
                        iCount++;
                        AlfaInstance newMatch = aCntx.CreateInstance("TacticalBusinessSupport");
                        artifactManager.CopyArtifactProperties(solMatch, newMatch, true);
                        alfaModelSource.CopyInstance(solMatch, newMatch, "SolutionMap,Object,XObject,YObject,StartDate,EndDate");
                        aCntx.AddRelation(newMatch.Reference, "ITMasterPlan", aPlanRef);
                        aCntx.AddRelation(newMatch.Reference, "Project", aSolRef);
                        // Each life-cycle phase of the source row becomes a TimeStatus owned by
                        // the new record. Rows without a life cycle get none.
                        ObjectPhaseArray phases = (ObjectPhaseArray)tls[ds[i].Reference];
                        if (phases != null)
                        {
                            for (int iPhase = 0; iPhase < phases.Count; iPhase++)
                            {
                                ObjectPhase phase = phases[iPhase];
                                AlfaInstance tlPhase = aCntx.CreateInstance("TimeStatus");
                                tlPhase.PutValue("Owner", newMatch.Reference);
                                tlPhase.PutValue("StartDate", phase.Start);
                                tlPhase.PutValue("EndDate", phase.End);
                                tlPhase.PutValue("Status", phase.Name);
                            }
                        }
                    }
                }
            }
            return iCount;
        }
        
        /// <summary>
        /// Makes a full copy, then prefixes the source name with the translated "Copy of" and sets
        /// the default release status on the copy.
        /// </summary>
        public static void CreateMapAsCopy(IAlfaContext aCntx, AlfaInstance aFromInst, AlfaInstance aToInst)
        {
            CopyMapFull(aCntx, aFromInst, aToInst);
            string mapName = aCntx.GetStrValue(aFromInst, "Name");
            mapName = SolTr.Translate("Copy of") + " " + mapName;
            aCntx.PutValue(aToInst, "Name", mapName);
            ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(aCntx, aToInst);
        }

        /// <summary>
        /// Copies the map's artifact properties, axis and status fields, and PreferedObjects links
        /// into an existing target instance. It then clones every view of the source map and
        /// attaches the clones to the target.
        /// </summary>
        public static void CopyMapFull(IAlfaContext aCntx, AlfaInstance aFromInst, AlfaInstance aToInst)
        {
            AlfaReference newId = aToInst.Reference;
            ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);
            artifactManager.CopyArtifactProperties(aFromInst, aToInst, false);
            aCntx.ModelSource.CopyInstance(aFromInst, aToInst, "XObjects1,XObjects2,YObjects1,YObjects2,Status,XObjects1Refs,XObjects2Refs,YObjects1Refs,YObjects2Refs");

            AlfaRefArray arr = aCntx.GetRefArrayValue(aFromInst, "PreferedObjects");
            for (int i = 0; i < arr.Count; i++)
                aCntx.AddRelation(newId, "PreferedObjects", arr[i]);

            // copy Views
            AlfaSql alfaSql = new AlfaSql("ITMapView", "");
            alfaSql.Where = "ITMap = '" + aFromInst.Reference + "'";
            AlfaDataSet ds = aCntx.GetDataSet(alfaSql);
            AlfaInstRefArray insArr = new AlfaInstRefArray(ds.GetRowsReferences());
            if (insArr.Count > 0)
            {
                // Loads the view instances in one batch. Views that could not be loaded have a
                // null Instance and are skipped.
                aCntx.ModelSource.GetActualInstances(insArr);
                for (int i = 0; i < insArr.Count; i++)
                {
                    AlfaInstRef iRef = insArr[i];
                    if (iRef.Instance != null)
                    {
                        AlfaInstance newISIns = aCntx.CreateInstance("ITMapView");
                        aCntx.ModelSource.CopyInstance(iRef.Instance, newISIns, "Name,Description");
                        // Map sections visibility       
                        aCntx.ModelSource.CopyInstance(iRef.Instance, newISIns, "HiddenXObjects1,HiddenXObjects2,HiddenYObjects1,HiddenYObjects2,HiddenObjects,AspectBusinessProcess,AspectOrgaUnit,AspectMarketProduct");
                        aCntx.AddRelation(newISIns, "ITMap", aToInst);
                    }
                }
            }
        }
        
        /// <summary>
        /// Copies a folder into the plan together with its maps. With bRecursive, every folder
        /// reachable through ConsistsOf is copied too, along with its maps. The target folder
        /// aToInst must already exist and receives the source's name and description.
        /// </summary>
        public static void CopyMapFolderFull(IAlfaContext aCntx, AlfaInstance aFromInst, AlfaInstance aToInst, AlfaReference aPlanRef, bool bRecursive)
        {
            AlfaReference newId = aToInst.Reference;
            Hashtable folders = new Hashtable();
            Hashtable maps = new Hashtable();
            aCntx.ModelSource.CopyInstance(aFromInst, aToInst, "Name,Description");
            aCntx.AddRelation(aToInst.Reference, "ITMasterPlan", aPlanRef);
            AlfaInstRefArray folderInstArr = new AlfaInstRefArray();
            AlfaRefArray mapsRefArr = new AlfaRefArray(100);
            mapsRefArr.Add(aCntx.GetRefArrayValue(aFromInst, "Maps"));
            if (bRecursive)
            {
                AlfaRefArray cons = aCntx.GetAllObjectsRecursive(aFromInst.Reference, "ConsistsOf");
                // The first entry of the recursive result is dropped before the remaining folders
                // are copied. The source folder is added separately below and mapped to aToInst.
                cons.RemoveAt(0);
                if (cons.Count > 0)
                {
                    folderInstArr = new AlfaInstRefArray(cons);
                    aCntx.ModelSource.GetActualInstances(folderInstArr);
                    for (int i = 0; i < folderInstArr.Count; i++)
                    {
                        AlfaInstRef iRef = folderInstArr[i];
                        if (iRef.Instance != null)
                        {
                            AlfaRefArray refArr = aCntx.GetRefArrayValue(iRef.Instance, "Maps");
                            mapsRefArr.Add(refArr);
                            // copy Folders
                            AlfaInstance newFolder = aCntx.CreateInstance("ITMasterPlanFolder");
                            aCntx.ModelSource.CopyInstance(iRef.Instance, newFolder, "Name,Description");
                            aCntx.AddRelation(newFolder.Reference, "ITMasterPlan", aPlanRef);
                            // Each old folder is keyed to its copy so that the relation pass can
                            // find it.
                            folders.Add(iRef, newFolder);
                        }
                    }
                }
            }
            AlfaInstRef ir = new AlfaInstRef(aFromInst);
            // The source folder joins the list so that its own ConsistsOf and Maps links are
            // rebuilt onto aToInst.
            folderInstArr.Add(ir);
            folders.Add(ir, aToInst);

            // copy Maps
            AlfaInstRefArray mapsInstArr = new AlfaInstRefArray(mapsRefArr);
            aCntx.ModelSource.GetActualInstances(mapsInstArr);
            for (int i = 0; i < mapsInstArr.Count; i++)
            {
                AlfaInstRef iRef = mapsInstArr[i];
                if (iRef.Instance != null)
                {
                    AlfaInstance newMap = aCntx.CreateInstance("ITMasterPlanMap");
                    CopyMapFull(aCntx, iRef.Instance, newMap);
                    maps.Add(iRef, newMap);
                    aCntx.AddRelation(newMap.Reference, "ITMasterPlan", aPlanRef);
                }
            }

            // establish relations
            AlfaRefArray refArrCons = new AlfaRefArray();
            // Second pass: for each old folder, its ConsistsOf children and its maps are looked up
            // in the tables and linked to the new folder. Entries with no copy, such as subfolders
            // when bRecursive is false, give null and get no relation.
            for (int i = 0; i < folderInstArr.Count; i++)
            {
                AlfaInstRef folderIR = folderInstArr[i];
                AlfaInstance newFolder = (AlfaInstance)folders[folderIR];
                refArrCons = aCntx.GetRefArrayValue(folderIR.Instance, "ConsistsOf");
                for (int j = 0; j < refArrCons.Count; j++)
                {
                    AlfaReference cnRef = refArrCons[j];
                    AlfaInstance consFolder = (AlfaInstance)folders[cnRef];
                    if (consFolder != null)
                        aCntx.ModelSource.AddRelation(newFolder, "ConsistsOf", consFolder);
                }
                refArrCons = aCntx.GetRefArrayValue(folderIR.Instance, "Maps");
                for (int j = 0; j < refArrCons.Count; j++)
                {
                    AlfaReference cnRef = refArrCons[j];
                    AlfaInstance consMap = (AlfaInstance)maps[cnRef];
                    if (consMap != null)
                        aCntx.ModelSource.AddRelation(newFolder, "Maps", consMap);
                }
            }

        }        
    }


 
}
