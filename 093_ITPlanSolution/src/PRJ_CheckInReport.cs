/*
 * Drives a view for checking a solution of an IT plan into the inventory or withdrawing it again.
 * OnGetData first clears the view and stops on a solution that is not of type Project or whose
 * project already has a checked-in or withdrawn solution. Otherwise it builds a conflict report
 * against other open projects and enables CheckIn only when the report's Tag is true.
 * OnExecuteAction runs CheckIn or Undo under one named lock. The navigate and edit handlers send
 * retired or deleted solution objects to their base object or to a retired editor view.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class PRJ_CheckInReport : AlfaExecutable
	{
		public PRJ_CheckInReport()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Clear the grid and disable both buttons first, so each early return below leaves
				// an empty view with no action enabled.
				anObject.DataSet = null;
				anObject.EnableButton("CheckIn", false);
				anObject.EnableButton("Undo", false);
				AlfaReference solReference = anObject.BaseReference;
				// SolutionOf holds the project this solution belongs to; when it is empty, the
				// queries below use the base reference itself as the project.
				AlfaReference projectReference = Cntx.GetRefValue(solReference, "SolutionOf");
				if (Cntx.GetStrValue(solReference, "Type") != "Project")
				{
					anObject.CaptionBarString = SolTr.Translate("Only a solution that has been selected to be implemented can be checked in.");
					return;
				}
				AlfaSql sql = null;
				AlfaDataSet dsProjectCheckIn = null;
				// Fetches the project itself plus every solution whose SolutionOf contains it, so
				// sibling solutions of the same project are checked together.
				if (!projectReference.IsEmpty)
				{
					sql = new AlfaSql("Project", "Name,CheckInStatus,Type");
					sql.Where = "(OR SolutionOf CONTAINS '" + projectReference + "' REFSTR = '" + projectReference + "')";
					dsProjectCheckIn = Cntx.GetDataSet(sql);
				}
				else
				{
					sql = new AlfaSql("Project", "Name,CheckInStatus,Type");
					sql.Where = "(OR SolutionOf CONTAINS '" + solReference + "' REFSTR = '" + solReference + "')";
					dsProjectCheckIn = Cntx.GetDataSet(sql);
				}
				// The loop stops at the first CheckedIn row in data set order. If that row is this
				// solution, only Undo is enabled; if it is a sibling, the whole project is blocked
				// with a warning. A Withdrawn status blocks only when it belongs to this solution.
				for (int i = 0; i < dsProjectCheckIn.Count; i++)
				{
					String strStatus = dsProjectCheckIn.GetString(i, "CheckInStatus");
					if (strStatus == "CheckedIn")
					{
						if (dsProjectCheckIn[i].Reference.Equals(solReference))
						{
							anObject.CaptionBarString = SolTr.Translate("The solution has been checked in. You may only withdraw the checked-in architecture elements once. The solution cannot be checked in a second time.");
							anObject.EnableButton("Undo", true);
							return;
						}
						anObject.CaptionBarString = String.Format(SolTr.Translate("The project {0} has already been checked in. Therefore, the selected project cannot be checked in again."), dsProjectCheckIn.GetString(i, "Name"));
						anObject.CaptionBarType = CaptionBarType.Warning;
						return;
					}
					else if (strStatus == "Withdrawn" && dsProjectCheckIn[i].Reference.Equals(solReference))
					{
						anObject.CaptionBarString = SolTr.Translate("The solution has been withdrawn. The solution cannot be checked in again once it has been withdrawn.");
						return;
					}
				}
				// Stops without a report when the base instance cannot be loaded.
				if (Cntx.GetInstance(anObject.BaseReference) == null)
				{
					return;
				}
				// The conflict statuses come as a comma-separated value from the view context;
				// with no entries the status condition below is left out.
				AlfaStrArray alStatus = new AlfaStrArray(anObject.View.GetCntxStrValue("ConflictStatuses"), ',');
				ProjectManager pMngr = new ProjectManager(Cntx);
				pMngr.Init();
				AlfaStrArray alTypes = new AlfaStrArray();
				ProjectStereotypeArray stereotypes = pMngr.GetAllStereotypes();
				// Only projects whose stereotype has HasToBeArchitecture are compared; with none,
				// alRefs stays empty and the report is built against no other projects.
				for (int i = 0; i < stereotypes.Count; i++)
				{
					if (stereotypes[i].HasToBeArchitecture)
					{
						alTypes.Add(stereotypes[i].Name);
					}
				}
				AlfaRefArray alRefs = new AlfaRefArray();
				if (alTypes.Count > 0)
				{
					sql = new AlfaSql("Project", "");
					// Prefix filter, e.g. types T1 and T2 with no statuses give (AND Type =
					// 'Project' (OR CheckInStatus IS NULL CheckInStatus = '') REFSTR NOT LIKE 'S'
					// (OR Stereotype = 'T1' Stereotype = 'T2')): open projects other than this
					// solution.
					sql.Where = "(AND Type = 'Project' (OR CheckInStatus IS NULL CheckInStatus = '') REFSTR NOT LIKE '" + solReference + "' ";
					sql.Where += "(OR";
					for (int i = 0; i < alTypes.Count; i++)
					{
						sql.Where += " Stereotype = '" + alTypes[i] + "' ";
					}
					sql.Where += ")";
					if (alStatus.Count > 0)
					{
						sql.Where += "(OR";
						for (int i = 0; i < alStatus.Count; i++)
						{
							sql.Where += " Status = '" + alStatus[i] + "' ";
						}
						sql.Where += ")";
					}
					sql.Where += ")";
					// Limits the candidate projects to the current user's mandates.
					sql.Mandates = Cntx.UserMandateMask;
					dsProjectCheckIn = Cntx.GetDataSet(sql);
					alRefs = dsProjectCheckIn.GetRowsReferences();
				}
				// The report's Tag is read as a bool; true means no conflicts were found, and only
				// then is CheckIn enabled.
				dsProjectCheckIn = ArchitecturePlanManager.SolutionCheckInReport(Cntx, solReference, alRefs);
				if ((bool)dsProjectCheckIn.Tag)
				{
					anObject.EnableButton("CheckIn", true);
					anObject.CaptionBarString = SolTr.Translate("No errors have been found.");
				}
				anObject.DataSet = dsProjectCheckIn;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Sends navigation from a retired business support, or from a deleted component,
		/// application or information flow, to its Base object. The view comes from this
		/// presentation's item definition or, for business support only, the class navigation view;
		/// any other class opens in normal view mode.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				String strClassName = Cntx.GetClassName(anInfo.Reference);
				switch (strClassName)
				{
					case "SolutionBusinessSupport":
						if (Cntx.GetStrValue(anInfo.Reference, "ObjectState", false) == ObjectStateManager.GetRetiredStateName(Cntx))
						{
							AlfaReference appRef = Cntx.GetRefValue(anInfo.Reference, "Base");
							AlfaPresentationItemDef appItem = anObject.GetItemDef(appRef);
							if (appItem != null)
							{
								anInfo.View = appItem.NavigatorView;
							}
							else
							{
								String strBusinessSupportClassName = Cntx.GetClassName(appRef);
								String strRetiredView = Cntx.ModelSource.Solution.GetClassNavigationViewLink(strBusinessSupportClassName);
								// An empty link raises an error, which the catch below puts into
								// the view's error state.
								if (strRetiredView == "")
								{
									throw new AlfaSolutionException(SolTr.Translate("Cannot find the class object view."));
								}
								anInfo.View = strRetiredView;
							}
							anInfo.Reference = appRef;
						}
						break;
					case "SolutionComponent":
					case "SolutionApplication":
					case "SolutionInformationFlow":
						if (Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
						{
							AlfaReference aBaseRef = Cntx.GetRefValue(anInfo.Reference, "Base");
							AlfaPresentationItemDef aBaseRefItemDef = anObject.GetItemDef(aBaseRef);
							if (aBaseRefItemDef == null)
							{
								throw new AlfaSolutionException(SolTr.Translate("Cannot find the object view definition."));
							}
							anInfo.View = aBaseRefItemDef.NavigatorView;
							anInfo.Reference = aBaseRef;
						}
						break;
					default:
						anInfo.ViewMode = AppViewMode.Normal;
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Chooses a retired editor view for deleted solution applications, components and
		/// information flows, and for business supports in the retired object state; other objects
		/// keep the requested view.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				String strClassName = Cntx.GetClassName(anInfo.Reference);
				String viewName = "";
				if (strClassName == "SolutionApplication" && Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
				{
					viewName = "APP_SOL_Retired_Editor";
					anInfo.View = viewName;
				}
				if (strClassName == "SolutionComponent" && Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
				{
					viewName = "COM_SOL_Retired_Editor";
					anInfo.View = viewName;
				}
				if (strClassName == "SolutionInformationFlow" && Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
				{
					viewName = "IF_SOL_Retired_Editor";
					anInfo.View = viewName;
				}
				if (strClassName == "SolutionBusinessSupport")
				{
					if (Cntx.GetStrValue(anInfo.Reference, "ObjectState", false) == ObjectStateManager.GetRetiredStateName(Cntx))
					{
						viewName = "SOLBSP_Retired_Editor";
						anInfo.View = viewName;
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				String strMutex = "SolutionArchitecture";
				// Both actions take the same named lock and release it in a finally block, so the
				// lock is freed even when the manager call throws; the exception then reaches the
				// outer catch. Any other action name does nothing.
				switch (anInfo.Name)
				{
					case "CheckIn":
						Cntx.SetLock(strMutex);
						try
						{
							AlfaReference aSolutionRef = anInfo.Reference;
							ArchitecturePlanManager.CheckInSolution(Cntx, aSolutionRef);
							anInfo.NextOperation = ButtonOperation.Refresh;
							String strEnding = SolTr.Translate("The objects have been transferred to the inventory.");
							strEnding += "\r\n" + SolTr.Translate("Please navigate to the object profile of the selected solution to review the check-in protocol.");
							anInfo.Message = strEnding;
						}
						finally
						{
							Cntx.ReleaseLock(strMutex);
						}
						break;
					case "Undo":
						Cntx.SetLock(strMutex);
						try
						{
							AlfaReference aSolutionRef = anInfo.Reference;
							ArchitecturePlanManager.UndoSolution(Cntx, aSolutionRef);
							anInfo.NextOperation = ButtonOperation.Refresh;
							String strEnding = SolTr.Translate("The objects have been withdrawn from the inventory.");
							strEnding += "\r\n" + SolTr.Translate("Please navigate to the object profile of the selected solution to review the check-in protocol.");
							anInfo.Message = strEnding;
						}
						finally
						{
							Cntx.ReleaseLock(strMutex);
						}
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
