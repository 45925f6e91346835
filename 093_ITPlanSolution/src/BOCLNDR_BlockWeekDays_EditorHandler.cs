/*
 * Blocks chosen weekdays in a blockout calendar. Entry prefills the start and end edits with
 * January 1 and December 31 of the calendar's Year, and OnGetDays lists the current culture's day
 * names. On a confirmed exit the checked day indexes, the parsed dates and the required name are
 * passed to BlockoutCalendarManager.BlockoutWeekDays.
 */
using System;
using System.Globalization;
using System.Threading;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class BOCLNDR_BlockWeekDays_EditorHandler : AlfaExecutable
	{
		public BOCLNDR_BlockWeekDays_EditorHandler()
		{
		}
	
		#region EditorHandler

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                int year = Cntx.GetIntValue(aView.BaseReference, "Year");
                // Int32.MinValue marks an unset year, in which case both date fields are left as
                // they are.
                if (year != Int32.MinValue)
                {
                    IAlfaControl ctrl = aView.FindControl("edtStart");
                    if (ctrl != null)
                        ctrl.Data = new DateTime(year, 1, 1).ToString();
                    ctrl = aView.FindControl("edtEnd");
                    if (ctrl != null)
                        ctrl.Data = new DateTime(year, 12, 31).ToString();
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetDays(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = Cntx.CreateDataSet();
                ds.AddColumn("Name", AlfaValueType.String, false);
                CultureInfo ci = Thread.CurrentThread.CurrentCulture;
                // DayNames is Sunday-first, so row i holds the day whose DayOfWeek value is i,
                // from Sunday at 0 to Saturday at 6.
                string[] days = ci.DateTimeFormat.DayNames;

                for (int i = 0; i < days.Length; ++i)
                {
                    ds.AddEmptyRow();
                    ds.PutValue(i, "Name", days[i]);
                }
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }


        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView , Boolean bRes)
        {
            if (!bRes)
                return;

            try
            {
            
                AlfaDataSet ds = aView.GetControlDataSet("clbxDays");
                if (AlfaDataSet.IsNullOrEmpty(ds))
                    return;

                // Collects the indexes of the checked rows; for example, Monday and Friday give
                // [1,5].
                AlfaIntArray indx = new AlfaIntArray();
                for (int i = 0; i < ds.Count; ++i)
                {
                    if (ds[i].IsSelected)
                        indx.Add(i);
                }
                // When no day is checked, nothing is blocked and no name check happens.
                if (indx.Count == 0)
                    return;

                CultureInfo ci = Thread.CurrentThread.CurrentCulture;
                // An empty or unparseable date leaves the value at DateTime.MinValue, because the
                // parse error is swallowed; that value is passed on as it is.
                DateTime start = DateTime.MinValue;
                IAlfaControl ctrl = aView.FindControl("edtStart");
                if (ctrl != null)
                {
                    string sstart = ctrl.Data;
                    if (!String.IsNullOrEmpty(sstart))
                    {
                        try
                        {
                            start = DateTime.Parse(sstart, ci.DateTimeFormat);
                        }
                        catch
                        { }
                    }
                }
                DateTime end = DateTime.MinValue;
                ctrl = aView.FindControl("edtEnd");
                if (ctrl != null)
                {
                    string send = ctrl.Data;
                    if (!String.IsNullOrEmpty(send))
                    {
                        try
                        {
                            end = DateTime.Parse(send, ci.DateTimeFormat);
                        }
                        catch
                        { }
                    }
                }

                // A name is required only when the edtName control exists; without that control
                // the name stays empty.
                string name = "";
                ctrl = aView.FindControl("edtName");
                if (ctrl != null)
                {
                    name = ctrl.Data.Trim();
                    if (String.IsNullOrEmpty(name))
                        throw new AlfaSolutionException(String.Format(SolTr.Translate("{0} must be defined"), ctrl.ControlDef.Caption));
                }

                BlockoutCalendarManager manager = new BlockoutCalendarManager(Cntx);
                manager.BlockoutWeekDays(aView.BaseReference, indx, start, end, name);
                
                
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
		#endregion
	}
}
