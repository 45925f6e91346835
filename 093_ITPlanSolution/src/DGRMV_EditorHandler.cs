/*
 * Supplies the data for two list controls of a diagram editor view and finishes the view on exit.
 * OnGetColorRules and OnGetDiagramViewTypes each build a data set, preselect what the view's base
 * reference already holds, and hand it to the control. OnExitView passes the view to
 * ReadColorRuleDataSet only after a normal exit. Failures in all three are caught and recorded in
 * the view's error state rather than thrown.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{

    /// <summary>
    /// Handler для DGRMV_VIEW
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class DGRMV_EditorHandler : ITMAP_VIEW_EditorHandler
    {

        #region ---------- Events Handling ----------

        /// <summary>
        /// Метод, который вызывается при входе в представление
        /// </summary>
        /// <param name="aView">Объект-представление</param>
        public override void OnEnterView(IAlfaView aView)
        {
        }




        /// <summary>
        /// Метод, который заполняет список правил раскраски
        /// </summary>
        /// <param name="aView">Объект-представление</param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public override void OnGetColorRules(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet res = ColorRuleManager.GetColorRulesDataSetForEditor(Cntx);

                // The ColorRules reference array on the base reference decides which rows of the
                // full rule list start out selected.
                AlfaRefArray ra = Cntx.GetRefArrayValue(aView.BaseReference, "ColorRules");
                res.Select(ra, true);

                aCtrl.DataSet = res;
            }
            catch (Exception e)
            {
                // The exception is not rethrown, so the control is left without the new data set
                // and the error is reported through the view.
                aView.ErrorState.Set(e, AppError.Error);
            }
        }


        /// <summary>
        /// Метод, который заполняет список типов представления диаграммы
        /// </summary>
        /// <param name="aView">Объект-представление</param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetDiagramViewTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Item lists of both enums are joined into one comma string. Either enum may be
                // missing, and the comma is added only when the first part is non-empty, so the
                // join itself makes no leading empty entry. Example: items A,B and B,C give
                // A,B,B,C.
                string s = "";
                AlfaEnum en = Cntx.ModelSource.EnumManager.FindEnum("DiagramViewType");
                if (en != null)
                {
                    s = en.Items.ToCommaString();
                }
                en = Cntx.ModelSource.EnumManager.FindEnum("CustomDiagramViewType");
                if (en != null)
                {
                    if (s != "")
                    {
                        s += ",";
                    }
                    s += en.Items.ToCommaString();
                }

                AlfaStrArray types = new AlfaStrArray(s, ',');
                // Continuing the example, A,B,B,C becomes A,B,C; empty entries are then dropped,
                // so when both enums are missing the list is empty.
                types.RemoveDuplications();
                types.RemoveAllEmptyLines();

                AlfaDataSet res = Cntx.CreateStringDataSet(types, false, false);

                CommonUtil.TranslateMMDataSet(res);
                res.Sort();

                // The view's current Type value is the row that starts out selected.
                string type = Cntx.GetStrValue(aView.BaseReference, "Type");
                res.Select(type, true);

                aCtrl.DataSet = res;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }



        /// <summary>
        /// Метод, который вызывается при выходе из представления
        /// </summary>
        /// <param name="aView">Объект-представление</param>
        /// <param name="bRes">Значение TRUE, если выход нормальный</param>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // On an abnormal exit nothing is read back from the view.
            if (!bRes)
                return;

            try
            {
                ReadColorRuleDataSet(aView);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
        #endregion

    }
}
