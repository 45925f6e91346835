/*
 * Edits one blockout calendar item and lets a single edit cover a range of days: OnEnterView turns
 * off the view's unique key check and fills the edtEndDate control with the item's date, and
 * OnExitView reads that control back. When the end date is missing, unreadable or equal to the
 * start, the unique key check is run and the item stays a single day; otherwise the item is
 * replaced by one item per day from start to end. Both dates must fall in the year of the item's
 * calendar.
 */
using System;
using System.Globalization;
using QuanoLix;
using QuanoLix.Cryptography;
using ZendeLin;
using AlfaCore;
using ObdaLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BOCLNDR_Item_EditorHandler : AlfaExecutable
    {
        //---------------------------------------------------------------------
        public BOCLNDR_Item_EditorHandler()
        {
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// This method will be called when the view will show calendar.
        /// </summary>
        /// <param name="aView">Interface of the current view</param>
        //---------------------------------------------------------------------
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The key check is switched off here and run explicitly in OnExitView only on the
                // single-day path, because the range path deletes and recreates the items instead.
                aView.CheckUniqueKey = false;
                DateTime sDate = Cntx.GetDateTimeValue(aView.BaseReference, "Date");
                IAlfaControl edtEDate = aView.FindControl("edtEndDate");
                if (edtEDate != null)
                    edtEDate.Data = sDate.ToShortDateString();
            }
            catch (Exception ex)
            {
                //HandleException
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// This method will be called when the view is exiting.
        /// </summary>
        /// <param name="aView">Interface of the current view</param>
        /// <param name="bRes">The result of the OnCancel()</param>
        //---------------------------------------------------------------------
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;
            try
            {
                DateTime sDate = Cntx.GetDateTimeValue(aView.BaseReference, "Date");
                DateTime eDate = DateTime.MinValue;
                AlfaReference calendarRef = Cntx.GetRefValue(aView.BaseReference, "Calendar");
                AlfaInstance calInst = Cntx.GetInstance(calendarRef);
                // Without a readable calendar no date checks run and the edit is accepted as it
                // is.
                if (calInst == null)
                    return;
                int year = Cntx.GetIntValue(calInst, "Year");
                // One message serves both the start-date and the end-date check.
                string msg = string.Format(SolTr.Translate("The start date/end date must be in the year {0}."), year);
                if (sDate.Year != year)
                    throw new AlfaSolutionException(msg);
                IAlfaControl edtEDate = aView.FindControl("edtEndDate");
                if (edtEDate == null)
                {
                    (aView as AlfaView).OnCheckUniqueKey();
                    return;
                }
                string eDateStr = edtEDate.Data;
                // An empty or unparseable end date, or one equal to the start, is treated as a
                // single-day item and only the unique key check runs.
                if (string.IsNullOrEmpty(eDateStr) || !DateTime.TryParse(eDateStr, out eDate) || sDate == eDate)
                {
                    (aView as AlfaView).OnCheckUniqueKey();
                    return;
                }
                if (eDate.Year != year)
                    throw new AlfaSolutionException(msg);
                // Reversed dates are swapped, so an end before the start still yields a valid
                // range; start on the 5th and end on the 3rd gives the range from the 3rd to the
                // 5th.
                if (eDate < sDate)
                {
                    DateTime d = sDate;
                    sDate = eDate;
                    eDate = d;
                }
                AlfaInstance inst = Cntx.GetInstance(aView.BaseReference);
                string name = Cntx.GetStrValue(inst, "Name");
                string hint = Cntx.GetStrValue(inst, "Hint");
                // Items of this calendar in the inclusive date range are queued for deletion at
                // transaction end and the edited item is deleted, so each day in the range is left
                // with exactly the item created below.
                string sql = "DELETE FROM {0} WHERE CALENDAR = '{1}' AND A_DATE >= {2} AND A_DATE <= {3}";
                AlfaDbDriverType driver = Cntx.ModelSource.DB.DriverType;
                AlfaNativeSql deleteSql = new AlfaNativeSql(String.Format(sql, new object[]{ inst.Class.DBTableName, calendarRef,
                    AlfaSql.GetDateSql(sDate, driver), AlfaSql.GetDateSql(eDate, driver)}));
                deleteSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
                Cntx.ModelSource.ExecuteCommandSql(deleteSql);
                Cntx.DeleteInstance(inst.Reference);
                // The loop includes both ends: a range from the 1st to the 3rd creates three
                // items, each with the edited item's name and hint.
                for (; sDate <= eDate; sDate = sDate.AddDays(1))
                {
                    AlfaInstance aInst = Cntx.CreateInstance("BlockoutCalendarItem");
                    aInst.PutValue("Calendar", calendarRef);
                    aInst.PutValue("Name", name);
                    aInst.PutValue("Hint", hint);
                    aInst.PutValue("Date", sDate);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        //---------------------------------------------------------------------
    }
}
