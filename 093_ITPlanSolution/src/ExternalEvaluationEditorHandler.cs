/*
 * Editor for entering external evaluations of an object. On enter, the caption is built from the
 * referenced Object's class caption, its name and, when the class has a Version property, its
 * version. The evaluation table is filled with indicators from ExternalEvaluationManager, keeping
 * only the evaluation types that UserGroupExternalEvalSettings allows for TmpUserGroup and the
 * object's class. When bRes is true on exit, the table rows are written back under a lock keyed on
 * the edited reference, and LastEvaluationDate is set to today.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    ///<summary>
    ///EditorHandler for the EvaluatinEditor.
    ///<summary>
    ///</summary>

    [AlfaClass("EditorHandler")]
    public class ExternalEvaluationEditorHandler : AlfaExecutable
    {
        //<summary>ExternalEvaluationEditorHandler constructor</summary>
        public ExternalEvaluationEditorHandler()
        {
        }

        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference objRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                AlfaClass objClass = Cntx.ModelSource.FindClassById(objRef.ClassId);
                // If the object's class is not found, the caption is left as it is. Unique-key
                // checking is still switched off below in every case.
                if (objClass != null)
                {
                    // Example: for a class with a Version property the columns become
                    // "Name,Version", and the caption ends with the name and version joined by a
                    // space.
                    string columns = "Name";
                    if (objClass.GetProperty("Version") != null)
                        columns += ",Version";
                    AlfaDataSet objDS = Cntx.GetDataSet(objRef, columns, "");
                    if (objDS.Count > 0)
                    {
                        aView.Caption = SolTr.Translate("Evaluation for") + " " +
                            CommonUtil.GetClassTrCaption(objClass) + " - " +
                            objDS.GetCombinedString(0, columns, " ", true);
                    }
                }
                aView.CheckUniqueKey = false;
            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetEvaluation(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                ((AlfaControl)aCtrl).ClearData();
                AlfaReference objRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                AlfaReference usgRef = Cntx.GetRefValue(aView.BaseReference, "TmpUserGroup");
                string className = Cntx.GetClassName(objRef);
                AlfaSql evalSql = new AlfaSql("UserGroupExternalEvalSettings", "ClassName,EvaluationType", "ClassName");
                // Settings rows match when their UserGroup contains the current user group and
                // their ClassName equals the object's class. With no match the method returns,
                // leaving the control with the data cleared above.
                evalSql.Where = $"(AND UserGroup Contains '{usgRef}' ClassName = '{className}')";
                AlfaDataSet evalDS = Cntx.GetDataSet(evalSql);
                if (evalDS.Count == 0)
                    return;
                AlfaRefArray evalTypes = evalDS.GetColumnRefArray("EvaluationType");

                // Several settings rows can name the same evaluation type, so duplicates are
                // removed before the membership checks below.
                evalTypes.RemoveDuplications();

                ExternalEvaluationManager evalMgr = new ExternalEvaluationManager(Cntx);
                AlfaDataSet ds = evalMgr.CreateIndicatorDataSet(aView.BaseReference, false);

                // Discard the indicators with evaluation types not in the accepted ones
                for (int i = ds.Count - 1; i >= 0; i--)
                {
                    // The loop runs from the last row down, so RemoveAt never shifts a row that
                    // has not yet been visited.
                    AlfaReference evTypeRef = ds.GetReference(i, "EvaluationType");
                    if (!evalTypes.Contains(evTypeRef))
                    {
                        ds.Rows.RemoveAt(i);
                    }
                }

                if (ds == null)
                    return;

                aCtrl.DataSet = ds;
            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                if (!bRes)
                    return;
                IAlfaControl ctrlTable = aView.FindControl("EvaluationTable");
                if (ctrlTable == null)
                    return;
                AlfaDataSet ds = ctrlTable.DataSet;
                if (ds == null || ds.Count == 0)
                    return;
                // The lock string joins EvaluationManager.LockString with the edited reference,
                // which ties it to this one object. It is set before the update is written.
                Cntx.SetTrLock(EvaluationManager.LockString + " " + aView.BaseReference);
                ExternalEvaluationManager evalMgr = new ExternalEvaluationManager(Cntx);
                evalMgr.UpdateEvaluation(aView.BaseReference, ds, true);
                // This line is reached only when UpdateEvaluation did not throw, so the date is
                // stamped only after the update call completes.
                Cntx.PutValue(aView.BaseReference, "LastEvaluationDate", DateTime.Today);
            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }

}
