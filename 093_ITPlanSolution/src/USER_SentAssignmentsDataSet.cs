/*
 * Lists the Assignment records whose Creator matches the person in BaseReference and lets the user
 * close them. OnGetData calls Init before reading assignShowProps and closedStatus, builds the
 * status and date filter, then passes the rows through GetResultDataSet and FinishDataSet. The
 * close actions pass the current user, not the listed person, to
 * AssignmentManager.CloseAssignments. Navigation is redirected to the instance in the BelongsTo
 * relation, and ConfigureAssignment edits a temporary context instance.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass ("PresentationObjectHandler")]
	public class USER_SentAssignmentsDataSet : ASMT_CreatorAssignmentsDataSet
	{
		public USER_SentAssignmentsDataSet () : base ()
		{
		}

		[AlfaMethod ("PresentationObjectHandler", "OnGetData")]
		public void OnGetData (AlfaPresentationDataSet anObject)
		{
			try
			{
				anObject.DataSet = null;
				bool bShowClosed = Cntx.GetBoolValue (anObject.ContextReference, "ShowClosed");
				DateTime aAfterDate = Cntx.GetDateTimeValue (anObject.ContextReference, "AfterDate");
				AlfaReference aPersonRef = anObject.BaseReference;
				if (aPersonRef.IsEmpty) return;

				// assigned to column should be displayed
				this.bAssignedToCol = true;

				Init (anObject);

				AlfaSql aSql = new AlfaSql ("Assignment", this.assignShowProps.ToCommaString (), "");
				string where = "Creator Contains '" + aPersonRef.ToString () + "'";
				// ShowClosed false hides closed assignments. ShowClosed true with an AfterDate
				// keeps closed ones only if their TargetDate is on or after that date. ShowClosed
				// true without a date applies no status filter at all.
				if (bShowClosed == false)
				{
					where = "(AND " + where + " Status NOT LIKE '" + this.closedStatus + "')";
				}
				else if (aAfterDate != DateTime.MinValue)
				{
					where = "(AND " + where + " (OR Status NOT LIKE '" + this.closedStatus + "' TargetDate >= '"
							+ Cntx.GetDateSqlString (aAfterDate) + "'))";
				}
				aSql.Where = where;

				AlfaDataSet resultDataSet = Cntx.GetDataSet (aSql);
				resultDataSet = this.GetResultDataSet (resultDataSet);

				this.FinishDataSet (resultDataSet);

				anObject.DataSet = resultDataSet;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set (e, AppError.Error);
			}
		}

		[AlfaMethod ("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction (AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.OnExecuteAction (anObject, anInfo);

				// The current user is passed as the person closing the assignments, even though
				// the list shows assignments created by BaseReference.
				AlfaReference aPersonRef = PersonManager.GetCurrentPerson (Cntx);
				switch (anInfo.Name)
				{
				case "CloseAssignments":
					{
						AlfaRefArray aSelection = anObject.GetSelection ();
						aSelection.RemoveEmpty ();
						if (aSelection.Count == 0)
							return;
						AssignmentManager.CloseAssignments (Cntx, aSelection, aPersonRef);
						return;
					}
				case "CloseAllAssignments":
					{
						AlfaPresentationDataSet aDataSetObject = (AlfaPresentationDataSet)anObject;
						if (aDataSetObject.DataSet == null || aDataSetObject.DataSet.Count == 0)
							return;
						AlfaRefArray aRefs = aDataSetObject.DataSet.GetRowsReferences ();
						if (aRefs.Count == 0)
							return;
						AssignmentManager.CloseAssignments (Cntx, aRefs, aPersonRef);
						return;
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set (e, AppError.Error);
			}
		}

		[AlfaMethod ("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate (AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// AuditTrail navigation is left untouched.
				if (anInfo.Name == "AuditTrail")
					return;

				AlfaReference aBelongsToRef = Cntx.GetRefValue (anInfo.Reference, "BelongsTo");
				// If the row has no BelongsTo target, anInfo is left as it is.
				if (aBelongsToRef.IsEmpty)
					return;

				anInfo.Instance = Cntx.GetInstance (aBelongsToRef);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set (e, AppError.Error);
			}
		}

		[AlfaMethod ("PresentationObjectHandler", "OnBeforeEdit")]
		public override void OnBeforeEdit (AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "ConfigureAssignment")
				{
					// ConfigureAssignment gets a new temporary CntxDummy instance to edit, not the
					// selected assignment.
					AlfaInstance aCntxDummy = Cntx.CreateTmpInstance ("CntxDummy");
					anInfo.Instance = aCntxDummy;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set (e, AppError.Error);
			}
		}
	}
}
