/*
 * Backs the review editor for a record and its occurrences view. The control-data callbacks fill
 * controls with the implementer and reviewer names, the ORIGINAL text and the proposed change.
 * OnEnterViewOccurrences loads the matching occurrence rows once and caches them and their count
 * in fields, which the occurrences callbacks then hand out. On a confirmed exit from the review
 * editor, OnExitView stamps the reviewer and date and then stores or clears the proposed change.
 * Every callback catches its exceptions and records them in the view's error state rather than
 * letting them escape.
 */
using System;
using Syncfusion.XlsIO;

using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ASVO_Review_EditorHandler: AlfaExecutable
    {
        /// <summary>
        /// Row count of the cached occurrences; stays 0 unless OnEnterViewOccurrences has run on
        /// this instance.
        /// </summary>
        private int nOccurrences;
        /// <summary>
        /// Null until OnEnterViewOccurrences runs, so presentation data requested before that
        /// receives null.
        /// </summary>
        private AlfaDataSet dsOccurrencesDetails;
        /// <summary>
        /// Set only on occurrences entry and never cleared here; once true, OnExitView writes
        /// nothing.
        /// </summary>
        private bool bIsOccurrencesEditor;
        public ASVO_Review_EditorHandler() : base()
        {
        }

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetImplementer(IAlfaView aView, IAlfaControl aCtrl)
		{
		    try
		    {
		        AlfaReference refImplementer = Cntx.GetRefValue(aView.BaseReference, "IMPLEMENTER");
                // An empty IMPLEMENTER, or a user that cannot be read, leaves the control's data
                // as it was.
                if (!refImplementer.IsEmpty)
                {
                    AlfaUser oUser = Cntx.ModelSource.UserManager.ReadUser(refImplementer);
                    if (oUser != null)
                        aCtrl.Data = oUser.Name;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
		}
		
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // A cancelled exit (bRes false) saves nothing.
            if (!bRes)
                return;
            try
            {
                if (!bIsOccurrencesEditor)
                {
                    // These two stamps are written on every confirmed exit of the review editor,
                    // even when the view has no ProposedChange control.
                    Cntx.PutValue(aView.BaseReference, "REVIEW_DATE", DateTime.Now);
                    Cntx.PutValue(aView.BaseReference, "REVIEWER", Cntx.ModelSource.User.Reference);
                    string proposedChange = "";
                    // Without a ProposedChange control the stored change fields are left
                    // untouched.
                    IAlfaControl proposedChangeControl = aView.FindControl("ProposedChange");
                    if (proposedChangeControl != null)
                    {
                        proposedChange = proposedChangeControl.Data;

                        string orig = Cntx.GetStrValue(aView.BaseReference, "ORIGINAL");
                        // An empty text, or one equal to ORIGINAL, counts as no change and clears
                        // CHANGE_REQUESTED and PROPOSED_CHANGE.
                        if (!string.IsNullOrEmpty(proposedChange) && proposedChange != orig)
                        {
                            // The length limit applies only to text that counts as a change; the
                            // exception is caught below, and the REVIEW_DATE and REVIEWER values
                            // already put are not undone by this method.
                            if (proposedChange.Length > 600)
                                throw new Exception(SolTr.Translate("Proposed change exceeds 600 characters."));

                            Cntx.PutValue(aView.BaseReference, "PROPOSED_CHANGE", proposedChange);
                            Cntx.PutValue(aView.BaseReference, "CHANGE_REQUESTED", true);
                        }
                        else
                        {
                            Cntx.ClearValue(aView.BaseReference, "CHANGE_REQUESTED");
                            Cntx.ClearValue(aView.BaseReference, "PROPOSED_CHANGE");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }        
        }

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetOccurrences(IAlfaView aView, IAlfaControl aCtrl)
		{
		    try
		    {
                aCtrl.Data = nOccurrences.ToString();
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
		}

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetOccurrencesPresentationData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = dsOccurrencesDetails;
            }
            catch (Exception ex)
            {
                anObject.View.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterViewOccurrences(IAlfaView aView)
        {
            try
            {
                bIsOccurrencesEditor = true;
                AlfaReference refSelf = aView.BaseReference;
                string hashedId = Cntx.GetStrValue(refSelf, "HASHED_ID");
                AlfaSql sql = new AlfaSql("ALFA_VOC_OCCURRENCES".ToString(), "SOURCE_CONTEXT,SOURCE_TECHINFO,WORK_ITEM_URL", "SOURCE_CONTEXT,SOURCE_TECHINFO");
                // Single quotes are doubled so the id stays inside the SQL literal, e.g. O'B
                // becomes O''B; a null id matches as an empty string.
                sql.Where = " ORI_HASHED_ID = '" + (hashedId ?? "").Replace("'", "''") + "' ";
                dsOccurrencesDetails = Cntx.ModelSource.GetDataSet(sql);
                // The count is taken straight from the query result, before column info is
                // attached.
                nOccurrences = dsOccurrencesDetails.Count;
                // Column captions are translated and bound by column name, so the result's column
                // order does not matter.
                dsOccurrencesDetails.Info = new AlfaDataSetInfo();
                dsOccurrencesDetails.Info.CreateColInfo(SolTr.Translate("Context"), dsOccurrencesDetails.GetColIndex("SOURCE_CONTEXT"));
                dsOccurrencesDetails.Info.CreateColInfo(SolTr.Translate("Technical Information"), dsOccurrencesDetails.GetColIndex("SOURCE_TECHINFO"));
                dsOccurrencesDetails.Info.CreateColInfo(SolTr.Translate("Work Item URL"), dsOccurrencesDetails.GetColIndex("WORK_ITEM_URL"));
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetReviewer(IAlfaView aView, IAlfaControl aCtrl)
		{
		    try
		    {
		        AlfaReference refReviewer = Cntx.GetRefValue(aView.BaseReference, "REVIEWER");
                if (!refReviewer.IsEmpty)
                {
                    AlfaUser oUser = Cntx.ModelSource.UserManager.ReadUser(refReviewer);
                    if (oUser != null)
                        aCtrl.Data = oUser.Name;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetOriginal(IAlfaView aView, IAlfaControl aCtrl)
		{
		    try
		    {
				string text = Cntx.GetStrValue(aView.BaseReference, "ORIGINAL");
                // Only EmbeddedHtml controls get the text wrapped in a one-cell table with class
                // htmlviewtxt; other controls receive it as is.
                if (aCtrl.SubType == "EmbeddedHtml")
                    aCtrl.Data = "<dummy><table class=\"htmlviewtxt\"><tr><td>" + text + "</td></tr></table></dummy>";
                else
                    aCtrl.Data = text;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetProposedChange(IAlfaView aView, IAlfaControl aCtrl)
		{
		    try
		    {
		        string proposedChange = Cntx.GetStrValue(aView.BaseReference, "PROPOSED_CHANGE");
                // A null or empty PROPOSED_CHANGE falls back to ORIGINAL; if saved unchanged,
                // OnExitView sees it equal to ORIGINAL and clears the change fields.
                if (string.IsNullOrEmpty(proposedChange))
                    proposedChange = Cntx.GetStrValue(aView.BaseReference, "ORIGINAL");
                aCtrl.Data = proposedChange;

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
		}
    }
}
