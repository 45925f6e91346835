/*
 * Builds a grid of user profiles showing which ones have opted out of the business question being
 * viewed, and runs the actions that opt profiles out or revoke their opt-outs. OnGetData clears
 * the grid, calls Initialize and then GetBusinessQuestionsOptOut, which runs one query per profile
 * against the opt-out table. A matching record's reference is stored in the row's Tag.
 * OnExecuteAction uses that Tag to decide which selected rows each action may touch.
 */
using System;
using AlfaCore;  
using QuanoLix;  
using PrideRen;
using ZendeLin;


namespace ITPlanSolution
{
	[AlfaClass ("PresentationObjectHandler")]
	 public class BQ_UserProfileOptOuts: CONF_BusinessQuestionsOptOut
	{
		public BQ_UserProfileOptOuts (): base() {}

		[AlfaMethod ("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData (AlfaPresentationDataSet anObject)	
		{
			try {
				// The data set is cleared first, so a null result or an exception leaves no grid
				// from an earlier load.
				anObject.DataSet = null;
				Initialize();
				AlfaDataSet ds = GetBusinessQuestionsOptOut(anObject);
				if (ds == null) {
					return;
				}

				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo (aBusinessQuestionOptOutClass.GetPropertyCaption("UserProfile"), ds.GetColIndex("UserProfile"), 25);
				ds.Info.CreateColInfo (SolTr.Translate("User Profile Opted Out"), ds.GetColIndex("OptedOut"), 25 );	

				anObject.DataSet = ds;				
		    }
			catch(Exception ex)  {	
				anObject.ErrorState.Set (ex);
			}
		}

		protected override AlfaDataSet GetBusinessQuestionsOptOut(AlfaPresentationObject anObject)
		{
			AlfaReference BQReference = anObject.View.BaseReference;
			AlfaDataSet ds = new AlfaDataSet();
			ds.AddColumn("UserProfile", AlfaValueType.String, true);
			ds.AddColumn("OptedOut", AlfaValueType.Boolean, true);

			for (int i = 0; i < profiles.Count; i++) {
				AlfaUserProfile profile = profiles[i];
				// Single quotes in each reference are doubled so the reference text stays inside
				// its SQL string literal.
				string query = " SELECT REFSTR FROM " + aBusinessQuestionOptOutClass.DBTableName + 
								" WHERE BUSINESSQUESTION ='" + BQReference.ToString().Replace("'", "''") + "' " +
								" AND USERPROFILE = '" + profile.Reference.ToString().Replace("'", "''") + "' "; 

				AlfaDataSet optOutDs = Cntx.ModelSource.GetDataSetSql(query);

				AlfaDataSetRow row = ds.AddEmptyRow();
				// The row reference is the profile reference, which OnExecuteAction later uses to
				// find the row from the selection.
				row.Reference = profile.Reference;
				ds.PutValue(ds.Count - 1, "UserProfile", profile.Name);
				// Rows without a matching record keep OptedOut unset and Tag null.
				if( optOutDs.Count > 0) {
					// Only the first matching record is kept, as the row's Tag.
					row.Tag = optOutDs.GetReference(0, "REFSTR");
					ds.PutValue( ds.Count - 1, "OptedOut",  true);          		
				}     		
			}

			return ds;
		}

		[AlfaMethod ("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)	
		{
        	try {
				AlfaRefArray selection = anObject.GetSelection();
				AlfaReference refBQ = anObject.View.BaseReference;

				// Revoke acts only on rows whose Tag holds an opt-out record; opt-out below acts
				// only on rows with no Tag, so rows in the wrong state are skipped.
				if ( anInfo.Name == "RevokeProfileOptOuts") {
					for (int i = 0; i < selection.Count; i++) {
			   			AlfaDataSetRow row = anObject.DataSet.Rows.FindRowByReference(selection[i]);
						if( row != null && row.Tag != null) {
							RevokeForProfile(row.Reference, refBQ);
						}
			   		}
					
				}

				if ( anInfo.Name == "OptOutProfile") {
					for (int i = 0; i < selection.Count; i++) {
			   			AlfaDataSetRow row = anObject.DataSet.Rows.FindRowByReference(selection[i]);
						if( row != null && row.Tag == null) {
							OptOutProfile(row.Reference, refBQ);
						}
					}				
				}
			}
			catch(Exception ex)  {	
				anObject.ErrorState.Set (ex);
			}
		}

	}
}
