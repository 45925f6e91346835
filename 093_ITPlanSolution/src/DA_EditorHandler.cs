/*
 * Serves an editor view for a data action, with two dataset providers and a check on leaving. The
 * first fills a combo with the items of the "DataActionType" enum, and the second fills one with
 * the model's event templates. Each provider pre-selects the row that matches the value already
 * stored on the edited instance. The second provider also switches between template selection and
 * the query-definition field, based on the action type chosen. On a confirmed exit, the two query
 * fields are checked for DDL statements.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataActionRules;
using AlfaCore.Events;
using PrideRen;
using System;
using System.Data;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class DA_EditorHandler : AlfaExecutable
    {
        #region Event handlers

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // no code
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetActionTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                var actionTypeValue = Cntx.GetStrValue(aView.BaseReference, "ActionType");
                var actionTypes = Cntx.ModelSource.EnumManager.FindEnum("DataActionType");
                AlfaDataSet dataSet = new AlfaDataSet();
                dataSet.AddColumn("Name", AlfaValueType.String, true);
                for (int i = 0; i < actionTypes.Items.Count; i++)
                {
                    AlfaEnumItem actionType = actionTypes.Items[i];
                    var row = dataSet.AddEmptyRow();
                    row[0].Set(actionType.NativeValue).TranslatedDatum = Tr.TranslateMM(actionType.Caption);

                    // Matching uses the native value, not the caption, so the stored ActionType
                    // still finds its row whatever language the captions use.
                    if(actionType.NativeValue.Equals(actionTypeValue) == true) { row.IsSelected = true; }
                }
                dataSet.Sort();
                aCtrl.DataSet = dataSet;
            }
            catch (Exception err)
            {
                // Any failure is reported to the view's error state and is not rethrown, so the
                // control keeps its previous dataset.
                aView.ErrorState.Set(err, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetEventTemplates(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Returning while no action type is chosen leaves the template control without a
                // new dataset and leaves both fields' enabled state unchanged.
                var aType = aView.FindControl("cmbActionType").Data;
                if (string.IsNullOrEmpty(aType))
                    return;

                var cmbET = aView.FindControl("cmbEventTemplate");
                var iqQueryDef = aView.FindControl("mQueryDef");
                // Only one of the two inputs is editable. A SQLQuery action uses the query
                // definition, and every other type uses an event template.
                if(aType.Equals(DataActionType.SQLQuery.ToString()) == true)
                {
                    cmbET.Enabled = false;
                    iqQueryDef.Enabled = true;
                }
                else
                {
                    cmbET.Enabled = true;
                    iqQueryDef.Enabled = false;
                }


                var etValue = Cntx.GetStrValue(aView.BaseReference, "EventTemplate");
                AEMF_EventTemplateArray eventTemplates = Cntx.ModelSource.EventManager.EventTemplates;
                // An empty template list triggers one reload from the database. If the list is
                // still empty, the combo simply gets an empty dataset.
                if (eventTemplates.Count == 0)
                {
                    Cntx.ModelSource.EventManager.ReadFromDatabase();
                    eventTemplates = Cntx.ModelSource.EventManager.EventTemplates;
                }
                AlfaDataSet dataSet = new AlfaDataSet();
                dataSet.AddColumn("Name", AlfaValueType.String, true);
                for (int i = 0; i < eventTemplates.Count; i++)
                {
                    AEMF_EventTemplate eventTemplate = eventTemplates[i];
                    var row = dataSet.AddEmptyRow();
                    row[0].Set(eventTemplate.Name);

                    if (eventTemplate.Name.Equals(etValue) == true) { row.IsSelected = true; }
                }
                dataSet.Sort();
                aCtrl.DataSet = dataSet;
            }
            catch (Exception err)
            {
                aView.ErrorState.Set(err, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // A false bRes means the view was left without confirming, so nothing is checked.
            if (bRes == false)
                return;
            try
            {
                var iqQueryDef = aView.FindControl("mQueryDef");
                var qQualifyingQuery = aView.FindControl("mQualifyingQuery");
                // Throwing here sends the message to the view's error state. The qualifying query
                // is checked only when the query definition passes.
                if (NativeSqlParser.IsDDLStatement(iqQueryDef.Data))
                    throw new Exception(Tr.Translate("DDL statements are not allowed in Query Definition"));

                if (NativeSqlParser.IsDDLStatement(qQualifyingQuery.Data))
                    throw new Exception(Tr.Translate("DDL statements are not allowed in Qualifying Query"));
            }
            catch (Exception err)
            {
                aView.ErrorState.Set(err, AppError.Error);
            }
        }

        #endregion
    }
}
