/*
 * Lists the collaboration topics the current user may see, and turns off creating and editing them
 * when Teams collaboration is enabled. OnEnterView reads the shared Teams configuration and, if
 * collaboration is on, clears the instance flag bEnabled and shows a warning. OnGetData relies on
 * that flag being set earlier on the same instance to disable two buttons and repeat the warning.
 * It also loads topics, optionally filtered by a tag search, drops rows the user's mandate mask
 * grants no rights to, and tags rows with category labels. New topics get the current user as
 * owner and the status "Running".
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CLBR_Collaborations : AlfaExecutable
    {
        /// <summary>
        /// Starts true and is set false only in OnEnterView; nothing here sets it back to true.
        /// </summary>
        private bool bEnabled = true;
        #region //// CLBR_Collaborations ///////////////////
        #region OnEnterView
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaMSTeamsSharedConfiguration teamsconfig = AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(Cntx.ModelSource);
                if (teamsconfig.TeamsCollaborationEnabled)
                {
                    bEnabled = false;

                    // The warning text and view warning are set only if the WarningMessage control
                    // exists, but the flag is cleared either way.
                    IAlfaControl messageCtrl = aView.FindControl("WarningMessage");
                    if ((messageCtrl != null))
                    {
                        messageCtrl.Caption = SolTr.Translate("This view has been disabled in the context of integration with MS Teams. Please go to an Briritor object and open the MS Teams Collaboration panel to create a message about the object.");
                        aView.ErrorState.SetWarning(messageCtrl.Caption);
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion

        #region OnGetData
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaDataSet aSet;

                #region disable buttons for context of MS Teams Message
                if (!bEnabled)
                {
                    AlfaButton button = anObject.FindButtonByName("EditCollaboration");
                    if (button != null)
                    {
                        button.Enabled = false;
                    }

                    // This button is looked up by a name that includes the ampersand.
                    button = anObject.FindButtonByName("&New");
                    if (button != null)
                    {
                        button.Enabled = false;
                    }
                }
                #endregion
                #region default dataset
                // The {0} placeholder receives either a WHERE clause or an empty string. The LEFT
                // JOIN keeps topics whose owner has no matching person row, leaving the name
                // columns null.
                string sql = @"SELECT CLBR.REFSTR REFSTR, CLBR.NAME NAME, CLBR.DESCRIPTION DESCRIPTION, CLBR.OWNER OWNER, CLBR.STATUS STATUS, CLBR.MANDATEMASK MANDATEMASK, PRS.FIRSTNAME FIRSTNAME, PRS.NAME LASTNAME
FROM COLLABORATION CLBR
LEFT JOIN PERSON PRS ON CLBR.OWNER = PRS.REFSTR
{0}
ORDER BY CLBR.NAME";

                string joinClause = "";
                string search = anObject.View.GetCntxStrValue("edtSearch");
                if (!string.IsNullOrEmpty(search))
                {
                    // The search text is expanded with automatic wildcards, then escaped, then
                    // matched against TAGS. A topic matches only when the term appears between #
                    // marks.
                    search = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(search);
                    search = AlfaSql.GetSqlString(search);
                    joinClause = string.Format("WHERE CLBR.TAGS LIKE '%#{0}#%'", search);
                }
                sql = string.Format(sql, joinClause);

                aSet = Cntx.ModelSource.GetDataSetSql(sql);

                int mask = Cntx.UserMandateMask;
                // The loop runs backwards so that RemoveAt shifts only rows already visited. For
                // example, removing row 2 of 5 leaves rows 0 and 1 at the same indices for the
                // next steps.
                for (int i = aSet.Count - 1; i >= 0; i--)
                {
                    //check mandate on entry level
                    int entryMandate = aSet.GetInt(i, "MANDATEMASK");
                    // Rows whose instance mandate gives the user's mask no access rights are
                    // removed before any category is set.
                    AccessRights rights = Cntx.ModelSource.MandateManager.CheckInstanceMandates(entryMandate, mask);
                    if (rights == AccessRights.None)
                    {
                        aSet.Rows.RemoveAt(i);
                        continue;
                    }

                    // Category labels are "OWNER" when the current user owns the topic, plus the
                    // upper-cased status. An owned topic with status "Running" gets OWNER and
                    // RUNNING, joined by ToCommaString. Rows with neither label keep their default
                    // category.
                    AlfaStrArray arrCategory = new AlfaStrArray();
                    if (aSet.GetReference(i, "OWNER").Equals(Cntx.ModelSource.User.Reference))
                    {
                        arrCategory.Add("OWNER");
                    }
                    string status = aSet.GetString(i, "STATUS");
                    if (!string.IsNullOrEmpty(status))
                    {
                        arrCategory.Add(status.ToUpper());
                    }
                    if (arrCategory.Count > 0)
                    {
                        aSet[i].Category = arrCategory.ToCommaString();
                    }
                }
                // The row reference must be taken from REFSTR before that column is removed from
                // the grid. The first and last names are then merged into LASTNAME, separated by a
                // space.
                aSet.SetRowReferenceFromColumn("REFSTR");
                aSet.RemoveColumn("REFSTR");
                aSet.JoinColumns("FIRSTNAME,LASTNAME", "LASTNAME", " ");

                // Only three columns get captions; the owner, status and mandate columns have
                // none.
                aSet.Info = new AlfaDataSetInfo();
                aSet.Info.CreateColInfo(SolTr.Translate("Collaboration Topic"), aSet.GetColIndex("NAME"));
                aSet.Info.CreateColInfo(SolTr.Translate("Description"), aSet.GetColIndex("DESCRIPTION"));
                aSet.Info.CreateColInfo(SolTr.Translate("Topic Owner"), aSet.GetColIndex("LASTNAME"));

                anObject.DataSet = aSet;

                #endregion
                if (!bEnabled)
                {
                    anObject.ErrorState.SetWarning(SolTr.Translate("This view has been disabled in the context of integration with MS Teams. Please go to an Briritor object and open the MS Teams Collaboration panel to create a message about the object."));
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion

        #region OnCreateInstance
        [AlfaMethod("ViewHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Defaults are filled in only for the NewCollaboration action.
                if (anInfo.Name == "NewCollaboration")
                {
                    anInfo.Instance.PutValue("Owner", Cntx.ModelSource.User.Reference);
                    anInfo.Instance.PutValue("Status", "Running");
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion

        #region OnDeleteInstance
        [AlfaMethod("ViewHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                Cntx.DeleteInstance(anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion
        #endregion
    }
}
