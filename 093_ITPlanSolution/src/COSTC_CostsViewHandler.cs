/*
 * Drives a costs view in fiscal years. OnEnterView turns the base object's StartDate and EndDate
 * into a fiscal-year range and saves it in iStartYear and iEndYear. It then clamps the StartPoint
 * and EndPoint values in the context into that range and writes them back as text. OnGetStartYears
 * and OnGetEndYears each build a list of the years in that range, with the stored point selected.
 * Both lists read the fields OnEnterView sets, so before it runs they span only the current
 * calendar year.
 */
using System;
using System.Globalization;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class COSTC_CostsViewHandler : Currency_ViewHandler
    {
        /// <summary>
        /// Holds the calendar year until OnEnterView replaces it with a fiscal year.
        /// </summary>
        int iStartYear = DateTime.Today.Year;
        int iEndYear = DateTime.Today.Year;

        public COSTC_CostsViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(PrideRen.IAlfaView aView)
        {
            try
            {
                MonetaryManagerDef mmDef = MonetaryManagerDef.GetDefinition(Cntx);
                DateTime start = Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");
                DateTime end = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");
                // By default the range is the single fiscal year that contains today.
                iStartYear = mmDef.GetFiscalYear(DateTime.Today);
                iEndYear = iStartYear;

                // DateTime.MinValue means the date is not set, so the default is kept; a missing
                // end date makes the range one year long.
                if (start != DateTime.MinValue)
                    iStartYear = mmDef.GetFiscalYear(start);
                if (end != DateTime.MinValue)
                    iEndYear = mmDef.GetFiscalYear(end);
                else
                    iEndYear = iStartYear;

                // Int32.MinValue marks a value that was not parsed.
                int value0 = Int32.MinValue;
                int value1 = Int32.MinValue;

                // A parse failure is ignored; if StartPoint parses but EndPoint does not, value0
                // keeps its number and value1 stays at the marker.
                try
                {
                    value0 = Int32.Parse(Cntx.GetStrValue(aView.ContextReference, "StartPoint"));
                    value1 = Int32.Parse(Cntx.GetStrValue(aView.ContextReference, "EndPoint"));
                }
                catch { }

                // Clamping example for the range 2022–2024: stored "2020" and "2030" become 2022
                // and 2024; stored "2025" and "2023" become 2024 and then 2024, because the end
                // may not come before the start.
                if (value0 == Int32.MinValue || value0 < iStartYear)
                    value0 = iStartYear;
                if (value0 > iEndYear)
                    value0 = iEndYear;
                if (value1 == Int32.MinValue || value1 > iEndYear)
                    value1 = iEndYear;
                if (value1 < value0)
                    value1 = value0;

                // Written back as text, which CreateYearsDataSet later compares as strings.
                Cntx.PutValue(aView.ContextReference, "StartPoint", value0.ToString());
                Cntx.PutValue(aView.ContextReference, "EndPoint", value1.ToString());
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetStartYears(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            try
            {
                // The stored text decides which year row is selected.
                string strValue = Cntx.GetStrValue(aView.ContextReference, "StartPoint");
                aCtrl.DataSet = CreateYearsDataSet(strValue);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetEndYears(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            try
            {
                string strValue = Cntx.GetStrValue(aView.ContextReference, "EndPoint");
                aCtrl.DataSet = CreateYearsDataSet(strValue);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Adds one row per year from iStartYear to iEndYear inclusive, so if the end year is
        /// before the start year the list is empty. Years are formatted with the invariant culture
        /// for the string comparison with aSelPoint.
        /// </summary>
        AlfaDataSet CreateYearsDataSet(string aSelPoint)
        {
            AlfaDataSet ds = Cntx.CreateDataSet("", "");
            ds.AddColumn("Year", AlfaValueType.Unknown, false);

            for (int i = iStartYear; i <= iEndYear; i++)
            {
                AlfaDataSetRow row = ds.AddEmptyRow();
                string strYear = i.ToString(CultureInfo.InvariantCulture);
                row.Values[0].Set(strYear);
                // ds.Count - 1 is the index of the row just added.
                if (strYear == aSelPoint)
                    ds.Select(ds.Count - 1, true);

            }

            return ds;
        }




    }
}
