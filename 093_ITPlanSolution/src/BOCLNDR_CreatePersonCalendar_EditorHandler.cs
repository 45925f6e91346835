/*
 * Creates a person calendar for a year its owner does not have yet. Entry builds dsYears from ten
 * years back to twenty years ahead, leaves out the owner's existing PersonCalendar years,
 * preselects the current year or else the first free year, and writes that choice to Year.
 * OnGetYears binds a dataset built from dsYears with the stored Year marked, and
 * OnGetEnterpriseCalendars lists the BlockoutCalendar instances for that Year. After the base save
 * on a confirmed exit, the items of the chosen template are copied in.
 */
using System;
using System.Collections;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BOCLNDR_CreatePersonCalendar_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// The free years are computed once on entry and read by OnGetYears.
        /// </summary>
        private AlfaDataSet dsYears;

        public BOCLNDR_CreatePersonCalendar_EditorHandler()
        {
        }

        #region EditorHandler

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            try
            {
                DateTime today = DateTime.Today;
                //current year if it does not exist. The range is from 10 years ago until 20 years from now.
                int minYear = today.Year - 10;
                // The range spans 31 years including the current one; for example, if the owner
                // already has this year and next, the list holds the ten past years and then every
                // year from two years ahead.
                int maxYear = today.Year + 20;

                dsYears = Cntx.CreateDataSet();
                dsYears.AddColumn("Year", AlfaValueType.Integer, false);

                AlfaReference ownerRef = Cntx.GetRefValue(aView.BaseReference, "Owner");
                AlfaSql sql = new AlfaSql("PersonCalendar", "Year", "Year");
                sql.Where = string.Format("Owner = '{0}'", ownerRef);
                AlfaDataSet existYears = Cntx.GetDataSet(sql);

                // Holds the years the owner already has; only the keys are used.
                Hashtable ht = new Hashtable();
                for (int i = 0; i < existYears.Count; ++i)
                {
                    int year = existYears.GetInt(i, "Year");
                    ht[year] = existYears[i];
                }

                bool bSelected = true;
                for (int year = minYear; year <= maxYear; ++year)
                {
                    if (!ht.ContainsKey(year))
                    {
                        AlfaDataSetRow row = dsYears.AddEmptyRow();
                        row.Values[0].Set(year);
                        // The current year is selected only when it is free; bSelected then stops
                        // the fallback below.
                        if (year == today.Year)
                        {
                            row.IsSelected = true;
                            bSelected = false;
                            Cntx.PutValue(aView.BaseReference, "Year", year);
                        }
                    }
                }
                // When the current year is taken, the earliest free year is selected and stored
                // instead.
                if (dsYears.Count > 0 & bSelected)
                {
                    dsYears.Select(0, true);
                    Cntx.PutValue(aView.BaseReference, "Year", dsYears.GetInt(0, "Year"));
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (!AlfaDataSet.IsNullOrEmpty(dsYears))
                {
                    AlfaDataSet ds = Cntx.CreateDataSet();
                    // The bound dataset is filled from dsYears, and the row matching the stored
                    // Year is marked selected.
                    ds.CopyFrom(dsYears);
                    int year = Cntx.GetIntValue(aView.BaseReference, "Year");
                    if (year != Int32.MinValue)
                    {
                        AlfaDataSetRow row = ds.FindRowByValue("Year", new AlfaIntValue(year));
                        if (row != null)
                            row.IsSelected = true;
                    }
                    aCtrl.DataSet = ds;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetEnterpriseCalendars(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                int year = Cntx.GetIntValue(aView.BaseReference, "Year");
                if (year == Int32.MinValue)
                    return;

                AlfaSql sql = new AlfaSql("BlockoutCalendar", "Year,Name,ShortName", "Year");
                // The list depends on the stored Year, and nothing is bound while Year is unset.
                sql.Where = String.Format("Year = {0}", year);
                AlfaDataSet ds = Cntx.GetDataSet(sql);

                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView , Boolean bRes)
        {
            // A cancelled exit does nothing, and it also skips the base handler.
            if (bRes)
            {
                base.OnExitView(aView, bRes);

                if (aView.ErrorState.IsError)
                    return;

                try
                {
                    int year = Cntx.GetIntValue(aView.BaseReference, "Year");
                    AlfaDataSet ds = aView.GetControlDataSet("cmbTemplate");
                    if (!AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        AlfaIntArray indxs = ds.SelectedIndexes;
                        if (indxs.Count != 0)
                        {
                            // The first selected template's calendar items are copied into the
                            // calendar being created.
                            AlfaReference templRef = ds[indxs[0]].Reference;
                            BlockoutCalendarManager manager = new BlockoutCalendarManager(Cntx);
                            manager.CopyCalendarItems(templRef, aView.BaseReference);
                        }
                    }
                }
                catch (Exception exc)
                {
                    aView.ErrorState.Set(exc, AppError.Error);
                }
            }
        }
        #endregion
    }
}
