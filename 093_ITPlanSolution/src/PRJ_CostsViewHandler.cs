/*
 * Keeps a pair of year bounds, StartPoint and EndPoint, as year strings in the view's context
 * object and feeds two year pickers from them. On entering the view, CheckYears normalises the
 * stored bounds first; unless it reports a bad value, the bounds are then seeded from the base
 * project's StartDate and EndDate and checked again. The update button reruns the same check. Each
 * picker gets a fresh list of twenty years around the current year, with its stored bound
 * preselected. The handlers record exceptions in the view's error state with AppError.Error rather
 * than throwing them.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Linq;

//---------------------------------------------------------------------------------
// Costs 
//---------------------------------------------------------------------------------
namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class PRJ_CostsViewHandler : Currency_ViewHandler
    {
        //------------------------------------------------------------------------------
        // Enter View
        //------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference   proj = aView.BaseReference;

                // CheckYears returns true when a stored bound was not a number; it has already
                // replaced that bound with a default, and the project dates are then not applied.
                if (CheckYears(aView))
                {
                    return;
                }

                DateTime    startDate = Cntx.GetDateTimeValue(proj, "StartDate");
                DateTime    endDate = Cntx.GetDateTimeValue(proj, "EndDate");

                // A date equal to DateTime.MinValue counts as unset, which leaves the bound from
                // the first check in place.
                if (startDate != DateTime.MinValue)
                {
                    Cntx.PutValue(aView.ContextReference, "StartPoint", startDate.Year.ToString());
                }

                if (endDate != DateTime.MinValue)
                {
                    Cntx.PutValue(aView.ContextReference, "EndPoint", endDate.Year.ToString());
                }

                // Both bounds already hold values at this point, so this pass mainly raises
                // EndPoint to StartPoint when the project's start year is later than the stored
                // end year.
                CheckYears(aView); // this will make sure that Start Point is smaller then End Point
            }
            catch (Exception aExc)
            {
                aView.ErrorState.Set(aExc, AppError.Error);
            }
        }

        //------------------------------------------------------------------------------
        // Get Start Years
        //------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetStartYears(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string  selPoint = Cntx.GetStrValue(aView.ContextReference, "StartPoint");

                aCtrl.DataSet = CreateYearsDataSet(selPoint);
            }
            catch (Exception aExc)
            {
                aView.ErrorState.Set(aExc, AppError.Error);
            }
        }

        //------------------------------------------------------------------------------
        // Get End Years
        //------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetEndYears(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string  selPoint = Cntx.GetStrValue(aView.ContextReference, "EndPoint");

                aCtrl.DataSet = CreateYearsDataSet(selPoint);
            }
            catch (Exception aExc)
            {
                aView.ErrorState.Set(aExc, AppError.Error);
            }
        }

        //-------------------------------------------------------------------------------
        // Update On Button Click
        //-------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnUpdate(IAlfaView aView, IAlfaControl aBtn)
        {
            try
            {
                // The returned error flag is not used here; the call matters because it rewrites
                // both bounds as a consistent pair.
                CheckYears(aView);
            }
            catch (Exception aExc)
            {
                aView.ErrorState.Set(aExc, AppError.Error);
            }
        }
        
        //-------------------------------------------------------------------------------
        // Create Years Data Set
        //-------------------------------------------------------------------------------
        private AlfaDataSet CreateYearsDataSet(string aSelPoint)
        {
            // The rows are one leading blank row followed by twenty years starting ten years
            // before today, so with current year Y they run from Y-10 to Y+9.
            DateTime    dt = DateTime.Today.AddYears(-10);
            AlfaDataSet ds = Cntx.CreateDataSet("", "");

            ds.AddColumn("Year", AlfaValueType.String, false);
            ds.AddEmptyRow();

            for (int i = 0; i < 20; i++)
            {
                AlfaDataSetRow  row = ds.AddEmptyRow();
                string          yy = dt.Year.ToString();

                row.Values[0].Set(yy);

                if (yy == aSelPoint)
                {
                    // Count - 1 is the row just added, because the blank first row shifts every
                    // year row one place from the loop index; a stored year outside the range
                    // selects nothing.
                    ds.Select(ds.Count - 1, true);
                }

                dt = dt.AddYears(1);
            }
            return ds;
        }

        //------------------------------------------------------------------------------
        // Check and put correct values in Context Object
        //------------------------------------------------------------------------------
        private bool CheckYears(IAlfaView aView)
        {
            // int.MinValue marks a bound that is empty or not a number, and gaps are then filled
            // and the order enforced: both missing gives this year and the next, only EndPoint N
            // gives StartPoint N-1, only StartPoint N gives EndPoint N+1, and StartPoint 7 with
            // EndPoint 5 raises EndPoint to 7.
            bool    anError = false;
            int     startPoint = int.MinValue;
            int     endPoint = int.MinValue;
            string  txt = Cntx.GetStrValue(aView.ContextReference, "StartPoint");

            if (txt != "")
            {
                try
                {
                    startPoint = int.Parse(txt);
                }
                catch
                {
                    anError = true;
                }
            }

            txt = Cntx.GetStrValue(aView.ContextReference, "EndPoint");

            if (txt != "")
            {
                try
                {
                    endPoint = int.Parse(txt);
                }
                catch
                {
                    anError = true;
                }
            }

            if (startPoint == int.MinValue)
            {
                if (endPoint == int.MinValue)
                {
                    startPoint = DateTime.Today.Year; // if Start Point has no value == this Year
                }
                else
                {
                    startPoint = endPoint - 1; // else its "EndPoint" - 1year
                }
            }

            if (endPoint == int.MinValue)
            {
                endPoint = startPoint + 1;
            }

            if (endPoint < startPoint)
            {
                endPoint = startPoint;
            }

            // Both bounds are written back every time, so the year pickers find the normalised
            // text.
            Cntx.PutValue(aView.ContextReference, "StartPoint", startPoint.ToString());
            Cntx.PutValue(aView.ContextReference, "EndPoint", endPoint.ToString());

            return anError;
        }
    } // PRJ_CostsViewHandler
} // ITPlanSolution
