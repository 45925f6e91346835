/*
 * Handles a project's list of solutions. OnGetData queries the Project instances whose SolutionOf
 * contains the base reference, builds column captions from the model and replaces each raw Type
 * with a translated label. OnCreateInstance prefills a new solution from its project and raises
 * bCreateSolution; OnAfterEdit consumes that flag and, only if the edit succeeded, has
 * ProjectManager create the project solution, so both calls must reach the same handler instance
 * in that order. OnExecuteAction routes selecting and unselecting a solution to ProjectManager,
 * and every handler stores exceptions in the object's error state.
 */
using System;
using QuanoLix;
using PrideRen;
using ObdaLix;
using AlfaCore;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class PRJ_Solutions: ObjectRelationDataSet
	{
		public PRJ_Solutions()
		{
			bAllowClipboard = false;
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = null;
				ReadDefinition(anObject);	// reads the class view definition from the meta model
				AlfaClassEntry ce = vx.Entries.Find("Project");
				// Without a Project entry in the view definition nothing is queried and the data
				// set stays null.
				if (ce == null)
					return;
				else
				{
					AlfaStrArray lst = new AlfaStrArray(ce.ShowProps, ',');
					// Type is queried even if the view does not show it, because the row loop
					// below reads it for categories and labels.
					lst.Adjoin("Type");
					AlfaSql sql = new AlfaSql("Project", lst.ToCommaString(), ce.SortProps);
					sql.Where = "SolutionOf Contains '" + anObject.BaseReference + "'";
					AlfaDataSet ds = Cntx.GetDataSet(sql);

					AlfaDataSetRowInfo progRowInfo = DSStyle.GetCategoryInfo(ds);

					AlfaClass cls = Cntx.ModelSource.FindClassByName("Project");
					ds.Info = new AlfaDataSetInfo();
					ds.Info.FixedColCount = vx.NumberOfFixedColumns;
					// Columns with no matching Project property get no column info at all.
					for (int i = 0; i < ds.Columns.Count; i++)
					{
						AlfaProperty p = cls.GetProperty(ds.Columns[i]);

						if (p != null)
						{
							int iw = AlfaDataSet.GetDataSetColDefaultWidth(p);

							ds.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, p), i, iw);
						}
					}

					for (int i = 0; i < ds.Count; i++)
					{
						// The category takes the raw Type before it is overwritten, so a "Project"
						// row keeps category "Project" while displaying the translated "Selected
						// Solution".
						string type = ds.GetString(i, "Type");

						ds[i].Category = type;
						switch (type)
						{
                            case "Project":
                                ds.PutValue(i, "Type", SolTr.Translate("Selected Solution"));
                                // Only the selected solution gets the category row info read
                                // earlier; any Type other than the two cases keeps its raw text.
                                ds[i].RowInfo = progRowInfo;
                                break;
                            case "Solution":
                                ds.PutValue(i, "Type", SolTr.Translate("Solution"));
                                break;
						}
					}

					ds.TreeInfoType = DSTreeInfoType.RowId;
					((PageableDataSetBasedPO)anObject).DataSet = ds;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Shared between OnCreateInstance and OnAfterEdit to tell an edit of a freshly created
		/// solution from any other edit.
		/// </summary>
		private bool bCreateSolution = false;

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaInstance project = Cntx.GetInstance(anObject.BaseReference);
				if (project == null)
					throw new AlfaSolutionException(SolTr.Translate("The project cannot be found."));
				else
				{
					// The new solution gets the project's mandates before any other value is set.
					anInfo.Instance.Mandates = project.Mandates;
					anInfo.Instance.PutValue("Type", "Solution");
					anInfo.Instance.PutValue("SolutionOf", anObject.BaseReference);

					// Copy some properties from the project to the solutions
					Cntx.ModelSource.CopyInstance(project, anInfo.Instance, "Stereotype,StartDate,EndDate");
                    ArtifactManager.CreateDefaultResponisibility(Cntx, anInfo.Instance);
                    ArtifactManager.SetDefaultReleaseStatus(Cntx, anInfo.Instance);

                    // Generate a name from the project name
                    string sProjectName = Cntx.GetStrValue(project, "Name");
                    // A project named "Portal" yields a solution named "Portal Solution".
                    sProjectName += " Solution";
                    anInfo.Instance.PutValue("Name", sProjectName);

					// Raised only after every prefill step succeeded; an exception above leaves it
					// false.
					bCreateSolution = true;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
		public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
		{
			try
			{
				if (bCreateSolution)
				{
					// Reset before checking the result, so a cancelled edit does not trigger
					// creation on the next edit.
					bCreateSolution = false;
					if (bRes)
					{
						AlfaInstance project = Cntx.GetInstance(anObject.BaseReference);
						if (project == null)
							throw new AlfaSolutionException(SolTr.Translate("The project cannot be found."));
						else
						{
							ProjectManager mngr = new ProjectManager(Cntx);
							mngr.CreateProjectSolution(project, anInfo.Instance);
						}
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
                    case "SelectSolution":
                        {
                            ProjectManager mngr = new ProjectManager(Cntx);
                            // Passes the project's base reference and the solution reference
                            // carried by the action.
                            mngr.SelectSolution(anObject.BaseReference, anInfo.Reference);
                        }
                        break;
                    case "UnselectSolution":
                        {
                            ProjectManager mngr = new ProjectManager(Cntx);
                            mngr.UnselectSolution(anObject.BaseReference, anInfo.Reference);
                        }
                        break;
					default:
						// Every other action name falls back to the inherited behaviour.
						base.OnExecuteAction(anObject, anInfo);
						break;
				}

			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}
	}
}
