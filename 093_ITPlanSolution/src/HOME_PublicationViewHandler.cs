/*
 * Supplies a date-search-mode drop-down with three fixed modes shown by translated captions. A
 * blank first row comes before them, and the mode stored in the context's DateSrchMode is
 * preselected.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for HOME_PublicationViewHandler.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class HOME_PublicationViewHandler : AlfaExecutable
	{
        private const string iDocumentClassName = "ALFA_IDOCUMENT";


		public HOME_PublicationViewHandler()
		{
		}

        #region Lists

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public  void OnGetDateSrchMode(IAlfaView aView, IAlfaControl aCtrl)
        {
            // values holds the untranslated keys that are stored and compared. mndConcepts holds
            // the matching captions in the same order, so the two arrays must stay aligned.
            AlfaStrArray values = new AlfaStrArray(3);
            AlfaStrArray mndConcepts = new AlfaStrArray(3);
            values.Add("Exact Creation Date");
            values.Add("Creation Date Before");
            values.Add("Creation Date After");

            mndConcepts.Add(SolTr.Translate("Exact Creation Date"));
            mndConcepts.Add(SolTr.Translate("Creation Date Before"));
            mndConcepts.Add(SolTr.Translate("Creation Date After"));

            try
            {
                AlfaDataSet ds = Cntx.CreateStringDataSet(values, false, false, false);
                CommonUtil.TranslateStringDataSet(ds, mndConcepts);
                // The blank row at 0 shifts each mode down by one, which is why the selection uses
                // index + 1. For example, "Creation Date Before" has IndexOf 1 and selects row 2.
                ds.InsertRow(0);

                string selected = Cntx.GetStrValue(aView.ContextReference, "DateSrchMode");
                int index = values.IndexOf(selected);
                // An empty or unknown stored value gives -1 and leaves nothing selected.
                if (index != -1)
                {
                    ds.Select(index + 1, true);
                }
                aCtrl.DataSet = ds;
            }
            catch (Exception anExc)
            {
                aView.ErrorState.Set(anExc, AppError.Error);
            }
        }
        #endregion
    }
}
