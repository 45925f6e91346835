/*
 * Lists which users have opted out of business questions, grouped by question and inherited user
 * profile. In admin mode the list covers only the question the view is showing and every user; a
 * subclass turns admin mode off to cover all questions for the current user only.
 * GetBusinessQuestionsOptOut builds the rows in memory and gives each a cached temporary
 * reference, while the real opt-out record is kept in the row's Tag. OnExecuteAction relies on
 * that Tag to delete records. OnAddInstance hands new opt-outs to an inherited helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BQ_UserOptOuts : CONF_BusinessQuestionsOptOut
    {        
        /// <summary>
        /// In admin mode, set once the question list has been seeded from the view, so later loads
        /// keep that first question.
        /// </summary>
        protected bool bInitialized;
        /// <summary>
        /// Maps a question_profile_user key to the temporary reference given to that row.
        /// </summary>
        private Hashtable tmpRefs = new Hashtable();
        /// <summary>
        /// True lists every user's opt-outs for the view's question; false limits rows to the
        /// current user.
        /// </summary>
        protected bool bIsAdmin = true;
        protected List<AlfaReference> businessQuestions = new List<AlfaReference>();


        public BQ_UserOptOuts() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                Initialize();
                if (bIsAdmin && bInitialized == false)
                {
                    // The admin list holds only the view's base reference, taken on the first
                    // load.
                    businessQuestions.Clear();
                    businessQuestions.Add(((AlfaPresentationObject) ((AlfaPresentationObject) anObject).View).BaseReference);
                    bInitialized = true;
                }
                AlfaDataSet ds = GetBusinessQuestionsOptOut(anObject);
                if (ds == null)
                {
                    return;
                }

                ds.Info = new AlfaDataSetInfo();
                // Admin mode has one question, so only users see the question column; users see
                // only themselves, so only admins see the user column.
                if (!bIsAdmin)
                {
                    ds.Info.CreateColInfo(aBusinessQuestionOptOutClass.GetPropertyCaption("BusinessQuestion", true), ds.GetColIndex("BusinessQuestion"), 25);
                }
                ds.Info.CreateColInfo(aBusinessQuestionOptOutClass.GetPropertyCaption("UserProfile", true), ds.GetColIndex("UserProfile"), 25);
                ds.Info.CreateColInfo(SolTr.Translate("Profile Opted Out"), ds.GetColIndex("ProfileOptedOut"), 25);
                if (bIsAdmin)
                {
                    ds.Info.CreateColInfo(aBusinessQuestionOptOutClass.GetPropertyCaption("User", true), ds.GetColIndex("User"), 25);
                }
                ds.Info.CreateColInfo(SolTr.Translate("User Opted Out"), ds.GetColIndex("OptedOut"), 25);
                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        /// <summary>
        /// Adds one row per user-specific opt-out record for each pair of listed question and
        /// inherited profile.
        /// </summary>
        protected override AlfaDataSet GetBusinessQuestionsOptOut(AlfaPresentationObject anObject)
        {
            var ds = new AlfaDataSet();
            ds.AddColumn("BusinessQuestion", AlfaValueType.String, true);
            ds.AddColumn("UserProfile", AlfaValueType.String, true);
            ds.AddColumn("User", AlfaValueType.String, true);
            ds.AddColumn("UserRef", AlfaValueType.Reference, false);
            ds.AddColumn("ProfileRef", AlfaValueType.Reference, false);
            ds.AddColumn("OptedOut", AlfaValueType.Boolean, true);
            ds.AddColumn("ProfileOptedOut", AlfaValueType.Boolean, true);

            for (int i = 0; i < businessQuestions.Count; i++)
            {
                var aBQ = businessQuestions[i];
                var bqName = Cntx.GetStrValue(aBQ, "Name");

                for (int j = 0; j < profiles.Count; j++)
                {
                    AlfaUserProfile profile = profiles[j];
                    // Reads the user-specific records (A_USER set) for this question and profile,
                    // with quotes in the reference strings doubled.
                    string sqlCmd = " SELECT REFSTR, A_USER FROM " + aBusinessQuestionOptOutClass.DBTableName +
                                 " WHERE BUSINESSQUESTION ='" + aBQ.ToString().Replace("'", "''") + "'" +
                                 "  AND USERPROFILE = '" + profile.Reference.ToString().Replace("'", "''") + "' AND A_USER IS NOT NULL ";
                    AlfaDataSet anOptOutDS = Cntx.ModelSource.GetDataSetSql(sqlCmd);
                    bool bProfileOptOut = false;
                    // The profile-level record (A_USER empty) is checked only when user records
                    // exist, so a profile that has only a profile-level opt-out produces no row.
                    if (anOptOutDS.Count > 0)
                    {
                        string aSQLCmd = " SELECT REFSTR, A_USER FROM " + aBusinessQuestionOptOutClass.DBTableName +
                                         " WHERE BUSINESSQUESTION ='" + aBQ.ToString().Replace("'", "''") + "'" +
                                         "  AND USERPROFILE = '" + profile.Reference.ToString().Replace("'", "''") + "' AND A_USER IS NULL ";
                        bProfileOptOut = Cntx.ModelSource.GetDataSetSql(aSQLCmd).Count > 0;
                        for (int k = 0; k < anOptOutDS.Count; k++)
                        {
                            var aUserRef = anOptOutDS.GetReference(k, "A_USER");
                            // Outside admin mode, only the current user's records are kept,
                            // compared by their reference strings.
                            if (!bIsAdmin && aUserRef.ToString() != Cntx.ModelSource.User.Reference.ToString())
                            {
                                continue;
                            }
                            var aUser = Cntx.ModelSource.UserManager.ReadUser(aUserRef);
                            var aRow = ds.AddEmptyRow();
                            if (bProfileOptOut)
                            {
                                ds.PutValue(ds.Count - 1, "ProfileOptedOut", true);
                                ds[ds.Count - 1].Category = "Profile";
                            }

                            // Temporary references are cached per question, profile and user so a row keeps
                            // the same reference across reloads and the selection still matches.
                            var key = aBQ.ToString() + "_" + profile.Reference + "_" + aUser.Reference;
                            ds.PutValue(ds.Count - 1, "BusinessQuestion", bqName);
                            ds.PutValue(ds.Count - 1, "UserProfile", profile.Name);
                            ds.PutValue(ds.Count - 1, "User", aUser.Name);
                            ds.PutValue(ds.Count - 1, "UserRef", aUser.Reference);
                            ds.PutValue(ds.Count - 1, "ProfileRef", profile.Reference);
                            // The cache lives on this handler instance, so the reference stays
                            // stable only while the same instance serves the view.
                            AlfaReference anUsrRef = (AlfaReference) tmpRefs[key];
                            if (AlfaReference.IsNullOrEmpty(anUsrRef))
                            {
                                anUsrRef = Cntx.CreateTmpInstance(aBusinessQuestionOptOutClass.Name).Reference;
                                tmpRefs[key] = anUsrRef;
                            }
                            aRow.Reference = anUsrRef;
                            // Tag holds the real opt-out record, which RevokeUserOptOuts deletes;
                            // the row reference is only the temporary one.
                            aRow.Tag = anOptOutDS.GetReference(k, "REFSTR");
                            ds.PutValue(ds.Count - 1, "OptedOut", true);
                            ds[ds.Count - 1].Category = "User";
                        }
                    }
                }
            }

            return ds;
        }
        /// <summary>
        /// For RevokeUserOptOuts, each selected temporary reference is mapped back to its row and
        /// the record in its Tag is deleted. Selections without a matching row or Tag are skipped.
        /// Other action names do nothing, and the grid is not reloaded here.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaRefArray sel = ((AlfaPresentationObject)anObject).GetSelection();
                if (anInfo.Name == "RevokeUserOptOuts")
                {

                    for (int i = 0; i < sel.Count; i++)
                    {
                        var row = ((PageableDataSetBasedPO) anObject).DataSet.Rows.FindRowByReference(sel[i]);
                        if (row != null && row.Tag != null)
                        {
                            var delRef = (AlfaReference)row.Tag;
                            Cntx.ModelSource.DeleteInstance(delRef);
                        }
                    }
                }
            }
            catch (Exception anException)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(anException, AppError.Error);
            }
        }

        /// <summary>
        /// For OptOutCurrentUser, the inherited OptOutCurrentUserForProfile runs once per listed
        /// question with the action's reference; other action names are ignored.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "OptOutCurrentUser")
                {
                    for (int i = 0; i < businessQuestions.Count; i++)
                    {
                        var aBq = businessQuestions[i];
                        OptOutCurrentUserForProfile(aBq, anInfo.Reference);
                    }
                }
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
		}
    }
}
