/*
 * Lists the open assignments of one person (BaseReference) and applies bulk operations to them.
 * OnGetData builds an Assignment query and passes the result through the base class's result,
 * sub-assignment and finishing steps. OnAddInstance reassigns, and OnExecuteAction returns or
 * closes, either the current selection or every row that OnGetData loaded, through
 * AssignmentManager with the current person as actor. OnBeforeNavigate redirects to the BelongsTo
 * parent, and OnBeforeEdit picks the view or instance used for editing.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Web;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for USER_AssignmentsDataSet.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class USER_AssignmentsDataSet : ASMT_CreatorAssignmentsDataSet
	{
		///<summary>USER_AssignmentsDataSet</summary>
		public USER_AssignmentsDataSet()
		{
		}
		/// <summary>
		/// Get Lean Infodata to present a column list of the object
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
                anObject.ObjectDef.AllowWizardOverload = false;
				// showHist is a local fixed at false, so the closed-status filter below is always
				// applied.
				bool showHist = false;
				anObject.DataSet=null;
				AlfaReference currentPerson=anObject.BaseReference;

				// With no person there is nothing to list, and DataSet stays null.
				if(currentPerson.IsEmpty)
				{
					return;
				}
                // The creator flag is set before Init(anObject) runs.
                bCreatorCol = true;
                Init(anObject);
				//get assignments for user
				AlfaSql sqlBuilder = new AlfaSql("Assignment", this.assignShowProps.ToCommaString());
				// For person reference R the filter reads AssignedTo Contains 'R'; it is then
				// wrapped in prefix form as (AND AssignedTo Contains 'R' Status NOT LIKE
				// '<closedStatus>').
				string sqlString = "AssignedTo Contains '"+currentPerson.ToString()+"'";
				//check ASMTListAllAssignmentsOfUser switch
				if(!showHist)
				{
					sqlString = "(AND "+sqlString+" Status NOT LIKE '"+closedStatus+"')";
				}
				sqlBuilder.Where = sqlString;
				//row info
				AlfaDataSet sumDS = Cntx.GetDataSet(sqlBuilder);
				// The raw rows go through three steps in a fixed order: GetResultDataSet,
				// FillActiveSubAssignments, then FinishDataSet, before the result is shown.
				sumDS = GetResultDataSet(sumDS);
                FillActiveSubAssignments(sumDS);
                FinishDataSet(sumDS);
				anObject.DataSet=sumDS;				
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Add a new selected object to the database (method for operation "Create New")
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnAddInstance")]
		public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The current person is passed to AssignmentManager as the one performing the
				// reassignment.
				AlfaReference person=AlfaCore.PersonManager.GetCurrentPerson(Cntx);
				switch(anInfo.Name)
				{
					case AssignmentManager.REASSIGN_ALL_ASSIGNMENTS:
					{
						// The 'all' variant works on every row loaded into the list, so an empty
						// or unloaded list does nothing.
						if(anObject == null || anObject.DataSet == null || anObject.DataSet.Count==0)
						{
							break;
						}

						AlfaReference refOwnerDest=anInfo.Reference;
						AlfaRefArray refsAll=anObject.DataSet.GetRowsReferences();
						if(refsAll.Count==0)
						{
							break;
						}
						//now its time to reassign:
						AssignmentManager.ReassignAssignments(Cntx, refsAll, refOwnerDest, person);
						break;
					}
					case AssignmentManager.REASSIGN_ASSIGNMENTS:
					{
						// anInfo.Reference carries the destination owner that receives the
						// assignments.
						AlfaReference refOwnerDest=anInfo.Reference;
						AlfaRefArray refs=anObject.GetSelection();
						// Empty references are removed first so that a selection of only blank
						// rows counts as zero and is ignored.
						refs.RemoveEmpty();
						if(refs.Count==0)
						{
							break;
						}
						//now its time to reassign:
						AssignmentManager.ReassignAssignments(Cntx, refs, refOwnerDest, person);
						break;
					}
				}
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		/// <summary>
		/// Execute given operation (implementation of all object operations)
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// If anObject is not a dataset, the cast throws inside the try and the error goes
				// to ErrorState.
				AlfaPresentationDataSet pods = (AlfaPresentationDataSet)anObject;
				// The base class handles the action first, for every action name; the switch then
				// adds the return and close operations.
				base.OnExecuteAction(anObject, anInfo);
				AlfaReference person=AlfaCore.PersonManager.GetCurrentPerson(Cntx);
				switch(anInfo.Name)
				{
					case AssignmentManager.RETURN_ASSIGNMENTS:
					{
						AlfaRefArray refs=anObject.GetSelection();
						refs.RemoveEmpty();
						if(refs.Count==0)
						{
							break;
						}
						//now its time to return:
						AssignmentManager.ReturnAssignments(Cntx, refs, person);
						break;
					}
					case AssignmentManager.CLOSE_ASSIGNMENTS:
					{
						AlfaRefArray refs=anObject.GetSelection();
						refs.RemoveEmpty();
						if(refs.Count==0)
						{
							break;
						}
						//now its time to close:
						AssignmentManager.CloseAssignments(Cntx, refs, person);
						break;
					}
					case AssignmentManager.RETURN_ALL_ASSIGNMENTS:
					{
						// Return-all and close-all act on every row currently loaded in the list,
						// not on the selection.
						if(pods == null || pods.DataSet == null || pods.DataSet.Count==0)
						{
							break;
						}

						AlfaRefArray refsAll=pods.DataSet.GetRowsReferences();
						if(refsAll.Count==0)
						{
							break;
						}
						//now its time to return:
						AssignmentManager.ReturnAssignments(Cntx, refsAll, person);
						break;
					}
					case AssignmentManager.CLOSE_ALL_ASSIGNMENTS:
					{
						if(pods == null || pods.DataSet == null || pods.DataSet.Count==0)
						{
							break;
						}

						AlfaRefArray refsAll=pods.DataSet.GetRowsReferences();
						if(refsAll.Count==0)
						{
							break;
						}
						//now its time to close:
						AssignmentManager.CloseAssignments(Cntx, refsAll, person);
						break;
					}
				}
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}

		}
		/// <summary>
		/// Navigate to Superior object
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Audit trail navigation keeps its default target.
				if(anInfo.Name=="AuditTrail")
				{
					return;
				}
				AlfaReference belongsTo = Cntx.GetRefValue(anInfo.Reference, "BelongsTo");
				// Without a BelongsTo parent, navigation stays on the assignment itself.
				if(belongsTo.IsEmpty)
				{
					return;
				}
				AlfaInstance instance = Cntx.GetInstance(belongsTo);
				anInfo.Instance=instance;
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Check, whether edit of the object is currently allowed
		/// </summary>
		[AlfaMethod("PresentationObjectHandler","OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Case 'ConfigureAssignment'
				if(anInfo.Name=="ConfigureAssignment")
				{
					// Configuration edits a temporary CntxDummy instance instead of the
					// assignment.
					AlfaInstance dummy=Cntx.CreateTmpInstance("CntxDummy");
					anInfo.Instance=dummy;
					return;
				}
                string status = Cntx.GetStrValue(anInfo.Reference, "Status", false);
				// "Returned" is the fallback when statusDef is null; otherwise its PrivateStatus
				// is compared. A match opens the ASMT_AssignmentReturned view.
				string relStatus="Returned";
				if(statusDef != null)
				{
					relStatus = statusDef.PrivateStatus;
				}
				if(status == relStatus)
				{
					anInfo.View="ASMT_AssignmentReturned";
				}
				return; 
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
	}
}
