/*
 * Static helpers copy, link and query business processes, their models, information flows and
 * supporting applications through an IAlfaContext. All process copies go through
 * CopyProcessInternal, which recurses down ConsistsOf and also duplicates business data and
 * provided services. One instance method fills missing hierarchical LevelIDs across a model's
 * process tree and runs the collected UPDATEs in one batch. BusinessProcessModelDef reads gap
 * demand stereotypes from the XML definition stored under the BusinessProcessManager name.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Xml;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;


namespace ITPlanSolution {
	public class BusinessProcessManager {
		IAlfaContext cntx;

		public BusinessProcessManager(IAlfaContext aCntx) {
			cntx = aCntx;
		}

		/// <summary>
		/// Picks BPInformationFlow rows by aType: "Inputs" matches flows whose From is aRef,
		/// "Outputs" those whose To is aRef, and an empty string either end; the reference is
		/// inlined as text.
		/// </summary>
		public static AlfaRefArray GetConnections(IAlfaContext aCntx, AlfaReference aRef, string aType) {
			AlfaSql sql = new AlfaSql("BPInformationFlow", "");
			switch (aType) {
				case "Inputs" :
					sql.Where = "From = '" + aRef + "'";
					break;
				case "Outputs" :
					sql.Where = sql.Where + "To = '" + aRef + "'";
					break;
				case "" :
					sql.Where = sql.Where + "(OR To = '" + aRef + "' From = '" + aRef + "')";
					break;
			}
			return aCntx.GetDataSet(sql).GetRowsReferences();
		}

		/// <summary>
		/// If the context cannot create the class, an AlfaSolutionException is thrown before any
		/// relation is added.
		/// </summary>
		public static AlfaInstance CreateInformationFlow(IAlfaContext aCntx, AlfaReference aFromRef, AlfaReference aToRef) {
			AlfaInstance tmp = aCntx.CreateInstance("BPInformationFlow");
			if (tmp == null) {
				throw new AlfaSolutionException(SolTr.Translate("Cannot create an object of the class Business Process Information Flow."));
			}
			aCntx.AddRelation(tmp.Reference, "From", aFromRef);
			aCntx.AddRelation(tmp.Reference, "To", aToRef);
			return tmp;
		}

		/// <summary>
		/// When the target still has no BaseID after the field copy, it takes the source reference
		/// as text, so a chain of copies keeps the first base.
		/// </summary>
		public static void CopyInformationFlow(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst) {
			AlfaModelSource ms = aCntx.ModelSource;
			ArtifactManager.CopyArtifactProperties(aCntx, fromInst, toInst, true);
			ms.CopyInstance(fromInst, toInst, "BaseID,Name,ShortName,Description,Data,Documents");
			if (aCntx.GetStrValue(toInst, "BaseID") == "") {
				aCntx.PutValue(toInst, "BaseID", fromInst.Reference.ToString());	
			}
		}

		/// <summary>
		/// Copies the model under a numbered name, then copies each root process (BelongsTo empty)
		/// of the source model into the target with full structure and services.
		/// </summary>
		public static void CopyProcessModel(IAlfaContext aCntx, AlfaInstance aSrcModel, AlfaInstance aTargetModel) {
			AlfaSql sql = new AlfaSql("BusinessProcessModel", "Name");
			AlfaDataSet dset = aCntx.GetDataSet(sql);
			Hashtable hash = new Hashtable();
			int i;
			// Existing model names are indexed first so the numbering loop can test for clashes; a
			// repeated name overwrites the earlier entry.
			for (i = 0; i < dset.Count; i++) {
				hash[(string) dset.GetString(i, "Name")] = dset[i];
			}

			// Copy the model
			aCntx.ModelSource.CopyInstance(aSrcModel, aTargetModel, "Name,Description");
			// Create a copy name for the process model
			string cpyName = aCntx.GetStrValue(aTargetModel, "Name");
			// Always appends a number starting at 1 and takes the first unused one: copying
			// "Sales" while "Sales 1" exists gives "Sales 2".
			for (i = 1; ; i++) {
				string tmpName = cpyName + " " + i;
				if (hash.ContainsKey(tmpName) == false) {
					cpyName = tmpName;
					break;
				}
			}
			aCntx.PutValue(aTargetModel, "Name", cpyName);
			ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(aCntx, aTargetModel);

			// Copy all business processes
			sql = new AlfaSql("BusinessProcess", "");
			sql.Where = "(AND Model = '" + aSrcModel.Reference + "' BelongsTo IS NULL)";
			dset = aCntx.GetDataSet(sql);
			// Get all business process for the model
			AlfaRefArray prcRefs = dset.GetRowsReferences();
			AlfaInstArray srcInstances = new AlfaInstArray();
			AlfaInstArray targetInstances = new AlfaInstArray();
			if (prcRefs.Count == 0) {
				return;
			}
			AlfaInstRefArray tmp = new AlfaInstRefArray(prcRefs);
			aCntx.ModelSource.GetInstances(tmp);
			// Source and copy are appended in pairs, so the same index in srcInstances and
			// targetInstances names a source and its copy; the recursion keeps adding pairs in
			// that order.
			for (int j = 0; j < tmp.Count; j++) {
				AlfaInstance srcProc = tmp[j].Instance;
				if (srcProc != null) {
					srcInstances.Add(srcProc);
					AlfaInstance targetProc = aCntx.ModelSource.CreateInstance(srcProc.Class);
					targetProc.PutValue("Model", aTargetModel.Reference);
					targetInstances.Add(targetProc);
					CopyProcessInternal(aCntx, srcInstances, targetInstances, srcProc, targetProc, aTargetModel.Reference);
				}
			}
		}

		public static void CopyProcess(IAlfaContext aCntx, AlfaReference aSrcRef, AlfaReference aTargetRef) {
			CopyProcess(aCntx, aSrcRef, aTargetRef, true, true, true);
		}

		public static void CopyProcess(IAlfaContext aCntx, AlfaReference aSrcRef, AlfaReference aTargetRef, bool bCopyStructure, bool bCopyServices, bool bCopyResponsibilities = true) {
			string aPropsToCopy = "ShortName,LevelID,LevelIDNum,Description,BaseID";
			CopyProcess(aCntx, aSrcRef, aTargetRef, bCopyStructure, bCopyServices, aPropsToCopy, bCopyResponsibilities);
		}

		/// <summary>
		/// Throws unless both references resolve. The source's Model is passed down so every new
		/// sub process joins it; Name is written last as "Copy of" plus the source name, overriding
		/// any Name in aPropsToCopy.
		/// </summary>
		public static void CopyProcess(IAlfaContext aCntx, AlfaReference aSrcRef, AlfaReference aTargetRef, bool bCopyStructure, bool bCopyServices, string aPropsToCopy, bool bCopyResponsibilities  = true) {
			AlfaInstance srcObj = aCntx.GetInstance(aSrcRef);
			AlfaInstance targetObj = aCntx.GetInstance(aTargetRef);
			if ((srcObj == null) || (targetObj == null)) {
				throw new AlfaSolutionException(SolTr.Translate("Cannot find the source/target object."));
			}
			aCntx.ModelSource.CopyInstance(srcObj,targetObj, "Model");
			AlfaReference aModelRef = aCntx.GetRefValue(aSrcRef,"Model");
			AlfaInstArray srcInstances = new AlfaInstArray();
			srcInstances.Add(srcObj);
			AlfaInstArray targetInstances = new AlfaInstArray();
			targetInstances.Add(targetObj);
			CopyProcessInternal(aCntx, srcInstances, targetInstances, srcObj, targetObj, aModelRef, bCopyStructure, bCopyServices, aPropsToCopy, bCopyResponsibilities);
			// Retrieve the new name for the process.
			string srcName = aCntx.GetStrValue(srcObj, "Name");
			aCntx.PutValue(targetObj, "Name", "Copy of " + srcName);
			ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(aCntx, targetObj);
		}

		private static void CopyProcessInternal(IAlfaContext aCntx, AlfaInstArray srcInstances, AlfaInstArray targetInstances,
			AlfaInstance aSrcProcess, AlfaInstance aTargetProcess, AlfaReference aModelRef) {
				string aPropsToCopy = "ShortName,LevelID,LevelIDNum,Description,BaseID";
				CopyProcessInternal(aCntx, srcInstances, targetInstances, aSrcProcess, aTargetProcess, aModelRef, true, true, aPropsToCopy, true);
		}

		private static void CopyProcessInternal(IAlfaContext aCntx, AlfaInstArray srcInstances, AlfaInstArray targetInstances,
															AlfaInstance aSrcProcess, AlfaInstance aTargetProcess, AlfaReference aModelRef, 
															bool bCopyStructure, bool bCopyServices, string aPropsToCopy, bool bCopyResponsibilities = true) {
			// Make the copy
			ArtifactManager.CopyArtifactProperties(aCntx, aSrcProcess, aTargetProcess, bCopyResponsibilities);
			aCntx.ModelSource.CopyInstance(aSrcProcess, aTargetProcess, aPropsToCopy);
			if (aCntx.GetStrValue(aTargetProcess, "BaseID") == "") {
				aCntx.PutValue(aTargetProcess, "BaseID", aSrcProcess.Reference.ToString());	
			}
			BusinessObjectManager.CopyBusinessData(aCntx, aSrcProcess.Reference, aTargetProcess.Reference);
			// Copy all sub processes
			if (bCopyStructure) {
				// Each resolvable sub process in ConsistsOf gets a fresh instance of its class in
				// aModelRef, is related to the new parent and copied recursively with the same
				// flags, so the subtree is duplicated depth-first.
				AlfaRefArray subProcesses = aCntx.GetRefArrayValue(aSrcProcess, "ConsistsOf");
				if (subProcesses.Count > 0) {
					AlfaInstRefArray tmp = new AlfaInstRefArray(subProcesses);
					aCntx.ModelSource.GetInstances(tmp);
					for (int i = 0; i < tmp.Count; i++) {
						AlfaInstance subProc = tmp[i].Instance;
						if (subProc != null) {
							srcInstances.Add(subProc);
							AlfaInstance newSubProc = aCntx.ModelSource.CreateInstance(subProc.Class);
							newSubProc.PutValue("Model", aModelRef);
							targetInstances.Add(newSubProc);
							aCntx.ModelSource.AddRelation(aTargetProcess, "ConsistsOf", newSubProc);
							CopyProcessInternal(aCntx, srcInstances, targetInstances, subProc, newSubProc, aModelRef, bCopyStructure, bCopyServices, aPropsToCopy, bCopyResponsibilities);
						}
					}
				}
			}
			// Each service the source provides gets a new instance of its class, with Object and
			// Provider set to the target process before the service contents are copied.
			if (bCopyServices) {
				// Copy all services provided by this process
				AlfaDataSet serviceSet = BusinessServiceManager.GetObjectServices(aCntx, aSrcProcess.Reference);
				for (int i = 0; i < serviceSet.Count; i++) {
					AlfaInstance bsSrc = aCntx.GetInstance(serviceSet[i].Reference);
					if (bsSrc != null) {
						AlfaInstance bsTarget = aCntx.ModelSource.CreateInstance(bsSrc.Class);
						bsTarget.PutValue("Object", aTargetProcess);
						bsTarget.PutValue("Provider", aTargetProcess);
						BusinessServiceManager.CopyBusinessService(aCntx, bsSrc, bsTarget, true, true);
					}
				}
			}
		}

		/// <summary>
		/// Both references must resolve, since the instances are used without a null check.
		/// </summary>
		public static void CreateRootProcess(IAlfaContext aCntx, AlfaReference aModelRef, AlfaReference aPrcsRef) {
			AlfaInstance modelInst = aCntx.GetInstance(aModelRef);
			AlfaInstance prcsInst = aCntx.GetInstance(aPrcsRef);
			prcsInst.PutValue("Model", aModelRef);
			prcsInst.Mandates = modelInst.Mandates;
		}

		public static void RemoveRootProcess(IAlfaContext aCntx, AlfaReference aModelRef, AlfaReference aPrcsRef) {
		}

		/// <summary>
		/// Besides the ConsistsOf link, the child takes the parent's mandates and Model, so it
		/// lands in the same model as its parent.
		/// </summary>
		public static void AddSubProcess(IAlfaContext aCntx, AlfaReference aParent, AlfaReference aChild) {
			AlfaInstance parentInst = aCntx.GetInstance(aParent);
			AlfaInstance childInst = aCntx.GetInstance(aChild);
			childInst.Mandates = parentInst.Mandates;
			aCntx.ModelSource.AddRelation(parentInst, "ConsistsOf", childInst);
			AlfaReference modelRef = aCntx.GetRefValue(parentInst, "Model");
			childInst.PutValue("Model", modelRef);
		}

		public static void RemoveSubProcess(IAlfaContext aCntx, AlfaReference aParent, AlfaReference aChild) {
			AlfaInstance parentInst = aCntx.GetInstance(aParent);
			AlfaInstance childInst = aCntx.GetInstance(aChild);
			aCntx.ModelSource.RemoveRelation(parentInst, "ConsistsOf", childInst);
		}

		/// <summary>
		/// Merges applications from three sources and removes duplicates; an empty input returns an
		/// empty array without querying.
		/// </summary>
		public static AlfaRefArray GetSupportingApplications(IAlfaContext aCntx, AlfaRefArray prcRefs) {
			if (prcRefs.Count == 0) {
				return new AlfaRefArray();
			}
			AlfaDataSet dset = aCntx.GetDataSet(prcRefs, "Applications", "");
			AlfaRefArray appRefs = dset.GetColumnRefArray("Applications");
			// We also look in the services.
			int appClass = aCntx.GetClassId("Application");
			// Second source: BusinessSupport rows whose Object is of the Application class and
			// whose XObject contains any of the processes.
			AlfaSql sql = new AlfaSql("BusinessSupport", "Object");
			sql.Where = "(AND Object TypeOf '" + appClass + "' XObject ContainsOR '" + prcRefs.ToCommaString() +"')";
			dset = aCntx.GetDataSet(sql);
			appRefs.Add(dset.GetColumnRefArray("Object"));
			appRefs.RemoveDuplications();
			// Do we support some services which a Application provides?
			sql = new AlfaSql("Application", "");
			// Third source: applications providing a service that is consumed by a service
			// attached to one of the processes, found by joining BusinessService twice.
			sql.Join = "INNERJOIN BusinessService AS B1 ON B1.Provider = Application.REFSTR" +
						"\r\nINNERJOIN BusinessService AS B2 ON B2.ConsumedServices = B1.REFSTR";
			sql.Where = "(AND B2.Object ContainsOR '" + prcRefs.ToCommaString() +"')";
			dset = aCntx.GetDataSet(sql);
			appRefs.Adjoin(dset.GetRowsReferences());
			appRefs.RemoveDuplications();
			// Retrieve all Applications
			appRefs.RemoveIfClass(aCntx.GetClassId("Application"), false);
			return appRefs;
		}

		public static void OnDeleteProcess(IAlfaContext aCntx, AlfaReference aRef) {
		}
        
        /// <summary>
        /// Gives processes without a LevelID one and leaves existing IDs alone: roots take the next
        /// integer after the highest numeric root ID, children take the parent ID, a dot and a
        /// number. UPDATEs run only at the end, so each new ID is passed down explicitly.
        /// </summary>
        public void RescanLevelIDForModel(AlfaReference aModelRef) {
            AlfaStrArray sqlList = new AlfaStrArray(200);
            Hashtable processedHash = new Hashtable();
            string sqlRoots = string.Format("SELECT REFSTR,LEVELID FROM BUSINESSPROCESS WHERE MODEL = '{0}' AND BELONGSTO IS NULL " +
                "ORDER BY LEVELIDNUM, NAME", aModelRef);
            AlfaDataSet rootDset = cntx.ModelSource.GetDataSetSql(sqlRoots);
            int intLevelNo = 0;
            // First the max value among the top processes
            for (int i = 0; i < rootDset.Count; i++) {
                // Non-integer IDs such as "1.2" fail int.Parse and are ignored by the empty catch;
                // roots "1", "3" and "" give a maximum of 3.
                string rootLevelID = rootDset.GetString(i, "LEVELID").Trim();
                if (!string.IsNullOrEmpty(rootLevelID)) {
                    try {
                        intLevelNo = Math.Max(int.Parse(rootLevelID), intLevelNo);
                    } catch {
                    }
                }
            }
            for (int i = 0; i < rootDset.Count; i++) {
                AlfaReference prcRef = rootDset.GetReference(i, "REFSTR");
                processedHash[prcRef] = prcRef;
                string levelID = rootDset.GetString(i, "LEVELID").Trim();
                // Continuing the example, the empty root becomes "4", and LEVELIDNUM is derived
                // from it through CommonUtil.GetLevelIDNum.
                if (string.IsNullOrEmpty(levelID)) {
                    intLevelNo++;
                    levelID = intLevelNo.ToString();
                    string strLevelNum = CommonUtil.GetLevelIDNum(levelID);
                    string sql = string.Format("UPDATE BUSINESSPROCESS SET LEVELID = '{0}', LEVELIDNUM = '{1}' WHERE REFSTR = '{2}';", levelID, strLevelNum, prcRef);
                    sqlList.Add(sql);
                }
                RescanLevelIDForProcess(prcRef, levelID, sqlList, processedHash);
            }
            if (sqlList.Count > 0) {
                sqlRoots = sqlList.ToString("\n");
                cntx.ModelSource.ExecuteNativeSqlDirect(sqlRoots, true);
            }
        }
        /// <summary>
        /// Applies the same scheme to the children whose BELONGSTO is aParentRef, ordered by name,
        /// then recurses into each.
        /// </summary>
        private void RescanLevelIDForProcess(AlfaReference aParentRef, string aParentLevelID, AlfaStrArray aSqlArray, Hashtable aHash) {
            string sqlProcesses = string.Format("SELECT REFSTR,LEVELID FROM BUSINESSPROCESS WHERE BELONGSTO = '{0}' ORDER BY NAME", aParentRef);
            AlfaDataSet dset = cntx.ModelSource.GetDataSetSql(sqlProcesses);
            int intLevelNo = 0;
            // Check first the max child no for all processes on this level.
            for (int i = 0; i < dset.Count; i++) {
                string levelID = dset.GetString(i, "LEVELID").Trim();
                if (!string.IsNullOrEmpty(levelID)) {
                    try {
                        // Only the last dot segment counts: with siblings "2.1" and "2.5" the
                        // maximum is 5, so an unnumbered sibling under "2" becomes "2.6".
                        AlfaStrArray levelIDArray = new AlfaStrArray(levelID, '.');
                        if (levelIDArray.Count > 0) {
                            intLevelNo = Math.Max(int.Parse(levelIDArray[levelIDArray.Count - 1]), intLevelNo);
                        }
                    } catch {
                    }
                }
            }
            // Then to update all process without any LevelID
            for (int i = 0; i < dset.Count; i++) {
                AlfaReference prcRef = dset.GetReference(i, "REFSTR");
                // Each process is handled once; a reference already in the shared hash is skipped
                // with its subtree, which also stops a BELONGSTO cycle from recursing forever.
                if (!aHash.ContainsKey(prcRef)) {
                    aHash[prcRef] = prcRef;
                    string levelID = dset.GetString(i, "LEVELID").Trim();
                    if (string.IsNullOrEmpty(levelID)) {
                        intLevelNo++;
                        levelID = aParentLevelID + "." + intLevelNo;
                        string strLevelNum = CommonUtil.GetLevelIDNum(levelID);
                        string sql = string.Format("UPDATE BUSINESSPROCESS SET LEVELID = '{0}', LEVELIDNUM = '{1}' WHERE REFSTR = '{2}';", levelID, strLevelNum, prcRef);
                        aSqlArray.Add(sql);
                    }
                    RescanLevelIDForProcess(prcRef, levelID, aSqlArray, aHash);
                }
            }
        }

		/// <summary>
		/// Throws if the process does not resolve; otherwise copies Name and ShortName into
		/// aVariant and links it through VariantOf.
		/// </summary>
		public static void CreateProcessVariant(IAlfaContext aCntx, AlfaReference aProcRef, AlfaInstance aVariant) {
			AlfaInstance srcInst = aCntx.GetInstance(aProcRef);
			if (srcInst == null) {
				throw new AlfaSolutionException(SolTr.Translate("The business process does not exist."));
			} else {
				aCntx.ModelSource.CopyInstance(srcInst, aVariant, "Name,ShortName");
				aVariant.PutValue("VariantOf", aProcRef);
				AlfaSql sqlServices = new AlfaSql("BusinessService", "");
				sqlServices.Where = string.Format("Provider = '{0}'", aProcRef);
				AlfaDataSet dset = aCntx.GetDataSet(sqlServices);
				if (!AlfaDataSet.IsNullOrEmpty(dset)) {
					// Unresolved services are dropped; Provider and Object are written after
					// CopyBusinessService, so each new service points at the variant whatever the
					// copy set.
					AlfaInstRefArray tmpRefs = new AlfaInstRefArray(dset.GetRowsReferences());
					aCntx.ModelSource.GetActualInstances(tmpRefs);
					tmpRefs.RemoveNullInstances();
					for (int i = 0; i < tmpRefs.Count; i++) {
						AlfaInstance bsSrcInst = tmpRefs[i].Instance;
						AlfaInstance bsNewInst = aCntx.CreateInstance("BusinessService");
						BusinessServiceManager.CopyBusinessService(aCntx, bsSrcInst, bsNewInst, true, true);
						bsNewInst.PutValue("Provider", aVariant.Reference);
						bsNewInst.PutValue("Object", aVariant.Reference);
					}
				}
			}
		}

		public static BusinessProcessModelDef ReadBusinessProcessModelDef(IAlfaContext aCntx) {
			BusinessProcessModelDef tmp = new BusinessProcessModelDef();
			tmp.ReadXml(aCntx);
			return tmp;
		}
	}


	public class BusinessProcessModelDef {
		AlfaStrArray gapDemandStereotypes = new AlfaStrArray();

		public BusinessProcessModelDef() {
		}

		public AlfaStrArray GapDemandStereotypes {
			get {return gapDemandStereotypes;} 
		}

		/// <summary>
		/// Returns with the list left empty when no definition or empty text is stored.
		/// </summary>
		public void ReadXml(IAlfaContext aCntx) {
			string className = "BusinessProcessManager";
			AlfaViewManager vwMgr = aCntx.ModelSource.ViewManager;
			AlfaXmlObject xmlObj = vwMgr.GetXmlObjectDef(className);
			if ((xmlObj == null) || (xmlObj.XmlDef == "")) {
				return;
			}
			MemoryStream ms = null;
			XmlTextReader reader = null;
			try {
				// The text is written to a MemoryStream and rewound so the reader starts at the
				// beginning; with XmlResolver null no external entities or DTDs are fetched.
				ms = new MemoryStream();
				StreamWriter sw = new StreamWriter(ms);
				sw.Write(xmlObj.XmlDef);
				sw.Flush();
				ms.Position = 0;
				reader = new XmlTextReader(ms);
				reader.XmlResolver = null;
				// Attributes are read from any element named BusinessProcessManager, and reading
				// stops at the first end tag this loop meets.
				while (reader.Read()) {
					switch (reader.NodeType) {
						case XmlNodeType.Element:
							if (reader.Name == className) {
								ReadXml(reader);
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			} finally {
				if (ms != null) {
					ms.Close();
				}
			}
		}

		/// <summary>
		/// Splits GapDemandStereotypes at commas, so "Gap,Demand" gives two entries that replace
		/// any earlier list; other attributes are ignored.
		/// </summary>
		protected void ReadXml(XmlTextReader reader) {
			for (int i = 0; i < reader.AttributeCount; i++) {
				reader.MoveToAttribute(i);
				if (reader.Name == "GapDemandStereotypes") {
					gapDemandStereotypes = new AlfaStrArray(reader.Value, ',');
				}
			}
			reader.MoveToElement(); // Moves the reader back to the element node. 
			
				// A self-closing element has no content and no end tag, so returning here keeps
				// the loop from reading past it.
				if (reader.IsEmptyElement) {
					return;
				}
				// Child elements are not interpreted; the reader advances to the next end tag and
				// returns there.
				while (reader.Read()) {
					switch (reader.NodeType) {
						case XmlNodeType.Element:
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}

	}

}
