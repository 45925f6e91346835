/*
 * Supplies presentation data listing the detail records of one ADIF session, found by matching the
 * session's REFSTR to the presented object's base reference, ordered by scheme name and given
 * translated column captions.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class APP_AlfaAdifSessionDetail_ViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Holds the result set of the latest call; every call replaces it.
        /// </summary>
        AlfaDataSet ds;

        public APP_AlfaAdifSessionDetail_ViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetSessionDetails(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Single quotes in the reference text are doubled so it stays a single SQL string
                // literal.
                AlfaNativeSql sqlObj = new AlfaNativeSql(
                    "select D.SCHEME_NAME, D.DETAIL_ID " +
                    "from ALFA_ADIF_SESSION_DETAIL D, ALFA_ADIF_SESSION S " +
                    " WHERE S.SESSION_ID = D.SESSION_ID " +
                    " AND S.REFSTR = '" + anObject.BaseReference.ToString().Replace("'", "''") + "' " +
                    "ORDER BY D.SCHEME_NAME");

                ds = Cntx.ModelSource.GetDataSetSql(sqlObj);

                ds.Info = new AlfaDataSetInfo();
                // Columns are looked up by name in the result, so their position in the select
                // list does not matter.
                ds.Info.CreateColInfo(
                    SolTr.Translate("ADIF Scheme Name"),
                    ds.Columns.IndexOf("SCHEME_NAME"),
                    20,
                    true);
                ds.Info.CreateColInfo(
                    SolTr.Translate("Detail Record ID"),
                    ds.Columns.IndexOf("DETAIL_ID"),
                    20,
                    true);

                anObject.DataSet = ds;

            }
            catch (Exception aErr)
            {
                anObject.ErrorState.Set(aErr, AppError.Error);
            }
        }
    }
} // namespace
