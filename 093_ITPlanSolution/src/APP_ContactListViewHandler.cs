/*
 * Supplies the ReportType choice with two options, Own Applications and Consumed Applications,
 * stored by their English names and shown translated; it also makes sure the view context holds a
 * report type.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{

    [AlfaClass("ViewHandler")]
    public class APP_ContactListViewHandler : AlfaExecutable
    {
        public APP_ContactListViewHandler()
        {
        }


        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetReportType(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray names = new AlfaStrArray();
                names.Add("Own Applications");
                names.Add("Consumed Applications");

                AlfaStrArray trNames = new AlfaStrArray();
                trNames.Add(SolTr.Translate("Own Applications"));
                trNames.Add(SolTr.Translate("Consumed Applications"));

                aCtrl.DataSet = Cntx.CreateStringDataSet(names, false, false, false);
                // Labels are assigned by row index, so trNames must keep the same order as names.
                for (int i = 0; i < aCtrl.DataSet.Count; i++)
                {
                    aCtrl.DataSet[i][0].TranslatedDatum = trNames[i];
                }
                string selected = Cntx.GetStrValue(aView.ContextReference,
                    "ReportType", false);
                if (selected != "")
                {
                    aCtrl.DataSet.Select(selected, true);
                }
                else
                {
                    // With no stored value the first option is written to the context, so later
                    // reads of ReportType get Own Applications, and row 0 is selected to match.
                    Cntx.PutValue(aView.ContextReference, "ReportType", names[0]);
                    aCtrl.DataSet.Select(0, true);
                }

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }


    }
}
