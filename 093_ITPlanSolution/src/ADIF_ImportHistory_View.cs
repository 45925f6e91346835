/*
 * Shows the current user's import jobs as a grid and lets the user clear that history. OnGetData
 * reads the import job table for rows under the current user name, newest upload first, colours
 * the status cell of each row and defines the visible columns. OnExecuteAction answers
 * "ClearHistory" by deleting rows from the same table with the same user filter, so clearing
 * removes exactly what the grid lists.
 */
using AlfaCore;
using PrideRen;
using System;
using System.Drawing;
using System.Threading;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ADIF_ImportHistory_View : AlfaExecutable
    {
        #region //// ADIF_ImportHistory_View ///////////////////
        #region OnEnterView
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
        }
        #endregion

        #region OnGetData
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                string jobStatusTable = ADIF_StandardImportManager.ImportJobTable;
                // The user name is escaped with AlfaSql.GetSqlString and placed inside an N''
                // Unicode literal. Sorting by UPLOADTIME DESC puts the latest upload first.
                string sql = string.Format("SELECT * FROM {0} WHERE USERNAME = N'{1}' ORDER BY UPLOADTIME DESC", jobStatusTable, AlfaSql.GetSqlString(Cntx.GetCurrentUserName()));

                AlfaDataSet aSet = Cntx.ModelSource.GetDataSetSql(sql);

                // The column index is looked up once and reused for every row. Only the exact,
                // case-sensitive values PENDING, ERROR and SUCCESS get colours (yellow, red,
                // green); any other status keeps the default look.
                int index = aSet.GetColIndex("JOBSTATUS");
                for (int i = 0; i < aSet.Count; i++)
                {
                    string val = aSet.GetString(i, "JOBSTATUS");
                    if (val == "PENDING")
                    {
                        aSet.CreateCellInfo(i, index, Color.Black, Color.Yellow);
                    }
                    else if (val == "ERROR")
                    {
                        aSet.CreateCellInfo(i, index, Color.White, Color.Red);
                    }
                    else if (val == "SUCCESS")
                    {
                        aSet.CreateCellInfo(i, index, Color.White, Color.Green);
                    }
                }

                // Only these six columns receive captions. Both time columns are formatted with
                // the full date and time pattern of the current thread's culture.
                aSet.Info = new AlfaDataSetInfo();
                aSet.Info.CreateColInfo(SolTr.Translate("Upload Time"), aSet.GetColIndex("UPLOADTIME")).ValueFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                aSet.Info.CreateColInfo(SolTr.Translate("File Name"), aSet.GetColIndex("FILENAME"));
                aSet.Info.CreateColInfo(SolTr.Translate("Comments"), aSet.GetColIndex("A_COMMENT"));
                aSet.Info.CreateColInfo(SolTr.Translate("Job Status"), aSet.GetColIndex("JOBSTATUS"));
                aSet.Info.CreateColInfo(SolTr.Translate("Error"), aSet.GetColIndex("MESSAGE"));
                aSet.Info.CreateColInfo(SolTr.Translate("Executed"), aSet.GetColIndex("RUNTIME")).ValueFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FullDateTimePattern;

                anObject.DataSet = aSet;
            }
            catch (Exception ex)
            {
                anObject.CaptionBarException = ex;
            }
        }
        #endregion

        #region OnExecuteAction
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Any other action name is ignored.
                if (anInfo.Name == "ClearHistory")
                {
                    string jobStatusTable = ADIF_StandardImportManager.ImportJobTable;
                    string sql = string.Format("DELETE FROM {0} WHERE USERNAME = N'{1}'", jobStatusTable, AlfaSql.GetSqlString(Cntx.GetCurrentUserName()));

                    Cntx.ModelSource.ExecuteNativeSqlDirect(sql, true);
                }
            }
            catch (Exception ex)
            {
                anObject.CaptionBarException = ex;
            }
        }
        #endregion
        #endregion
    }
}
