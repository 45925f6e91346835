/*
 * Checks a solution business process model into the inventory model it is based on, inside two
 * transactions. CheckIn first requires an approved model status, then Init loads the solution
 * processes, their audit timestamps, their solution operations and a map from each solution
 * process to its inventory process. In the first transaction, unlinked processes get new inventory
 * processes and changed linked ones are updated. After that, the inventory hierarchy is aligned
 * and the objects named by solution operations are moved onto successor processes. The second
 * transaction deletes the inventory processes of solution processes marked Deleted, and finally
 * the inventory model's LevelIDs are rescanned.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// The SolutionBusinessProcessModelProcessor implements the check-in of a solution business process model into its inventory model.
	/// </summary>
	public class SolutionBusinessProcessModelProcessor
	{
		private IAlfaContext Cntx;
		private BusinessProcessPlanManager manager;
		private ArtifactManager artifactMngr;
		private AlfaReference solModel;
		private AlfaReference invModel;
		private AlfaDataSet solDS;
		private AlfaDataSet invDS;
		private AlfaDataSet operDS;
		private AlfaDataSet auditDS;
		/// <summary>
		/// Maps each solution process reference to its inventory process reference (its Base). The
		/// map is filled in Init and updated by CreateNewProcess, so the later hierarchy and
		/// successor passes see newly created inventory processes.
		/// </summary>
		private Hashtable invBySol = new Hashtable();

		public SolutionBusinessProcessModelProcessor(IAlfaContext aCntx, BusinessProcessPlanManager aManager, AlfaReference aSolModel)
		{
			Cntx = aCntx;
			manager = aManager;
			solModel = aSolModel;
			// The inventory model is the solution model's Base reference, fixed for the lifetime
			// of this processor.
			invModel = Cntx.GetRefValue(aSolModel, "Base");
		}

		/// <summary>
		/// Reloads all per-check-in state. CheckIn calls it only after the status check, inside the
		/// first transaction.
		/// </summary>
		private void Init()
		{
			invBySol.Clear();

			AlfaSql sql = new AlfaSql("BusinessProcess", "LevelIDNum,LevelID,Name,BelongsTo", "");
			sql.Where = "Model CONTAINS " + invModel.ToSqlString();
			invDS = Cntx.GetDataSet(sql);

			sql = new AlfaSql("SolutionBusinessProcess", "LevelIDNum,LevelID,Name,Base,BelongsTo,Deleted,Targets", "");
			sql.Where = "Solution CONTAINS " + solModel.ToSqlString();
			solDS = Cntx.GetDataSet(sql);

			AlfaRefArray refs = solDS.GetRowsReferences();
			// Holds the last-update audit row of every solution process. UpdateExistProcess uses
			// it to skip processes that have not changed.
			auditDS = DBAuditManager.GetObjectsLastUpdate(Cntx.ModelSource, refs);

			for (int i = 0; i < solDS.Count; i++)
			{
				AlfaReference solProc = solDS[i].Reference;
				AlfaReference invProc = solDS.GetReference(i, "Base");
				// Hashtable.Add throws ArgumentException if the same solution reference appears
				// twice. A row with no Base is stored with an empty reference, which marks it as
				// not yet linked.
				invBySol.Add(solProc, invProc);
			}

			// Each operation row links a Source solution process to a Target solution process for
			// one Object, and UseCase selects how that object is moved.
			sql = new AlfaSql("SolutionPROCOperation", "Object,Source,Target,UseCase", "");
			sql.Where = "Solution CONTAINS " + solModel.ToSqlString();
			operDS = Cntx.GetDataSet(sql);
			
			artifactMngr = new ArtifactManager(Cntx);
		}
		/// <summary>
		/// Create a new inventory process for solution process which is not linked,
		/// update inventory process for solution process which is linked and process has changed,
		/// copy process properties from linked solution process to inventory process.
		/// </summary>
		public void CheckIn()
		{
			// CheckIn starts and ends its own transactions, so it refuses to run inside one that
			// is already open.
			if (Cntx.ModelSource.GetActiveTransaction() != null)
				throw new AlfaSolutionException(SolTr.Translate("The check-in cannot be executed during the transaction."));

			bool bARISImport = false;
			bool created = false;
			Cntx.StartTransaction();
			try
			{
				AlfaInstance inst = Cntx.GetInstanceForUpdate(solModel);
				if (inst == null)
					throw new AlfaSolutionException(SolTr.Translate("The solution business process model has not been found."));

				// A model counts as ARIS-imported when ARIS_IMPORT_TIME holds any value other than
				// DateTime.MinValue. In that case UpdateExistProcess copies properties
				// differently, and CopyBusinessProcessIntoInventory is skipped.
				bARISImport = Cntx.GetDateTimeValue(inst, "ARIS_IMPORT_TIME") != DateTime.MinValue;

				string solBSPModelStatus = Cntx.ReleaseStatusManager.GetApprovedStatus("SolutionBusinessProcessModel");
				if (Cntx.GetStrValue(solModel, "Status", false) != solBSPModelStatus)
					throw new AlfaSolutionException(string.Format(SolTr.Translate("The solution business process model cannot be checked in because it does not have the status '{0}'."), solBSPModelStatus));
				// Init runs only after the status check passes, so a rejected model loads no data.
				Init();

				// Creation and update come first, so every non-deleted solution process has an
				// inventory counterpart in invBySol before the hierarchy and successor passes run.
				for (int i = 0; i < solDS.Count; i++)
				{
					bool del = solDS.GetBool(i, "Deleted");
					if (!del)
					{
						AlfaReference invProc = (AlfaReference)invBySol[solDS[i].Reference];
						if (invProc.IsEmpty)
						{
							// The returned reference is used below, because the local invProc was
							// empty before creation.
							invProc = CreateNewProcess(solDS[i].Reference);
						}
						else
						{
							UpdateExistProcess(solDS[i].Reference, bARISImport);
						}

						if (!bARISImport)
						{
							AlfaInstance solInst = Cntx.GetInstance(solDS[i].Reference);
							AlfaInstance invInst = Cntx.GetInstance(invProc);
							manager.CopyBusinessProcessIntoInventory(solInst, invInst);
						}
					}
				}

				// This pass and the next cover every row, including those marked Deleted. Parents
				// are resolved through invBySol, which is why the hierarchy is aligned only after
				// all creations are done.
				for (int i = 0; i < solDS.Count; i++)
				{
					UpdateHierarchy(solDS[i].Reference);
				}

				for (int i = 0; i < solDS.Count; i++)
				{
					CopyBusinessProcessToSuccessor(solDS[i].Reference);
				}

				// Only the first entry of the comma-separated retired status set is used. If the
				// set is empty, the status is left unchanged.
				AlfaStrArray retStatuses = new AlfaStrArray(Cntx.ReleaseStatusManager.GetRetiredStatusSet("SolutionBusinessProcessModel"), ',');

				if (retStatuses.Count > 0)
					Cntx.PutValue(solModel, "Status", retStatuses[0]);

				// This is set only once every step has finished. If an exception occurs,
				// EndTransaction receives false and the exception propagates, so the second
				// transaction never starts.
				created = true;
			}
			finally
			{
				Cntx.EndTransaction(created);
			}

			Cntx.StartTransaction();
			created = false;
			try
			{
				for (int i = 0; i < solDS.Count; i++)
				{
					if (solDS.GetBool(i, "Deleted"))
					{
						// The Base value comes from solDS as loaded by Init. Deleted rows never go
						// through CreateNewProcess, so only inventory processes that were already
						// linked are deleted.
						AlfaReference invProc = solDS.GetReference(i, "Base");
						if (!invProc.IsEmpty)
							Cntx.DeleteInstance(invProc);
					}
				}

				created = true;
			}
			finally
			{
				Cntx.EndTransaction(created);
			}

			// A LevelID vizsgálatára
			BusinessProcessManager mngr = new BusinessProcessManager(Cntx);
			// This runs after both transactions have ended, on the inventory model that was
			// changed above.
			mngr.RescanLevelIDForModel(invModel);
		}

		/// <summary>
		/// Creates the inventory process, links it as the solution process's Base, places it as a
		/// root process in the inventory model, and copies artifact properties and the listed
		/// fields. It then records the new link in invBySol.
		/// </summary>
		private AlfaReference CreateNewProcess(AlfaReference solProc)
		{
			AlfaReference invProcRef = Cntx.CreateInstance("BusinessProcess").Reference;
			Cntx.AddRelation(solProc, "Base", invProcRef);
			BusinessProcessManager.CreateRootProcess(Cntx, invModel, invProcRef);
			artifactMngr.CopyArtifactProperties(solProc, invProcRef, true);
			Cntx.CopyInstance(solProc, invProcRef, "ShotName,LevelID,LevelIDNum,Version,ARIS_GUID");
			invBySol[solProc] = invProcRef;
			return invProcRef;
		}

		/// <summary>
		/// Updates a linked inventory process from its solution process. It returns early when
		/// there is no link, or when the audit shows the solution process was not modified after it
		/// was created.
		/// </summary>
		private void UpdateExistProcess(AlfaReference solProc, bool bARISImport)
		{
			AlfaReference invProcRef = (AlfaReference)invBySol[solProc];
			if (invProcRef == null || invProcRef.IsEmpty)
				return;
			
			// The audit row belongs to the solution process, so this compares the solution
			// process's own creation date with its last update. For example, CREATION_DATE 10:00
			// with LastUpdate 10:00 skips the update, while LastUpdate 11:30 causes the copy. With
			// no audit row, the update always happens.
			AlfaDataSetRow row = auditDS.Rows.FindRowByReference(solProc);
			if (row != null)
			{
				DateTime sol_date = Cntx.GetDateTimeValue(solProc, "CREATION_DATE");
				DateTime inv_date = row.GetDate(auditDS.GetColIndex("LastUpdate"));
				if (sol_date == inv_date)
					return;
			}
			AlfaInstance invProc = Cntx.GetInstanceForUpdate(invProcRef);
			AlfaInstance solInst = Cntx.GetInstance(solProc);
			if (!bARISImport)
			{
				artifactMngr.CopyArtifactProperties(solProc, invProcRef, true);
			}
			else
			{
				CopyArtifactPropertiesForARISImport(solInst, invProc);
			}
			// The same field list is copied here as in CreateNewProcess, whichever copy path was
			// chosen above.
			Cntx.CopyInstance(solProc, invProcRef, "ShotName,LevelID,LevelIDNum,Version,ARIS_GUID");
		}
		/// <summary>
		/// Copy path for ARIS-imported models. It copies four named fields and the public
		/// properties, then replaces the target's ARIS URIs with copies of the source's URIs.
		/// </summary>
		public void CopyArtifactPropertiesForARISImport(AlfaInstance fromInst, AlfaInstance toInst)
		{
			AlfaModelSource modelSource = Cntx.ModelSource;

			modelSource.CopyInstance(fromInst, toInst, "Name,Description,Status,Stereotype");
			modelSource.CopyInstancePublicProperties(fromInst, toInst);

			AlfaDeleteSql del = new AlfaDeleteSql("ALFA_URI");
			// Only target URIs of type ARIS_Architect or ARIS_Connect are deleted, so any other
			// URIs already on the target remain.
			del.Where = "(AND OBJECT = '" + toInst.Reference?.ToString() + "' (OR TYPE = 'ARIS_Architect' TYPE = 'ARIS_Connect'))";
			Cntx.ModelSource.ExecuteCommandSql(del);

			AlfaSql sql = new AlfaSql("ALFA_URI", "");
			// The source query has no type filter, so every URI attached to the source is cloned
			// onto the target.
			sql.Where = "OBJECT = '" + fromInst.Reference?.ToString() + "'";
			AlfaRefArray uris = Cntx.GetDataSet(sql).GetRowsReferences();

			if (uris.Count > 0)
			{
				AlfaInstRefArray instRefName = new AlfaInstRefArray(uris);
				Cntx.ModelSource.GetInstances(instRefName);
				instRefName.RemoveNullInstances();

				for (int i = 0; i < instRefName.Count; i++)
				{
					if (instRefName[i].Instance != null)
					{
						AlfaInstance newInst = Cntx.CreateInstance("ALFA_URI");
						// Each clone gets the source URI's name, link, category and type, and is
						// then re-pointed at the target object.
						Cntx.ModelSource.CopyInstance(instRefName[i].Instance, newInst, "NAME,LINK,CATEGORY,TYPE");
						newInst.PutValue("OBJECT", toInst.Reference);
					}
				}
			}
		}

		/// <summary>
		/// Makes the inventory process's BelongsTo parent match the inventory counterpart of the
		/// solution process's parent. For example, if solution process S moved from parent P1 to
		/// P2, and P2 maps to inventory I2, then the inventory process is removed from its current
		/// parent and added under I2.
		/// </summary>
		private void UpdateHierarchy(AlfaReference solRef)
		{
			AlfaReference invRef = (AlfaReference)invBySol[solRef];
			AlfaReference invParRef = Cntx.GetRefValue(invRef, "BelongsTo");
			AlfaReference solParRef = Cntx.GetRefValue(solRef, "BelongsTo");
			// A solution process with no parent detaches its inventory process from any parent it
			// still has.
			if (solParRef.IsEmpty)
			{
				if (!invParRef.IsEmpty)
					BusinessProcessManager.RemoveSubProcess(Cntx, invParRef, invRef);
			}
			else
			{
				AlfaReference invParProc = (AlfaReference)invBySol[solParRef];
				// The parent is moved only when it differs, so an unchanged hierarchy causes no
				// remove/add calls.
				if (!invParProc.Equals(invParRef))
				{
					if (!invParRef.IsEmpty)
						BusinessProcessManager.RemoveSubProcess(Cntx, invParRef, invRef);

					BusinessProcessManager.AddSubProcess(Cntx, invParProc, invRef);
				}
			}
		}

		/// <summary>
		/// For every operation whose Source is this solution process, moves the operation's Object
		/// from the source process to the inventory counterpart of the Target process. The UseCase
		/// value selects the relation that is changed.
		/// </summary>
		private void CopyBusinessProcessToSuccessor(AlfaReference srcSolProc)
		{
			AlfaReference srcInvProc = (AlfaReference)invBySol[srcSolProc];
			AlfaDataSetRowArray rows = operDS.FindRowsByValue("Source", srcSolProc);
			for (int i = 0; i < rows.Count; i++)
			{
				AlfaReference operRow = rows[i].GetReference(operDS.GetColIndex("Object"));
				AlfaReference destSolProc = rows[i].GetReference(operDS.GetColIndex("Target"));
				string ss = rows[i].GetString(operDS.GetColIndex("UseCase"), true);
				BusinessProcessPlanManager.UseCaseTypes usectype = BusinessProcessPlanManager.UseCaseTypes.UNKNOWN;
				// Custom use cases are identified by prefix, and the full string is later used to
				// look up the property. Any other string must parse as a UseCaseTypes name, or the
				// operation is skipped.
				if (ss.StartsWith("CustomReferences_"))
				{
					usectype = BusinessProcessPlanManager.UseCaseTypes.CUSTOMREFERENCES;
				}
				else if (!Enum.TryParse<BusinessProcessPlanManager.UseCaseTypes>(ss, out usectype))
				{
					continue;
				}

				AlfaReference destInvProc = (AlfaReference)invBySol[destSolProc];
				
				// The operation is applied only when the target solution process has a linked
				// inventory process and both Object and Target are set.
				if (destInvProc != null && !destInvProc.IsEmpty && !operRow.IsEmpty && !destSolProc.IsEmpty)
				{
					switch (usectype)
					{
						case BusinessProcessPlanManager.UseCaseTypes.APP:
							ReAssignApplication(srcInvProc, operRow, destInvProc);
							break;

						case BusinessProcessPlanManager.UseCaseTypes.BSP:
							ReAssignBusinessSupport(srcInvProc, operRow, destInvProc);
							break;
						
						case BusinessProcessPlanManager.UseCaseTypes.BSP_STRG:
							ReAssignBusinessSupport_Strategic(srcInvProc, operRow, destInvProc);
							break;
						
						case BusinessProcessPlanManager.UseCaseTypes.BSP_TACT:
							ReAssignBusinessSupport_Tactical(srcInvProc, operRow, destInvProc);
							break;
						
						case BusinessProcessPlanManager.UseCaseTypes.DOM:
							// DOM, ORGA, ROLE, BSRVREQ and USERGROUP pass the solution process as
							// the source. The other cases use
							// inventory references.
							ReAssignDomain(srcSolProc, operRow, destInvProc);
							break;
						
						case BusinessProcessPlanManager.UseCaseTypes.PRJ:
							ReAssignProjects(srcInvProc, operRow, destInvProc);
							break;

						case BusinessProcessPlanManager.UseCaseTypes.VLND:
							ReAssignValueNode(srcInvProc, operRow, destInvProc);
							break;

						case BusinessProcessPlanManager.UseCaseTypes.ORGA:
							ReAssignOrganization(srcSolProc, operRow, destInvProc);
							break;

						case BusinessProcessPlanManager.UseCaseTypes.DEM:
							ReAssignDemand(srcInvProc, operRow, destInvProc);
							break;
						
						case BusinessProcessPlanManager.UseCaseTypes.ROLE:
							ReAssignRole(srcSolProc, operRow, destInvProc);
							break;
						
						case BusinessProcessPlanManager.UseCaseTypes.BSRVREQ:
							ReAssignBusinessServices(srcSolProc, operRow, destInvProc); 
							break;

						case BusinessProcessPlanManager.UseCaseTypes.ITMASTERPLANMAP:
							ReAssignITMasterPlanMap(srcInvProc, operRow, destInvProc);
							break;

						case BusinessProcessPlanManager.UseCaseTypes.ITSTRATEGYMAP:
							ReAssignITStrategyMap(srcInvProc, operRow, destInvProc);
							break;

						case BusinessProcessPlanManager.UseCaseTypes.ITSOLUTIONMAP:
							ReAssignITSolutionMap(srcInvProc, operRow, destInvProc);
							break;

						case BusinessProcessPlanManager.UseCaseTypes.BUSINESSAPPRAISAL:
							ReAssignBusinessAppraisal(srcInvProc, operRow, destInvProc);
							break;

						case BusinessProcessPlanManager.UseCaseTypes.CUSTOMREFERENCES:
							var prop = manager.GetCustomBusinessProcessProp(ss);
							// Inside the switch, continue skips to the next operation row when no
							// custom property matches the use case string.
							if (prop == null)
								continue;

							ReAssignCustomReference(srcInvProc, operRow, destInvProc, prop);
							break;

						case BusinessProcessPlanManager.UseCaseTypes.ITPLC_AFFECT:
							ReAssignAffectedPolicy(srcInvProc, operRow, destInvProc);
							break;

						case BusinessProcessPlanManager.UseCaseTypes.ITPLC_IMPL:
							ReAssignImplementedPolicy(srcInvProc, operRow, destInvProc);
							break;

						case BusinessProcessPlanManager.UseCaseTypes.USERGROUP:
							ReAssignUserGroup(srcSolProc, operRow, destInvProc);
							break;

						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Moves the user group from the source process's ResponsibleUserGroups to the
		/// destination's. The source is the solution process, as passed from the DOM case comment.
		/// </summary>
		private void ReAssignUserGroup(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			if (objRef == null)
				return;

			Cntx.RemoveRelation(fromProc, "ResponsibleUserGroups", objRef);
			Cntx.AddRelation(toProc, "ResponsibleUserGroups", objRef);
		}

		/// <summary>
		/// Finds the 'Is Affected' policy link between the source process and the policy, then
		/// re-points its Object side to the destination process. Only the first matching link is
		/// moved, and nothing happens if there is none.
		/// </summary>
		private void ReAssignAffectedPolicy(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			if (objRef == null)
				return;

			var sql = new AlfaSql("ITPolicyArch", "", "");
			sql.Where = $" ( AND Object CONTAINS {fromProc.ToSqlString()} Policy CONTAINS {objRef.ToSqlString()} Type = 'Is Affected' ) ";
			var existingRels = Cntx.GetDataSet(sql);

			if (existingRels.Count == 0)
				return;

			var existingRel = existingRels[0].Reference;

			Cntx.RemoveRelation(existingRel, "Object", fromProc);
			Cntx.AddRelation(existingRel, "Object", toProc);
		}


		/// <summary>
		/// This is the same as ReAssignAffectedPolicy, but for links of type 'Implements'.
		/// </summary>
		private void ReAssignImplementedPolicy(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			if (objRef == null)
				return;

			var sql = new AlfaSql("ITPolicyArch", "", "");
			sql.Where = $" ( AND Object CONTAINS {fromProc.ToSqlString()} Policy CONTAINS {objRef.ToSqlString()} Type = 'Implements' ) ";
			var existingRels = Cntx.GetDataSet(sql);

			if (existingRels.Count == 0)
				return;

			var existingRel = existingRels[0].Reference;

			Cntx.RemoveRelation(existingRel, "Object", fromProc);
			Cntx.AddRelation(existingRel, "Object", toProc);
		}


		/// <summary>
		/// Re-points the first DemandArch link between the source process and the demand to the
		/// destination process.
		/// </summary>
		private void ReAssignDemand(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			AlfaSql sql = new AlfaSql("DemandArch", "", "");
			sql.Where = "(AND Object CONTAINS " + fromProc.ToSqlString() + " Demand CONTAINS " + objRef.ToSqlString() + ")";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			if (ds.Count == 0)
				return;

			AlfaReference re = ds[0].Reference;
			Cntx.RemoveRelation(re, "Object", fromProc);
			Cntx.AddRelation(re, "Object", toProc);
		}
		/// <summary>
		/// The role holds the process in its Object relation, so the change is made on the role's
		/// side.
		/// </summary>
		private void ReAssignRole(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			Cntx.RemoveRelation(objRef, "Object", fromProc);
			Cntx.AddRelation(objRef, "Object", toProc);
		}
		private void ReAssignApplication(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			Cntx.RemoveRelation(fromProc, "Applications", objRef);
			Cntx.AddRelation(toProc, "Applications", objRef);
		}
		/// <summary>
		/// The domain holds the process in AssociatedObjects, so the change is made on the domain's
		/// side.
		/// </summary>
		public void ReAssignDomain(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			Cntx.RemoveRelation(objRef, "AssociatedObjects", fromProc);
			Cntx.AddRelation(objRef, "AssociatedObjects", toProc);
		}
		public void ReAssignOrganization(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			Cntx.RemoveRelation(fromProc, "ExecutingOrganizations", objRef);
			Cntx.AddRelation(toProc, "ExecutingOrganizations", objRef);
		}
		/// <summary>
		/// Re-points the first ProjectArch link between the source process and the project to the
		/// destination process.
		/// </summary>
		public void ReAssignProjects(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			AlfaSql sql = new AlfaSql("ProjectArch", "", "");
			sql.Where = "(AND Object CONTAINS " + fromProc.ToSqlString() + " Project CONTAINS " + objRef.ToSqlString() + ")";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			if (ds.Count == 0)
				return;

			AlfaReference re = ds[0].Reference;
			Cntx.RemoveRelation(re, "Object", fromProc);
			Cntx.AddRelation(re, "Object", toProc);
		}
		/// <summary>
		/// Re-points the first ValueNodeArch link between the source process and the value node to
		/// the destination process.
		/// </summary>
		public void ReAssignValueNode(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			AlfaSql sql = new AlfaSql("ValueNodeArch", "", "");
			sql.Where = "(AND Object CONTAINS " + fromProc.ToSqlString() + " ValueNode CONTAINS " + objRef.ToSqlString() + ")";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			if (ds.Count == 0)
				return;

			AlfaReference re = ds[0].Reference;
			Cntx.RemoveRelation(re, "Object", fromProc);
			Cntx.AddRelation(re, "Object", toProc);
		}
		/// <summary>
		/// This and the two variants below only add the destination process to XObject and leave
		/// any existing link to the source in place.
		/// </summary>
		private void ReAssignBusinessSupport(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			Cntx.AddRelation(objRef, "XObject", toProc);
		}

		private void ReAssignBusinessSupport_Strategic(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			Cntx.AddRelation(objRef, "XObject", toProc);
		}

		private void ReAssignBusinessSupport_Tactical(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			Cntx.AddRelation(objRef, "XObject", toProc);
		}
		/// <summary>
		/// Works from the services of the source solution process rather than from objRef. Each
		/// service gets a new BusinessService whose Base is the original service and whose Object
		/// and Provider are the destination process, and then the service content is copied.
		/// </summary>
		private void ReAssignBusinessServices(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			AlfaDataSet ds = BusinessServiceManager.GetObjectServices(Cntx, fromProc);
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaInstance inst = Cntx.GetInstance(ds[i].Reference);
				if (inst != null)
				{
					AlfaInstance serv = Cntx.CreateInstance("BusinessService");
					Cntx.PutValue(serv, "Base", inst.Reference);
					Cntx.PutValue(serv, "Object", toProc);
					Cntx.PutValue(serv, "Provider", toProc);
					BusinessServiceManager.CopyBusinessService(Cntx, inst, serv, true, false);
				}
			}
		}
		/// <summary>
		/// Moves the map's XObjects1 and XObjects1Refs entries from the source process to the
		/// destination process. It then moves the hidden and temporary entries when any ITMapView
		/// row lists the source process in those columns.
		/// </summary>
		private void ReAssignITMasterPlanMap(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			Cntx.RemoveRelation(objRef, "XObjects1", fromProc);
			Cntx.RemoveRelation(objRef, "XObjects1Refs", fromProc);
			Cntx.AddRelation(objRef, "XObjects1", toProc);
			Cntx.AddRelation(objRef, "XObjects1Refs", toProc);

			AlfaSql sql = new AlfaSql("ITMapView", "HiddenXObjects1,TmpXObjects1");
			sql.Where = "(OR HiddenXObjects1 CONTAINS " + fromProc.ToSqlString() + " TmpXObjects1 CONTAINS " + fromProc.ToSqlString() + ")";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			for (int i = 0; i < ds.Count; i++)
			{
				// The check reads the queried row, but the move is applied to objRef's own
				// relations.
				if (ds.GetRefArray(i, "HiddenXObjects1").Contains(fromProc))
				{
					Cntx.RemoveRelation(objRef, "HiddenXObjects1", fromProc);
					Cntx.AddRelation(objRef, "HiddenXObjects1", toProc);
				}
				if (ds.GetRefArray(i, "TmpXObjects1").Contains(fromProc))
				{
					Cntx.RemoveRelation(objRef, "TmpXObjects1", fromProc);
					Cntx.AddRelation(objRef, "TmpXObjects1", toProc);
				}
			}
		}
		/// <summary>
		/// This follows the same steps as ReAssignITMasterPlanMap.
		/// </summary>
		private void ReAssignITStrategyMap(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			Cntx.RemoveRelation(objRef, "XObjects1", fromProc);
			Cntx.RemoveRelation(objRef, "XObjects1Refs", fromProc);
			Cntx.AddRelation(objRef, "XObjects1", toProc);
			Cntx.AddRelation(objRef, "XObjects1Refs", toProc);

			AlfaSql sql = new AlfaSql("ITMapView", "HiddenXObjects1,TmpXObjects1");
			sql.Where = "(OR HiddenXObjects1 CONTAINS " + fromProc.ToSqlString() + " TmpXObjects1 CONTAINS " + fromProc.ToSqlString() + ")";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			for (int i = 0; i < ds.Count; i++)
			{
				if (ds.GetRefArray(i, "HiddenXObjects1").Contains(fromProc))
				{
					Cntx.RemoveRelation(objRef, "HiddenXObjects1", fromProc);
					Cntx.AddRelation(objRef, "HiddenXObjects1", toProc);
				}
				if (ds.GetRefArray(i, "TmpXObjects1").Contains(fromProc))
				{
					Cntx.RemoveRelation(objRef, "TmpXObjects1", fromProc);
					Cntx.AddRelation(objRef, "TmpXObjects1", toProc);
				}
			}
		}
		/// <summary>
		/// Unlike the master plan and strategy maps, only XObjects1 and XObjects1Refs are moved
		/// here.
		/// </summary>
		private void ReAssignITSolutionMap(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			Cntx.RemoveRelation(objRef, "XObjects1", fromProc);
			Cntx.RemoveRelation(objRef, "XObjects1Refs", fromProc);
			Cntx.AddRelation(objRef, "XObjects1", toProc);
			Cntx.AddRelation(objRef, "XObjects1Refs", toProc);
		}

		private void ReAssignBusinessAppraisal(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc)
		{
			Cntx.RemoveRelation(objRef, "XObject", fromProc);
			Cntx.AddRelation(objRef, "XObject", toProc);
		}

		/// <summary>
		/// The relation name comes from the custom property found for the use case string in
		/// CopyBusinessProcessToSuccessor.
		/// </summary>
		private void ReAssignCustomReference(AlfaReference fromProc, AlfaReference objRef, AlfaReference toProc, AlfaProperty prop)
		{
			Cntx.RemoveRelation(objRef, prop.Name, fromProc);
			Cntx.AddRelation(objRef, prop.Name, toProc);
		}
	}
}
