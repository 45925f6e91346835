/*
 * Supplies a view's default year and level, fills the year, level and time-period lists, and
 * redirects a goal's profile display and editing to its evaluation for the selected period.
 * OnEnterView seeds Year and Level in the view context, and OnGetYears and OnGetLevels read them
 * back to preselect a list row. GetFilters reads the begin and end dates from the selected row of
 * the PeriodFilter control and also stores them in the context as FilterBegin and FilterEnd.
 * OnGetProfileData and OnBeforeEdit call GetFilters first and then look up the goal evaluation for
 * that date range.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using ZendeLin;
using Syncfusion.XlsIO;
using System.Text;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class VM_Common_ViewHandler : ObjectProfileHandler_30
    {
        public VM_Common_ViewHandler() : base()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Int32.MinValue marks a missing context value here. A view opened without a Year
                // gets the current year, and one without a Level gets 1. Both are written back so
                // that later handlers in this class find them set.
                int year = Cntx.GetIntValue(aView.ContextReference, "Year");
                if (year == Int32.MinValue)
                    year = System.DateTime.Today.Year;
                Cntx.PutValue(aView.ContextReference, "Year", year);
                
                int level = Cntx.GetIntValue(aView.ContextReference, "Level");
                if (level == Int32.MinValue)
                    level = 1;
                Cntx.PutValue(aView.ContextReference, "Level", level);
            }
            catch (Exception ex)
            {
                // Any failure is recorded on the view's error state with the Cancelled code rather
                // than thrown to the caller.
                aView.ErrorState.Set(ex, AppError.Cancelled);
            }
        }

        /// <summary>
        /// Returns the list of years to be used in evaluation
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                int currentYear = Cntx.GetIntValue(aView.ContextReference, "Year");
                if (currentYear == Int32.MinValue)
                    currentYear = System.DateTime.Today.Year;

                // The list starts YearGap years before today and covers YearGap*2 years, after one
                // leading empty row. With a YearGap of 2 and today in year Y, the rows are empty,
                // Y-2, Y-1, Y, Y+1.
                DateTime dTmp = System.DateTime.Today.AddYears(-ValueManager30.YearGap);
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("Year", AlfaValueType.String, false);
                ds.AddEmptyRow();
                int i, cnt = ValueManager30.YearGap*2;
                for (i = 0; i < cnt; i++)
                {
                    AlfaDataSetRow r = ds.AddEmptyRow();
                    r.Values[0].Set(dTmp.Year.ToString());
                    // Because of the leading empty row, the row just added sits at Count-1 rather
                    // than at i, so that index is the one selected. A context year outside the
                    // range selects nothing.
                    if (dTmp.Year == currentYear)
                        ds.Select(ds.Count-1, true);
                    dTmp = dTmp.AddYears(1);
                }

                aCtrl.DataSet = ds;
                aCtrl.Data = currentYear.ToString();
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Cancelled);
            }
        }

        public static void GetFilters(IAlfaContext aCntx, IAlfaView aView, ref System.DateTime filterBegin, ref System.DateTime filterEnd)
        {
            // Only a missing control, dataset or selection throws. A selected index outside the
            // dataset, or a Tag array whose length is not two, returns without touching the dates,
            // so callers keep the defaults they passed in. A Tag of another type fails at the
            // cast.
            IAlfaControl PeriodFilter = aView.FindControl("PeriodFilter");
            if ((PeriodFilter != null) && (PeriodFilter.DataSet != null) && (PeriodFilter.DataSet.SelectedIndexes.Count > 0))
            {
                int nPos = PeriodFilter.DataSet.SelectedIndexes[0];
                if ((nPos >= 0) && (nPos < PeriodFilter.DataSet.Count))
                {
                    System.DateTime[] values = (System.DateTime[])PeriodFilter.DataSet[nPos].Tag;
                    if (values.Length == 2)
                    {
                        filterBegin = values[0];
                        filterEnd   = values[1];
                        // Storing the range in the context lets other handlers read it later; the
                        // detail report handlers read FilterBegin as their reference date.
                        aCntx.PutValue(aView.ContextReference, "FilterBegin", filterBegin);
                        aCntx.PutValue(aView.ContextReference, "FilterEnd", filterEnd);
                    }
                }
                return;
            }
            throw new AlfaSolutionException(SolTr.Translate("You must define the filter for the time scale in order to display results."));
        }

        /// <summary>
        /// Method for context specific dataset generation for TimePeriodFilter ctrl
        /// (Periods will be set in Year, Quarter, Month, Week, Day periodicity along with years which contain goal itself)
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetTimePeriodDataSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Only a view based on a Goal gets a dataset; for other classes the control's
                // DataSet is left as it was. The period list is built for the goal's own year as
                // both first and last year, with today as the reference date.
                if (Cntx.GetClassName(aView.BaseReference) == "Goal")
                {
                    AlfaDataSet goaldt = Cntx.GetDataSet(aView.BaseReference, "Year,EvaluationPeriodicity", "");
                    if (goaldt.Count == 0)
                        throw new AlfaSolutionException(SolTr.Translate("The goal has not been found."));
                    TimePeriodicity periodicity = ValueManager30.ParsePeriodicity(goaldt.GetString(0, "EvaluationPeriodicity"));
                    int yr = goaldt.GetInt(0, "Year");
                    DateTime dt = System.DateTime.Today;
                    aCtrl.DataSet = ValueManager30.CreatePeriodDataSet(Cntx, periodicity, dt, yr, yr, true);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Cancelled);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetProfileData(AlfaPresentationProfile anObject)
        {
            DateTime filterBegin = System.DateTime.Now.Date, filterEnd = System.DateTime.Now.Date;
            try
            {
                // If no filter is selected, GetFilters throws and this method returns without
                // loading profile data and without setting an error state.
                GetFilters(Cntx, anObject.View, ref filterBegin, ref filterEnd);
            }
            catch
            {
                return;
            }
            AlfaReference profileBaseRef = anObject.BaseReference;
            // The base handler loads data for the object's base reference. That reference is
            // therefore pointed at the goal evaluation for the filter range during the call, then
            // set back to the original goal reference.
            anObject.SetBaseReference(ValueManager30.GetGoalEvalution(Cntx, profileBaseRef, filterBegin, filterEnd));
            base.OnGetProfileData(anObject);
            anObject.SetBaseReference(profileBaseRef);
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                DateTime filterBegin = System.DateTime.Now, filterEnd = System.DateTime.Now;
                GetFilters(Cntx, anObject.View, ref filterBegin, ref filterEnd);
                AlfaReference origBase = anInfo.Reference;
                // Editing is redirected to the goal evaluation for the filter range. If none
                // exists, one is created, and the edit then opens in the GoalEvaluation view.
                anInfo.Reference = ValueManager30.GetGoalEvalution(Cntx, origBase, filterBegin, filterEnd);
                if (anInfo.Reference.IsEmpty)
                    anInfo.Reference = ValueManager30.CreateGoalEvaluation(Cntx, origBase, filterBegin, filterEnd);
                anInfo.View = "GoalEvaluation";
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Cancelled);
            }
        }


        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetLevels(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Levels 1 to 9 are offered, and level i sits at index i-1 because this list has
                // no leading empty row. A context Level outside 1..9, including the Int32.MinValue
                // missing marker, selects nothing.
                int currentLevel = Cntx.GetIntValue(aView.ContextReference, "Level");
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("Level", AlfaValueType.String, false);
                for (int i = 1; i < 10; i++)
                {
                    AlfaDataSetRow r = ds.AddEmptyRow();
                    r.Values[0].Set(i.ToString());
                    if (i == currentLevel)
                        ds.Select(i-1, true);
                }
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Cancelled);
            }
        }

    }
}
