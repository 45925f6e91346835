/*
 * Fills a choice control with three creation-date search modes, shown with translated labels, and
 * preselects the mode stored in the view context as DateSrchMode. Errors are recorded on the
 * view's error state instead of being thrown.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ADMIN_PublicationViewHandöer : AlfaExecutable
    {
        private const string iDocumentClassName = "ALFA_IDOCUMENT";

        public ADMIN_PublicationViewHandöer()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetDateSrchMode(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaStrArray modeNames = new AlfaStrArray(3);
            AlfaStrArray modeTrNames = new AlfaStrArray(3);
            modeNames.Add("Exact Creation Date");
            modeNames.Add("Creation Date Before");
            modeNames.Add("Creation Date After");

            // modeTrNames runs parallel to modeNames: the label at each index belongs to the
            // stored English value at the same index.
            modeTrNames.Add(SolTr.Translate("Exact Creation Date"));
            modeTrNames.Add(SolTr.Translate("Creation Date Before"));
            modeTrNames.Add(SolTr.Translate("Creation Date After"));
            try
            {
                AlfaDataSet ds = Cntx.CreateStringDataSet(modeNames, false, false, false);
                CommonUtil.TranslateStringDataSet(ds, modeTrNames);
                ds.InsertRow(0);

                string value = Cntx.GetStrValue(aView.ContextReference, "DateSrchMode");
                // The leading blank row shifts every option down by one, so a stored Creation Date
                // Before (index 1 in modeNames) selects row 2, while an unknown or empty value
                // selects nothing.
                int index = modeNames.IndexOf(value);
                if (index != -1)
                    ds.Select(index + 1, true);

                aCtrl.DataSet = ds;

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

    }
} //namespace
