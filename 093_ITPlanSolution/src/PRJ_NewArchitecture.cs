/*
 * Handles the solution architecture view of a project, whose reference is anObject.BaseReference.
 * OnGetData clears solution business data in its own transaction and then loads the architecture
 * dataset. Create, duplicate and delete actions are routed to ArchitecturePlanManager by action
 * name or by the class of the affected reference. Navigation and editing redirect rows flagged
 * Deleted either to their Base inventory object or to a retired editor view.
 * Globals["ActionContext"] is shared state: OnGetData clears it, and creating or editing a new
 * information flow sets it to "CreateSolIF".
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class PRJ_NewArchitecture : AlfaExecutable
	{
		public PRJ_NewArchitecture()
        {
        }

		//get solution architecture
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Both are reset first, so a failure below leaves the view with no dataset and no
				// action context from an earlier action.
				anObject.Globals["ActionContext"] = null;
				anObject.DataSet = null;
				AlfaReference bRef = anObject.BaseReference;
				Cntx.StartTransaction();
				bool commit = false;
				// If clearing throws, the exception is discarded and EndTransaction receives
				// false. Loading still goes on with whatever data remains.
				try
				{
					ArchitecturePlanManager.ClearSolutionBusinessData(Cntx, anObject.BaseReference);
					commit = true;
				}
				catch {}
				finally
				{
					Cntx.EndTransaction(commit);
				}
				AlfaDataSet ds = ArchitecturePlanManager.GetSolutionArchitectureDataSet(Cntx, bRef);
				ds.Info = new AlfaDataSetInfo();
				// The widths 10, 65, 10 and 15 add up to 100.
				ds.Info.CreateColInfo(SolTr.Translate("ID"), ds.Columns.IndexOf("ID"), 10);
				ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.Columns.IndexOf("Name"), 65);
				ds.Info.CreateColInfo(SolTr.Translate("Version"), ds.Columns.IndexOf("Version"), 10);
				ds.Info.CreateColInfo(SolTr.Translate("Comments"), ds.Columns.IndexOf("Comments"), 15);
				anObject.DataSet = ds;
			}
			catch (System.Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		//add a new solution application
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Every branch links the new instance to the project through its Project relation;
				// the branches differ in what else they set.
				switch (anInfo.Name)
				{
					case "CreateFunctionalModule":
						Cntx.AddRelation(anInfo.Reference, "Project", anObject.BaseReference);
						break;
					case "NewInformationFlow":
						anObject.Globals["ActionContext"] = "CreateSolIF";
						Cntx.AddRelation(anInfo.Reference, "Project", anObject.BaseReference);
						// The object state is only written when the new instance's class has that
						// attribute, so classes without it are still created.
						if (anInfo.Instance.Class.GetProperty(ObjectStateManager.ObjectStateAttr) != null)
							Cntx.PutValue(anInfo.Instance, ObjectStateManager.ObjectStateAttr, ObjectStateManager.GetPlanStateName(Cntx));
						break;
					default:
						// Any other created object gets a default span from today to the same day
						// five years later; for example, a start of today plus AddYears(5).
						Cntx.PutValue(anInfo.Instance, "StartDate", DateTime.Today);
						Cntx.PutValue(anInfo.Instance, "EndDate", DateTime.Today.AddYears(5));
						Cntx.AddRelation(anInfo.Reference, "Project", anObject.BaseReference);
						if (anInfo.Instance.Class.GetProperty(ObjectStateManager.ObjectStateAttr) != null)
							Cntx.PutValue(anInfo.Instance, ObjectStateManager.ObjectStateAttr, ObjectStateManager.GetPlanStateName(Cntx));
						break;
				}
			}
			catch (System.Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
		}

		//create solution architecture from original architecture or from the selected inventory objects.
		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public void OnDuplicateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "UpdateApplication":
						string plannedID = ObjectStateManager.GetPlanStateName(Cntx);
                        // Updating is only allowed for an inventory object in the plan state; any
                        // other state throws and is reported through ErrorState.
                        if (Cntx.GetStrValue(aSrcRef, "ObjectState", false) != plannedID)
                            throw new AlfaSolutionException(SolTr.Translate("The inventory object does not have the object state: ") + plannedID);
                        ArchitecturePlanManager.CreateUpdatingSolutionApplication(Cntx, anObject.BaseReference, aSrcRef, anInfo.Reference);
                        break;
                    case "ModifyApplication":
                        ArchitecturePlanManager.CreateSolutionApplication(Cntx, anObject.BaseReference, aSrcRef, anInfo.Reference);
                        break;
					case "NewApplicationVariant":
						// Same call as ModifyApplication, plus a true flag that marks the variant
						// case.
						ArchitecturePlanManager.CreateSolutionApplication(Cntx, anObject.BaseReference, aSrcRef, anInfo.Reference, true);
						break;
					case "ModifyInformationFlow":
						ArchitecturePlanManager.CreateSolutionConnection(Cntx, anObject.BaseReference, aSrcRef, anInfo.Reference);
						break;
					case "ModifyComponent":
						ArchitecturePlanManager.CreateSolutionComponent(Cntx, anObject.BaseReference, aSrcRef, anInfo.Reference);
						break;
					case "ModifyPeripheral":
						ArchitecturePlanManager.CreateSolutionPeripheral(Cntx, anObject.BaseReference, aSrcRef, anInfo.Reference);
						break;
					case "ModifyDevice":
						ArchitecturePlanManager.CreateSolutionDevice(Cntx, anObject.BaseReference, aSrcRef, anInfo.Reference);
						break;
					case "ModifyStandardPlatform":
						ArchitecturePlanManager.CreateSolutionStandardPlatform(Cntx, anObject.BaseReference, aSrcRef, anInfo.Reference);
						break;
					case "CopyFunctionalModule":
						ArchitecturePlanManager.CreateSolutionFunctionalModule(Cntx, anObject.BaseReference, aSrcRef, anInfo.Reference);
						break;
                }
			}
			catch (System.Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}
	
		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public void OnDeleteInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Dispatch is by the class of the affected reference, not by action name, and both
				// inventory and solution classes go to the same manager delete.
				// SolutionFunctionalModule is deleted directly, and any other class is left
				// untouched.
				switch (Cntx.GetClassName(anInfo.Reference))
				{
					case "Application":
					case "SolutionApplication":
						ArchitecturePlanManager.DeleteSolutionApplication(Cntx, anObject.BaseReference, anInfo.Reference);
						break;
					case "InformationFlow":
					case "SolutionInformationFlow":
						ArchitecturePlanManager.DeleteSolutionConnection(Cntx, anObject.BaseReference, anInfo.Reference);
						break;
					case "SolutionBusinessSupport":
						ArchitecturePlanManager.DeleteSolutionBusinessSupport(Cntx, anObject.BaseReference, anInfo.Reference);
						break;
					case "SolutionFunctionalModule":
						Cntx.DeleteInstance(anInfo.Reference);
						break;
					case "Component":
					case "SolutionComponent":
						ArchitecturePlanManager.DeleteSolutionComponent(Cntx, anObject.BaseReference, anInfo.Reference);
						break;
					case "Peripheral":
					case "SolutionPeripheral":
						ArchitecturePlanManager.DeleteSolutionPeripheral(Cntx, anObject.BaseReference, anInfo.Reference);
						break;
					case "Device":
					case "SolutionDevice":
						ArchitecturePlanManager.DeleteSolutionDevice(Cntx, anObject.BaseReference, anInfo.Reference);
						break;
					case "StandardPlatform":
					case "SolutionStandardPlatform":
						ArchitecturePlanManager.DeleteSolutionStandardPlatform(Cntx, anObject.BaseReference, anInfo.Reference);
						break;
                }
			}
			catch (System.Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
            try
            {
                string cName = Cntx.GetClassName(anInfo.Reference);
                switch (cName)
                {
                    case "StandardPlatform":
                    case "Device":
                    case "Peripheral":
                    case "Component":
                    case "Application":
                    case "InformationFlow":
                        // Inventory objects always open in edit mode with the requested view.
                        anInfo.ViewMode = AppViewMode.Edit;
                        break;
                    case "SolutionStandardPlatform":
                    case "SolutionDevice":
                    case "SolutionPeripheral":
                    case "SolutionComponent":
                    case "SolutionApplication":
                    case "SolutionInformationFlow":
                        // Relies on the dataset loaded by OnGetData; a reference not in it is
                        // reported as not found.
                        int idx = anObject.DataSet.Rows.IndexOf(anInfo.Reference);
                        if (idx == -1)
                            throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
                        // A row flagged Deleted is redirected to its Base inventory object, opened
                        // in edit mode with the navigator view defined for it. Rows that are not
                        // flagged navigate unchanged.
                        if (anObject.DataSet.GetBool(idx, "Deleted"))
                        {
                            AlfaReference oRef = anObject.DataSet.GetReference(idx, "Base");
                            if (oRef.IsEmpty)
                                throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
                            anInfo.ViewMode = AppViewMode.Edit;
                            anInfo.Reference = oRef;
                            AlfaPresentationItemDef d = anObject.GetItemDef(oRef);
                            if (d == null)
                                throw new AlfaSolutionException(SolTr.Translate("Cannot find the object view definition."));
                            anInfo.View = d.NavigatorView;
                        }
                        break;
                    case "SolutionBusinessSupport":
                        // Same redirect as above, but the requested view is kept because no item
                        // definition is looked up.
                        int idxBSP = anObject.DataSet.Rows.IndexOf(anInfo.Reference);
                        if (idxBSP == -1)
                            throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
                        if (anObject.DataSet.GetBool(idxBSP, "Deleted"))
                        {
                            AlfaReference oRef = anObject.DataSet.GetReference(idxBSP, "Base");
                            if (oRef.IsEmpty)
                                throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
                            anInfo.Reference = oRef;
                            anInfo.ViewMode = AppViewMode.Edit;
                        }
                        break;
                }
            }
            catch (System.Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

		//edit a solution application
		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
                string cName = Cntx.GetClassName(anInfo.Reference);
                // Each check picks a retired editor only when the stored Deleted flag is set;
                // otherwise the requested view is kept.
                if (cName == "SolutionStandardPlatform" && Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
                    anInfo.View = "SPL_SOL_Retired_Editor";
                if (cName == "SolutionDevice" && Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
                    anInfo.View = "DVC_SOL_Retired_Editor";
                if (cName == "SolutionPeripheral" && Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
                    anInfo.View = "PRF_SOL_Retired_Editor";
                if (cName == "SolutionComponent" && Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
                    anInfo.View = "COM_SOL_Retired_Editor";
                if (cName == "SolutionApplication" && Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
                    anInfo.View = "APP_SOL_Retired_Editor";
                if (cName == "SolutionInformationFlow")
                {
                    // While a new information flow is created, only the action context is set and
                    // the Deleted check is skipped.
                    if (anInfo.Name == "NewInformationFlow")
                    {
                        anObject.Globals["ActionContext"] = "CreateSolIF";
                    }
                    else if (Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
                        anInfo.View = "IF_SOL_Retired_Editor";
                }
                if (cName == "SolutionBusinessSupport")
                {
                    string oState = Cntx.GetStrValue(anInfo.Reference, "ObjectState");
                    string retState = ObjectStateManager.GetRetiredStateName(Cntx);
                    if (Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
                        anInfo.View = "SOLBSP_Retired_Editor";
                }
            }
			catch (System.Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaRefArray selected = null;
				// The first switch only validates the selection: unknown actions and empty
				// state-change selections return without doing anything.
				switch (anInfo.Name)
				{
					case "MergeApplications":
						selected = anObject.GetSelection();
						// Filters the selection by the SolutionApplication class id before the
						// count check.
						selected.RemoveIfClass(Cntx.GetClassId("SolutionApplication"), false);
						if (selected.Count < 2)
							throw new AlfaSolutionException(SolTr.Translate("You must select at least two solution applications."));
						break;
					case "SetNoChanges":
					case "SetUpdating":
					case "SetRetired":
						selected = anObject.GetSelection();
						if (selected.Count == 0)
							return;
						break;
					default:
						return;
				}
				if (anInfo.Name == "MergeApplications")
				{
                    //Trova le selezionate, non cancellate
					AlfaSelectSql s = new AlfaSelectSql("SolutionApplication", selected, "Deleted,Updating", "");
					AlfaDataSet currDs = Cntx.GetDataSet(s);
					AlfaRefArray selectedArray = new AlfaRefArray();
					for (int i = 0; i < currDs.Count; i++)
					{
						if (!currDs.GetBool(i, "Deleted"))
							selectedArray.Add(currDs[i].Reference);
					}
					if (selectedArray.Count < 2)
						throw new AlfaSolutionException(SolTr.Translate("You must select at least two solution applications."));
					ArchitecturePlanManager.MergeApplications(Cntx, anObject.BaseReference, selectedArray);
				}
				else
				{
					// The whole selection is passed on as it is, without the class or Deleted
					// filtering done for merging.
					switch (anInfo.Name)
					{
						case "SetNoChanges":
							ArchitecturePlanManager.ChangeStateToNoChanges(Cntx, anObject.BaseReference, selected);
							break;
						case "SetUpdating":
							ArchitecturePlanManager.ChangeStateToUpdating(Cntx, anObject.BaseReference, selected);
							break;
						case "SetRetired":
							ArchitecturePlanManager.ChangeStateToRetired(Cntx, anObject.BaseReference, selected);
							break;
					}
				}
			}
			catch (System.Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}
	}
}
