/*
 * Builds an indicator evaluation data set for a project, a project group or a bucket. OnGetData
 * chooses the projects from the class of the base reference. For a project it uses the structure
 * tree from ProjectManager. For a group or bucket it uses the Project-type projects in that group
 * or bucket, each as a node without children. CreateProjectEvaluationDataSet adds a title row and
 * indicator rows for each node whose stereotype has monitoring, then recurses into child Project
 * nodes, so all sections end up in one data set. prjMngr is created and initialised on the first
 * OnGetData and kept for later calls.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	#region Indicator PO

	[AlfaClass("PresentationObjectHandler")]
    public class PRJ_Evaluation : AlfaExecutable
    {
        private ProjectManager prjMngr;
		#region Constructors
		public PRJ_Evaluation()	{ }
		#endregion Constructors

		#region Event Handlers
		/// <summary>
		/// Gets data.
		/// </summary>
		/// <param name="anObject">A presentation data PO.</param>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Clearing first means an error or an early return leaves no stale data on the
				// object.
				anObject.DataSet = null;

                if (prjMngr == null)
                {
                    prjMngr = new ProjectManager(Cntx);
                    prjMngr.Init();
                }

				string className = Cntx.GetClassName(anObject.BaseReference);
                AlfaDataSet dsRes = null;
				// Any other class leaves dsRes null, which disables all buttons below.
				switch (className)
				{
					case "Project":
					{
                        ProjectNode rootNode = prjMngr.GetProjectStructure(anObject.BaseReference);
                        dsRes = CreateProjectEvaluationDataSet(rootNode, null);
						break;
					}
					case "ProjectGroup":
					{
						AlfaSql sql = new AlfaSql("Project", "Name,Stereotype", "Name");
						sql.Where = "(AND Type = 'Project' ProjectGroups CONTAINSOR '"+anObject.BaseReference+"')";
						sql.Mandates = Cntx.UserMandateMask;
						AlfaDataSet dsProject = Cntx.GetDataSet(sql);

                        // Returns before the button handling, so the buttons keep their previous
                        // state.
                        if (dsProject.Count == 0) return;
						
						for (int i=0; i<dsProject.Count; i++)
						{
							// Nodes built here have no children, so each contributes only its own
							// indicators.
							ProjectNode node = new ProjectNode(dsProject[i].Reference);
							node.Name = dsProject.GetString(i, "Name");
							node.Stereotype = dsProject.GetString(i, "Stereotype");
							dsRes = CreateProjectEvaluationDataSet(node, dsRes);
						}
						break;
					}
					case "Bucket":
					{
						AlfaSql sql = new AlfaSql("Project", "Project.Name,Project.Stereotype", "Project.Name");
						sql.Join = "INNERJOIN ProjectBucketAllocation ON ProjectBucketAllocation.Project = Project.REFSTR";
						sql.Where = string.Format("(AND ProjectBucketAllocation.Bucket = '{0}' Project.Type = 'Project')", anObject.BaseReference);
						sql.Mandates = Cntx.UserMandateMask;
						AlfaDataSet ds = Cntx.GetDataSet(sql);

						if (ds.Count == 0) return;
						// Renames the joined column names to the plain names used in the group
						// case.
						ds.RenameColumn("Project.Name", "Name");
						ds.RenameColumn("Project.Stereotype", "Stereotype");
						for (int i = 0; i < ds.Count; ++i)
						{
							ProjectNode node = new ProjectNode(ds[i].Reference);
							node.Name = ds.GetString(i, "Name");
							node.Stereotype = ds.GetString(i, "Stereotype");
							dsRes = CreateProjectEvaluationDataSet(node, dsRes);
						}
						break;
					}
				}

				// EditEvaluation is disabled on every refresh. If no project produced a section,
				// all buttons are disabled.
				anObject.EnableButton("EditEvaluation", false);
                if (dsRes == null)
                {
                    anObject.EnableAllButtons(false);
                    return;
                }

                dsRes.Info.RowHeight = 23;
				anObject.DataSet = dsRes;			       
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.None);
			}
		}

        /// <summary>
        /// Event fired before editing a row in the data set.
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anObject.DataSet == null) return;
                if (anInfo.Name == "GroupEdit")
                {
                    AlfaReference prjRef = anInfo.Reference;
                    // Editing the base project itself skips the rights check. Any other project
                    // requires edit rights.
                    if (!prjRef.Equals(anObject.BaseReference))
                        if (!Cntx.RightsManager.HasEditRights(prjRef))
                            throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to edit the selected project."));
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.None);
            }
        }

		/// <summary>
		/// Event fired before navigation by double click.
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name != "NavigateToProjectEvaluation")
					return;
				// Navigation is refused only when the target is the base object itself.
				if (anInfo.Reference.Equals(anObject.BaseReference))
					throw new AlfaSolutionException(SolTr.Translate("You have selected the project you are currently working with. Please select a project that is subordinate to the selected object."));

			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.None);
			}
		}

		#endregion Event Handlers

        /// <summary>
        /// Returns the accumulated data set. When dsRes is null on entry, this node's section
        /// becomes the result. Projects without a stereotype or without monitoring add no section,
        /// but their children are still visited.
        /// </summary>
        private AlfaDataSet CreateProjectEvaluationDataSet(ProjectNode aPrjNode, AlfaDataSet dsRes)
        {
            //getting stereotype
            ProjectStereotype stereotype = prjMngr.GetStereotype(aPrjNode.Stereotype);
            if (stereotype != null && stereotype.HasMonitoring)
            {
                ProjectEvaluationManager mngr = new ProjectEvaluationManager(Cntx);
                mngr.ComputeIndicators = true;
                AlfaDataSet ds = mngr.CreateIndicatorDataSet(aPrjNode.Reference, true, null);
                if (ds != null)
                {

                AlfaDataSetRowInfo ri = DSStyle.GetCategoryInfo(ds);
                ds.IsSortable = false;
                mngr.AddPictureColumn(ds, "RealValue");
                // A title row at position 0 carries the project reference and name, is styled as a
                // category row, and spans every column.
                AlfaDataSetRow row = ds.InsertRow(0);
                row.Reference = aPrjNode.Reference;
                row.RowInfo = ri;
                row[0].Set(aPrjNode.Name);
                ds.CreateCellInfo(0, 0, true).ColSpan = ds.Columns.Count;

                            if (dsRes == null)
                                dsRes = ds;
                            else
                            {
                                // Later sections are appended to the first one, and their fonts
                                // are moved over with them.
                                dsRes.AddDataSet(ds, false);
                    dsRes.MoveDisposableFonts(ds);
                            }
                }
            }

            // adding children recursively 
            for (int i = 0; i < aPrjNode.Children.Count; ++i)
            {
                // Only children of type Project are recursed into. A null result keeps the current
                // dsRes.
                if (aPrjNode.Children[i].Type == "Project")
                {
                    var ds = CreateProjectEvaluationDataSet(aPrjNode.Children[i], dsRes);
                    if (ds != null) dsRes = ds;
                }
            }

            return dsRes;
        }
    }

	#endregion
}
