/*
 * Lists the subordinate projects of the base project, driven by its stereotype. OnGetData reads
 * the base Stereotype, asks the inherited mngr for the stereotypes allowed below it, updates the
 * caption and buttons, then queries the child Project rows within the user's mandates, defines the
 * columns, optionally expands deeper levels and sets tree depth and top-level categories.
 * OnCreateInstance extends the inherited prefill by linking the new project to the base as parent
 * and copying its Type. OnDeleteInstance removes a row through ProjectManager.DeleteProject.
 */
using System;
using QuanoLix;
using PrideRen;
using ObdaLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
	public class PRJ_SubProjects: PRJ_CaptureProjects
	{
		public PRJ_SubProjects()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = null;
				string sStereotypeEID = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
				// A missing stereotype just shows nothing, while an unknown stereotype or one with
				// no successors also disables all buttons.
				if (sStereotypeEID == "")
					return;

				ProjectStereotype sa = mngr.GetStereotype(sStereotypeEID);
				if (sa == null)
				{
					anObject.EnableAllButtons(false);
					return;
				}

				// Stored in the inherited stereotypes field and reused below for the caption, the
				// query, child expansion and the expand check.
				stereotypes = mngr.GetNextStereotypes(sStereotypeEID);
				if (stereotypes == null)
				{
					anObject.EnableAllButtons(false);
					return;
				}

                if (anObject.View != null)
                    anObject.View.SubCaption = string.Format(SolTr.Translate("Define subordinate {0} for the selected {1}."), stereotypes.GetCaptionPlural(), Tr.TranslateMM(sa.Caption));
                
                UpdateButtonsDef(anObject);// in order to have the right caption

                string sProps = "ID,Name,Number,Stereotype,Status,StartDate,EndDate";
				string PropsToDisplay = "Name,Status,StartDate,EndDate";

				AlfaSql sql = new AlfaSql("Project", sProps, PropsToDisplay);
				// Prefix AND form: stereotype in the allowed successor list and Parent containing
				// the base reference.
				sql.Where = "(AND Stereotype IN (" + stereotypes.ToCommaQoutedString() + ") " + "Parent Contains '" + anObject.BaseReference + "')";
				// Restricts rows to those the current user's mandates permit.
				sql.Mandates = Cntx.UserMandateMask;
				AlfaDataSet ds = Cntx.GetDataSet(sql);

				ds.TranslateStereotype(Cntx.ModelSource, "", "Stereotype");
				ds.Info = new AlfaDataSetInfo();
                // The first four columns are tree columns; status and dates are plain columns.
                ds.Info.CreateColInfo(Tr.Translate("Stereotype"), ds.GetColIndex("Stereotype"), 10).IsTreeColumn = true;
				ds.Info.CreateColInfo(Tr.Translate("ID"), ds.GetColIndex("ID"), 10).IsTreeColumn = true;
				ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 60).IsTreeColumn = true;
				ds.Info.CreateColInfo(SolTr.Translate("Number"), ds.GetColIndex("Number"), 10).IsTreeColumn = true;
				ds.Info.CreateColInfo(SolTr.Translate("Release Status"), ds.GetColIndex("Status"), 10).IsTreeColumn = false;
				ds.Info.CreateColInfo(SolTr.Translate("Start Date"), ds.GetColIndex("StartDate"), 10).IsTreeColumn = false;
				ds.Info.CreateColInfo(SolTr.Translate("End Date"), ds.GetColIndex("EndDate"), 10).IsTreeColumn = false;

				// Deeper levels are loaded only when the successor list asks for expansion;
				// otherwise only direct children appear.
				if (stereotypes.RDS_Expand())
				{
					for (int i = 0; i < ds.Count; i++)
					{
						CreateChildDataSets(ds, ds[i], sProps, PropsToDisplay, stereotypes);
					}
				}

				SetTreeDepth(ds, mngr, sStereotypeEID);

                for (int i = 0; i < ds.Count; i++)
                {
                    // Only top-level rows receive a category, taken from their Stereotype column
                    // after the translation above.
                    if (ds[i].Level == 0)
                        ds[i].Category = ds.GetString(i, "Stereotype", false);
                }

                ds.TreeInfoType = DSTreeInfoType.RowId;
				((PageableDataSetBasedPO)anObject).DataSet = ds;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The inherited prefill runs first; if it recorded an error, no values are set.
				base.OnCreateInstance(anObject, anInfo);
				if (anObject.ErrorState.IsError)
					return;

				// Parent is set before mngr.OnCreateNewProject runs, and Type is copied afterwards
				// so a child of a "Solution" is also a "Solution".
				anInfo.Instance.PutValue("Parent", anObject.BaseReference);
				mngr.OnCreateNewProject(anInfo.Instance);

				string sParentType = Cntx.GetStrValue(anObject.BaseReference, "Type");
	 			anInfo.Instance.PutValue("Type", sParentType);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Deletes the project named by the action's reference.
				ProjectManager.DeleteProject(Cntx, anInfo.Reference);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}
	}
}
