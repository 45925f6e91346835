/*
 * Builds a square project-by-project dependency matrix and lets users create dependencies from it.
 * OnGetData fills the `projects` field with the projects used as rows and columns.
 * OnCreateInstance and OnCanDropItem later read that field to turn a cell back into projects, so
 * they rely on OnGetData having run first on the same handler instance. GetProjectsDataSet picks
 * the projects. In the "SubProjects" view it lists the child projects of the base reference.
 * Otherwise it lists the projects linked to the base through ProjectDependency. Both paths filter
 * by the statuses stored on the context reference. OnAddInstance creates ProjectDependency
 * instances from a block of references, and OnBeforeNavigate turns navigation on a dependency into
 * navigation to a project.
 */
using System;
using System.Drawing;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
   /// <summary>
	/// Project Dependency Matrix Handler
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class PRJ_DependencyMatrix : AlfaExecutable
	{
		/// <summary> Matrix Rows and Columns </summary>
		protected AlfaRefArray projects = new AlfaRefArray();

		#region Constructors
		public PRJ_DependencyMatrix() { }
		#endregion

		/// <summary>
		/// Handle getting data
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public virtual void OnGetData(AlfaMatrix anObject)
		{
			try
			{
				// In the SubProjects view, the CreateDependency button is limited to one selected
				// Project. OnAddInstance relies on this when it uses the first selected project as
				// the From end.
				if (anObject.ViewParameters == "SubProjects")
				{
					AlfaButton newButton = anObject.FindButtonByName("CreateDependency");
					if (newButton != null)
					{
						newButton.ApplyTo = "SingleSelection";
						newButton.ApplyToClass = "Project";
					}
				}

				AlfaDataSet dsPrj = GetProjectsDataSet(anObject);
				if (dsPrj == null)
					return;
				// The field is replaced on every refresh. Index i in projects matches row i of
				// dsPrj and matrix index i+1.
				projects= dsPrj.GetRowsReferences();
				if (projects.Count == 0)
					return;
				
				int prjCount = projects.Count;
				// Row 0 and column 0 hold headers, so N projects give an (N+1)×(N+1) matrix. For
				// example, 3 projects give 4×4, with data cells from (1,1) to (3,3).
				anObject.MatrixSize = new Size(prjCount+1, prjCount+1);
				for (int i=0; i<prjCount; i++)
				{
					// The same image labels project i in header column 0 at row i+1 and in header
					// row 0 at column i+1.
					AlfaRefImage image = dsPrj.GetRefImage(i, " #");
					anObject.CreateItem(i+1, 0, image);
					anObject.CreateItem(0, i+1, image);
				}

				for (int i=0; i<prjCount; i++)
				{
					for (int j=0; j<prjCount; j++)
					{
						AlfaMatrixCell cell = anObject.GetCell(i+1, j+1);
						// The hint shows the row project on the first line and the column project
						// on the second. Diagonal cells pair a project with itself, so they are
						// shaded and never receive a dependency item.
						cell.Hint = dsPrj.GetCombinedString(i, "Name,Number", " #", true)+"\r\n"+
									dsPrj.GetCombinedString(j, "Name,Number", " #", true);
						if (i == j)
							cell.BColor = Color.WhiteSmoke;
					}
				}

				AlfaSql sql = new AlfaSql(
					"ProjectDependency", "Type,From,To,Comments");
				// Fetches every dependency whose From or To end is any of the listed projects.
				sql.Where = "(OR From CONTAINSOR '"+projects.ToCommaString()+
					"' To CONTAINSOR '"+projects.ToCommaString()+"')";
				AlfaDataSet dsProDep = Cntx.GetDataSet(sql);
				for (int i=0; i < dsProDep.Count; i++)
				{
					AlfaRefImage image = dsProDep.GetRefImage(i, "Type,Comments", "\r\n");
					AlfaReference from = dsProDep.GetReference(i, "From");
					AlfaReference to = dsProDep.GetReference(i, "To");
						// Self-dependencies are skipped. Each dependency is drawn at (From,To) and
						// again mirrored at (To,From), so the matrix is symmetric. For example,
						// From at index 0 and To at index 2 fill cells (1,3) and (3,1). A cell is
						// created only when both ends are in projects.
						if (!from.Equals(to))
						{
							int fromRow = projects.IndexOf(from);
							int toCol = projects.IndexOf(to);
							if (fromRow != -1 && toCol != -1)
								anObject.CreateItem(fromRow+1, toCol+1, image);

							fromRow = projects.IndexOf(to);
							toCol = projects.IndexOf(from);
							if (fromRow != -1 && toCol != -1)
								anObject.CreateItem(fromRow+1, toCol+1, image);
						}//if from!=to
					
				}//for
			}
			catch(Exception exc)
			{
				// Exceptions are recorded in the object's error state instead of propagating.
				// Every handler here follows this pattern.
				anObject.ErrorState.Set(exc, AppError.None);
			}
		}

		/// <summary>
		/// Handle adding new instance
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Nothing is created when no references arrived with the action.
				if (anInfo.RefBlock.Count == 0)
					return;

				// Loads the dependency type enumeration. Its first row's first value becomes the
				// default Type of each new dependency.
				AlfaDataSet dsResources = Cntx.CreateEnumDataSet(
					"ProjectDependencyType", false, false);
				// From is the base project, or the first selected project in the SubProjects view.
				AlfaReference project = anObject.BaseReference;
				if (anObject.ViewParameters == "SubProjects")
				{
					AlfaRefArray sel = anObject.GetSelection();
					if (sel.Count == 0)
						return;
					project = sel[0];
				}
				else
				{
					//Removing the base reference from the inserted dependencies' collection so to get all dependencies back
					//by the target project reference relationship - TKT-0004094
					anInfo.RefBlock.Remove(anObject.BaseReference);

					// The base was removed just above, so an empty block means the user offered
					// only the base project itself.
					if (anInfo.RefBlock.Count == 0)
					{
						throw new AlfaSolutionException(SolTr.Translate(
							"You may not create a dependency to the same project. Please select a different project."));
					}
				}
				// Creates one instance per reference that differs from From. anInfo.Instance is
				// set only when the block holds exactly one reference.
				for (int i=0; i<anInfo.RefBlock.Count; i++)
				{
					AlfaReference res = anInfo.RefBlock[i];
					if (!res.Equals(project)) //TKT-0002974
					{
						AlfaInstance ins = Cntx.CreateInstance("ProjectDependency");
						ins.PutValue("From", project);
						ins.PutValue("To", res);
						if (!AlfaDataSet.IsNullOrEmpty(dsResources))
							ins.PutValue("Type", dsResources[0][0]);
						if (anInfo.RefBlock.Count == 1)
							anInfo.Instance = ins;
					}
				}

			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.None);
			}
		}

		/// <summary>
		/// Handle creating new instance
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only the "&Dependency" action maps a cell to projects. Header row, header column
				// and diagonal cells are rejected first.
				if (anInfo.Name == "&Dependency")
				{
					//TKT-0004040
					if (anInfo.Column == 0 || anInfo.Row == 0 || anInfo.Column == anInfo.Row)
						throw new AlfaSolutionException(SolTr.Translate("Invalid action"));

					// Matrix indices are shifted down by one to index projects. The row gives From
					// and the column gives To, so cell (2,3) sets From=projects[1] and
					// To=projects[2].
					int col = anInfo.Column-1;
					int row = anInfo.Row-1;
					anInfo.Instance.PutValue("From", projects[row]);
					anInfo.Instance.PutValue("To", projects[col]);
				}
			}
			catch (Exception exc) 
			{
				anObject.ErrorState.Set(exc, AppError.None);
			}

		}

		/// <summary>
		/// Handle item dragged to cell
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnCanDropItem")]
		public virtual void OnCanDropItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// A drop is refused when no projects are loaded or the target cell is in the
				// header row or header column.
				if (projects.Count == 0 || anInfo.Row == 0 || anInfo.Column == 0) //TKT-0002802:clause 'anInfo.Column == 0' added
					throw new AlfaSolutionException(SolTr.Translate(
						"Invalid operation."));
			}			
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.None);
			}
		}

		/// <summary>
		/// Handle item moving to cell
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
		public virtual void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only the top-left corner cell (0,0) is refused as a move target.
				AlfaActionDropInfo dropInfo = (AlfaActionDropInfo)anInfo.Argument;
				if (dropInfo.Row == 0 && dropInfo.Column == 0)
					throw new AlfaSolutionException(SolTr.Translate(
						"Invalid operation."));
			}			
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.None);
			}
		}		

		/// <summary>
		/// Handle executing customized actions
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
		}

		/// <summary>
		/// Handle Navigate
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public virtual void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only ProjectDependency references are redirected. Navigation goes to the end
				// that is not the base, and to From when the base is neither end.
				if (Cntx.GetClassName(anInfo.Reference) != "ProjectDependency")
					return;

				AlfaReference from = Cntx.GetRefValue(anInfo.Reference, "From");
				AlfaReference to = Cntx.GetRefValue(anInfo.Reference, "To");
				if (anObject.BaseReference.Equals(from))
					anInfo.Reference = to;
				else 
					anInfo.Reference = from;
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.None);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public virtual void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// In the SubProjects view, the selector lists the base's child projects except the
				// first selected one, so a project cannot be chosen as its own target.
				if (anObject.ViewParameters == "SubProjects")
				{
					AlfaSql sql = new AlfaSql("Project", "Name,Number", "Name");
					sql.Mandates = Cntx.UserMandateMask;
					sql.Where = "Parent = '"+anObject.BaseReference+"'";
					sql.AutoDSInfo = true;
					AlfaDataSet ds = Cntx.GetDataSet(sql);
					AlfaRefArray sel = anObject.GetSelection();
					int index = ds.Rows.IndexOf(sel[0]);
					if (index != -1)
						ds.Rows.RemoveAt(index);
					ds.Caption = "Select Target Rows";
					anInfo.Button.ObjectSelector = "SimpleSelector:EMPTY_SelectorDef";
					anInfo.SelectorInfo.DataSet = ds;
					anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
					anInfo.SelectorInfo.SelectableClasses.Add("Project");
				
				}
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.None);
			}
		}

		/// <summary>
		/// Retrieves the projects data set.
		/// </summary>
		/// <param name="anObject">The object.</param>
		/// <returns>A data set of projects.</returns>
		protected virtual AlfaDataSet GetProjectsDataSet(AlfaPresentationObject anObject)
		{

			//Get selected nature states
			string natureStatuses = Cntx.GetStrValue(anObject.ContextReference, "Statuses", false);
			// Statuses text is split into an array and empty entries are dropped. An empty array
			// means no status filter is added.
			AlfaStrArray statuses = new AlfaStrArray();
			statuses.SetFromText(natureStatuses);
			statuses.Remove("");

			//Type Project cannot have a dependency with anything but Project
			if (anObject.ViewParameters == "SubProjects")
			{
				AlfaSql sql = new AlfaSql("Project", "Name,Number", "Name");
				sql.Mandates = Cntx.UserMandateMask;
				// Builds "(AND Parent CONTAINS base [status])". A single status is appended as is,
				// and several are wrapped in OR. For example, A and B give "(OR  Status = 'A'
				// Status = 'B')".
				sql.Where =   "(AND ";
				sql.Where += "Parent CONTAINS '"+anObject.BaseReference+"' ";
				if (statuses.Count != 0)
				{
					string prStates = "";
					for (int i=0; i<statuses.Count; i++)
						prStates += " Status = '"+statuses[i]+"'";
					if (statuses.Count > 1)
						prStates = "(OR "+prStates+")";
					sql.Where += prStates;
				}
				sql.Where += ")";
				return Cntx.GetDataSet(sql);
			}
			else
			{
				// Queries dependencies that touch the base, joined to Project so the status filter
				// applies to the linked projects.
				AlfaSql sql = new AlfaSql("ProjectDependency",
					"ProjectDependency.From,ProjectDependency.To", "");
				sql.Join = "INNERJOIN Project ON (OR ProjectDependency.From = Project.REFSTR "+
					"ProjectDependency.To = Project.REFSTR)";
				sql.Where = "(AND (OR ProjectDependency.From = '"+anObject.BaseReference+"' "+
					"ProjectDependency.To = '"+anObject.BaseReference+"') ";

				if (statuses.Count > 0)
				{
					string prStates = "";
					for (int i=0; i<statuses.Count; i++)
						prStates += " Project.Status = '"+statuses[i]+"'";
					if (statuses.Count > 1)
						prStates = " (OR"+prStates+")";
					sql.Where += prStates;
				}
				sql.Where += ")";
				AlfaDataSet dsDependency = Cntx.GetDataSet(sql);
				// Takes the union of both ends without duplicates, then reads Name and Number for
				// those references so the result has the same columns as the SubProjects branch.
				AlfaRefArray resPlan = dsDependency.GetColumnRefArray("ProjectDependency.From");
				resPlan.Adjoin(dsDependency.GetColumnRefArray("ProjectDependency.To"));
				resPlan.RemoveDuplications();
				dsDependency = Cntx.GetDataSet(resPlan, "Name,Number", "Name,Number");
				return dsDependency;
			}
		}
	}
}
