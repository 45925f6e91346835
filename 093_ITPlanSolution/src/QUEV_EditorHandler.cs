/*
 * Guards the status of a questionnaire evaluation record across one editing session. On entering
 * the view it records the starting Status and loads the "QuestionnaireEvaluation" release-status
 * definition into fields. For a named record that has left the default status, it locks the form
 * to its Status control, and it fills two name controls for the linked object and questionnaire.
 * On a confirmed exit it compares the final Status with the recorded one and rejects any
 * transition the definition does not allow. OnEnterView must run first, since OnExitView relies on
 * both fields it sets, and failures in either method go to the view's error state instead of being
 * thrown.
 */
using System;
using System.Globalization;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
#pragma warning disable 1591.

namespace ITPlanSolution
{
        [AlfaClass("EditorHandler")]
        public class QUEV_EditorHandler : ArtifactEditorHandler
        {
        private AlfaReference questionEvIndicator;
        /// <summary>
        /// Release-status definition loaded in OnEnterView; when it is null, both the control
        /// locking and the transition check are skipped.
        /// </summary>
        AlfaReleaseStatusDef aStatusDef;
        /// <summary>
        /// Status as read when the view opened; if it is empty, OnExitView performs no transition
        /// check.
        /// </summary>
        private string iniStatus = "";
        #region Constructors

        public QUEV_EditorHandler()
        {
        }
        #endregion

        #region User events

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Read before the base handler runs; OnExitView treats this value as the starting
                // point of any transition.
                iniStatus = this.Cntx.GetStrValue(aView.BaseReference, "Status", false);
                base.OnEnterView(aView);
                #region [INITIALZE VARIABLES]
                aStatusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef("QuestionnaireEvaluation");

                // Only records that already have a Name are locked, so an unnamed record stays
                // fully editable whatever its status.
                if (!string.IsNullOrEmpty(this.Cntx.GetStrValue(aView.BaseReference, "Name")))
                {
                    var status = Cntx.GetStrValue(aView.BaseReference, "Status", false);

                    // Both sides pass through Tr.TranslateMM before comparing. A record outside
                    // the default status gets every control disabled and then Status re-enabled,
                    // so a status change is the only edit left.
                    if (aStatusDef != null && Tr.TranslateMM(status) != Tr.TranslateMM(aStatusDef.DefaultStatus))
                    {
                        aView.EnableAllControls(false);
                        var ctrl = aView.FindControlByProperty("Status");
                        if (ctrl != null)
                            ctrl.Enabled = true;
                    }
                }




                this.questionEvIndicator = this.Cntx.GetRefValue(aView.BaseReference, "RefStr");

                #region Get Object Name

                AlfaReference refObject = Cntx.GetRefValue(aView.BaseReference, "Object");
                IAlfaControl objectNameCtrl = aView.FindControl("ObjectName");

                if (objectNameCtrl != null && !AlfaReference.IsNullOrEmpty(refObject))
                {
                    // The linked object's class name is looked up from its ClassId so its Name can
                    // be read from that class's data set; if no row matches, the class name stays
                    // empty.
                    string sqlClassName = " SELECT CLASSNAME FROM ALFACLASS WHERE CLASSID = " + refObject.ClassId;
                    AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sqlClassName);
                    string aClassName = "";
                    if (ds.Count > 0)
                        aClassName = ds.GetString(0, "CLASSNAME");

                    AlfaSql sqlName = new AlfaSql(aClassName, "Name", "Name");
                    AlfaValue aNameValue = Cntx.GetDataSet(sqlName).GetValueByRowRef(refObject, "Name");

                    objectNameCtrl.Data = (string)aNameValue.Datum;
                }

                #endregion

                #region Get Questionnaire Name

                refObject = Cntx.GetRefValue(aView.BaseReference, "Questionnaire");
                objectNameCtrl = aView.FindControl("QuestionnaireName");

                // Questionnaire names are loaded before the control is checked, so this query runs
                // even when the form has no QuestionnaireName control.
                AlfaSql sqlQuestName = new AlfaSql("Questionary", "Name", "Name");
                AlfaDataSet dsQuest = Cntx.GetDataSet(sqlQuestName);

                if (objectNameCtrl != null)
                {
                    AlfaValue aNameValue = dsQuest.GetValueByRowRef(refObject, "Name");

                    // A translation is sought only when the current culture differs from the
                    // default culture's base culture and is not the invariant culture. Otherwise,
                    // or when no defined translation exists, the stored Name is shown, or null if
                    // no row matches the reference.
                    if (Cntx.ModelSource.CurrentCulture.LCID != Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture
                        && Cntx.ModelSource.CurrentCulture != CultureInfo.InvariantCulture)
                    {
                        AlfaTrValue aTrValue = null;
                        if (aNameValue != null)
                            aTrValue = aNameValue.GetTranslation(Cntx.ModelSource.CurrentCulture.LCID);
                        if (aTrValue != null && aTrValue.Defined())
                            objectNameCtrl.Data = aTrValue.Datum;
                        else
                            objectNameCtrl.Data = (string)aNameValue?.Datum;
                    }
                    else
                        objectNameCtrl.Data = (string)aNameValue?.Datum;
                }


                #endregion


                #endregion
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, Boolean bRes)
        {
            // Nothing is checked when the view is cancelled or already reports an error.
            if (!bRes)
                return;

            if (aView.ErrorState.IsError)
                return;
            try
            {
                var strStatus = Cntx.GetStrValue(aView.BaseReference, "Status", false);

                // The check runs only when a definition exists, a starting status was recorded and
                // the status changed. For example, moving from A to B passes only if
                // GetFromStatuses(B) contains A; otherwise the exception below is caught and set
                // as the view's error.
                if (aStatusDef != null && !string.IsNullOrEmpty(iniStatus) && strStatus != iniStatus)
                {
                    var listAllowedStatus = aStatusDef.GetFromStatuses(strStatus);
                    if (!listAllowedStatus.Contains(iniStatus))
                    {
                        throw (new Exception($"{string.Format(SolTr.Translate("Status transition from {0} to {1} is not allowed."), Tr.TranslateMM(iniStatus), Tr.TranslateMM(strStatus))}"));
                    }
                }

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
        #endregion
    }
}
#pragma warning restore 1591.
