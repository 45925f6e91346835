/*
 * Adds a Yes/No filter on the DeletionRequested attribute to a person selector. The control
 * handler fills that control once with two rows, tagged 1 for Yes and 2 for No, and selects both.
 * When the search SQL is built, the tags of the selected rows are summed, and only a sum of 1 or 2
 * adds a condition.
 */
using System;
using System.Data;
using AlfaCore;
using ObdaLix;

using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class PersonObjectSelector : StandardObjectSelector
    {
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetDeletionRequested(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The guards make sure the list is only built for the Person class and for the
                // DeletionRequested control. An already filled control is left alone, so the
                // user's choice is not reset.
                if (className != "Person")
                    return;
                if (aCtrl.Name != "DeletionRequested")
                    return;
                if (aCtrl.DataSet != null && aCtrl.DataSet.Count > 0)
                    return;
                // Datenset erstellen Ja/Nein, rührt daher das es keine fixen Werte sind
                AlfaStrArray attrValues = new AlfaStrArray("Yes,No", ",");
                AlfaDataSet ds = Cntx.CreateStringDataSet(attrValues, false, false, false);
                // Namen übersetzen
                CommonUtil.TranslateMMDataSet(ds);
                ds[0][0].TranslatedDatum = SolTr.Translate("Yes");
                ds[1][0].TranslatedDatum = SolTr.Translate("No");
                // Both rows start selected, which gives a sum of 3 and therefore no filter by
                // default.
                ds.Select(0, true);
                ds.Select(1, true);
                ds[0].Tag = 1;
                ds[1].Tag = 2;
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }

        }

        protected override AlfaSql GetSimpleSql(AlfaPresentationObject anObject, string aShowProps)
        {
            AlfaSql sql = base.GetSimpleSql(anObject, aShowProps);

            if (sql.Class != "Person")
                return sql;

            IAlfaControl ctrl = view.FindControlByName("DeletionRequested");
            if (ctrl != null)
            {
                int sum = 0;
                for (int i = 0; i < ctrl.DataSet.Count; i++)
                {
                    if (ctrl.DataSet[i].IsSelected)
                        sum += (int)ctrl.DataSet[i].Tag;
                }
                // Sums: 1 means only Yes, so flagged persons. 2 means only No, so the value is
                // null or '0'. 3 (both) or 0 (none) adds no condition.
                if(sum == 2)
                {
                    if (sql.Where == "")
                    {
                        sql.Where += " (OR DeletionRequested IS NULL DeletionRequested like '0') ";
                    }
                    else
                    {
                        // The "(OR ...)" group is combined with the existing filter inside a
                        // prefix "(AND ...)".
                        sql.Where = "(AND " + " (OR DeletionRequested IS NULL " + " DeletionRequested like '0') " + sql.Where + ")";
                    }
                }
                else if(sum==1)
                {
                    if (sql.Where == "")
                    {
                        sql.Where += " DeletionRequested like '1' ";
                    }
                    else
                    {
                        sql.Where = "(AND DeletionRequested like '1' " + sql.Where + ")";
                    }
                }
            }

            return sql;
        }

    }
}
