/*
 * Handles a view with two selection lists: project stereotypes and project statuses. OnEnterView
 * creates and initialises the ProjectManager kept in pm. OnGetProjectStereotypes depends on pm, so
 * it must run after OnEnterView. The statuses list is built from the stereotypes already stored in
 * the view context. Both list handlers pre-select the values saved in the context, sort the rows,
 * and report any exception on the view's error state.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{	
	[AlfaClass("ViewHandler")]	
	public class ORG_SkillRequestViewHandler : AlfaExecutable
	{
		/// <summary>
		/// Remains null until OnEnterView succeeds in constructing the manager.
		/// </summary>
		ProjectManager pm;

		/// <summary>Constructor</summary>
		public ORG_SkillRequestViewHandler() {}

		/// <summary>Method for handling event OnEnterView</summary>
		/// <param name="aView">View for which event has occurred</param>
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{	
				pm = new ProjectManager(Cntx);
				pm.Init();
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>Method for handling event OnGetControlData</summary>
		/// <param name="aView">View for which event has occurred</param>
		/// <param name="aCtrl">Control for which event has occurred</param>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetProjectStereotypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// If the model has no Project class, the control's data is never assigned.
				if (Cntx.ModelSource.FindClassByName("Project") == null)
				{
					return;
				}

				// Stereotypes chosen earlier, parsed from the context text, used below to
				// pre-select rows.
				AlfaStrArray aProjectStereotypes = AlfaStrArray.FromText(Cntx.GetStrValue(aView.ContextReference, "ProjectStereotypes"));

				AlfaDataSet aDs = Cntx.CreateDataSet("", "");
				aDs.AddColumn("Name", AlfaValueType.String);

				ProjectStereotypeArray stereotypes = pm.GetAllStereotypes();

				for (int i = 0; i < stereotypes.Count; i++)
				{
					ProjectStereotype stereotype = stereotypes[i];
					// Checks searchability per stereotype class, for example stereotype "Internal"
					// is checked as class "Project:Internal"; unsearchable ones are left out of
					// the list.
					string cls = "Project:" + stereotype.Name;
					if (!Cntx.ModelSource.Solution.IsClassSearchable(cls))
					{
						continue;
					}

					aDs.AddEmptyRow();
					aDs.PutValue(aDs.Count - 1, "Name", stereotype.Name);
					aDs[aDs.Count - 1][0].TranslatedDatum = Tr.TranslateMM(stereotype.Caption);
				}

				// If no stereotype passed the filter, the control keeps its previous data.
				if (aDs.Count == 0)
				{
					return;
				}

				foreach (string proj in aProjectStereotypes)
				{
					aDs.Select(proj, true);
				}

				aDs.Sort();
				aCtrl.DataSet = aDs;
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>Method for handling event OnGetControlData</summary>
		/// <param name="aView">View for which event has occurred</param>
		/// <param name="aCtrl">Control for which event has occurred</param>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetProjectStatuses(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// With no stereotypes chosen, no statuses are collected, so the empty check below
				// returns early.
				AlfaStrArray aProjectStereotypes = AlfaStrArray.FromText(Cntx.GetStrValue(aView.ContextReference, "ProjectStereotypes"));

				AlfaStrArray objectStatuses = new();
				AlfaReleaseStatusManager releaseStatusManager = Cntx.ReleaseStatusManager;

				// Statuses of every chosen stereotype are gathered into one list before rows are
				// built.
				foreach (string stereotype in aProjectStereotypes)
				{
					string cls = "Project:" + stereotype;
					AlfaStrArray projectStatuses = releaseStatusManager.GetObjectAllStatuses(cls);
					objectStatuses.Adjoin(projectStatuses);
				}

				// Previously chosen statuses are used to pre-select the matching rows.
				AlfaStrArray aSelStatuses = AlfaStrArray.FromText(Cntx.GetStrValue(aView.ContextReference, "ProjectStatuses"));

				AlfaDataSet aDs = Cntx.CreateDataSet("", "");
				aDs.AddColumn("Name", AlfaValueType.String);

				foreach (string status in objectStatuses)
				{
					aDs.AddEmptyRow();
					aDs.PutValue(aDs.Count - 1, "Name", status);
					aDs[aDs.Count - 1][0].TranslatedDatum = Tr.TranslateMM(status);
				}

				if (aDs.Count == 0)
				{
					return;
				}

				foreach (string status in aSelStatuses)
				{
					aDs.Select(status, true);
				}

				aDs.Sort();
				aCtrl.DataSet = aDs;
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
