/*
 * Builds an editable tree grid of one organisation unit's goals for one year. Each goal is a row,
 * with subrows for its approved indicator templates. CreateDataSet runs on the first OnGetData, or
 * again while resDS is still null. It reads the unit, year and periodicity from the base object
 * and lays out nine columns per period, followed by Template and Name. It fills them from stored
 * evaluations and caches the result in the fields. Each later OnGetData only rebuilds the column
 * and cell info, so the block of the selected period is shown and editable. OnToggleRow expands or
 * collapses a goal row.
 */
using AlfaCore;
using System;

namespace ITPlanSolution
{
    //---------------------------------------------------------------------------
    [AlfaClass("PresentationObjectHandler")]
    public class VM_UpdatePerformance_DataSet : AlfaExecutable
    {
        /// <summary>
        /// One row per time interval of the chosen periodicity; each row's Tag is a DateTime array
        /// whose first element is the interval's start.
        /// </summary>
        AlfaDataSet periods;    // Zeitintervalle
        AlfaDataSet goalDS;     // Ziele der Organisationseinheit
        AlfaDataSet resDS;      // Ergebnistabelle
        /// <summary>
        /// Fixed when the handler is constructed, so every call of this instance uses the same
        /// reference date.
        /// </summary>
        DateTime today = DateTime.Today;    // Render data at "today"
        QuanoLix.AlfaReference orgaUnit = QuanoLix.AlfaReference.Empty; // Organisationseinheit der Analyse
        int iYear = DateTime.Now.Year;
        TimePeriodicity selTakt = TimePeriodicity.None;
        /// <summary>
        /// Both stay -1 until CreateDataSet has added the Template and Name columns.
        /// </summary>
        int tmplColIndex = -1, nameColIndex = -1;

        //-----------------------------------------------------------------------
        public VM_UpdatePerformance_DataSet()
        {
        }
        //-----------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetDataSet(PrideRen.AlfaPresentationDataSet anObject)
        {
            try
            {
                // If the periodicity is None, CreateDataSet returns without building anything.
                // periods and resDS then stay null, the lookup below throws, the catch records the
                // exception, and the next call tries the build again.
                if (resDS == null)
                    CreateDataSet(anObject);

                string strSelPer = Cntx.GetStrValue(anObject.BaseReference, "SelectedPeriod");
                // A stored period name that matches no interval leaves the method before the grid
                // is assigned.
                AlfaDataSetRow periodRow = periods.FindRowByValue("Name", strSelPer);
                if (periodRow == null)
                    return;

                DateTime periodStart = ((DateTime[])periodRow.Tag)[0];
                DateTime refPart = today;
                DateTime varPart = today;
                // refPart and varPart are passed by reference, and refPart is written back as
                // SelectedDate. The returned index chooses the column block that is shown.
                int iPeriodIndex = ValueManager30.FindPeriodOfDatum(periods, ref refPart, ref varPart, periodStart);
                Cntx.PutValue(anObject.BaseReference, "SelectedDate", refPart);

                // The column info is replaced on every call, so only the block for the currently
                // selected period is laid out.
                resDS.Info = new AlfaDataSetInfo();
                resDS.Info.ShowRowNumbers = false;

                AlfaDataSetColInfo ci = resDS.Info.CreateColInfo("", -1);
                ci.CreateColInfo(SolTr.Translate("Name"), nameColIndex, 50, true);

                AlfaDataSetColInfo info = resDS.Info.CreateColInfo(strSelPer, -1, 100);
                int iColCnt = 9;
                // Each period owns nine consecutive columns. For example, with index 2 the block
                // starts at 18: lights at 18 and 19, values at 20 to 22, manual flag at 23,
                // visibility at 24 and description at 25. Offset 8 (26), the evaluation reference,
                // gets no column info.
                int iCurrCol = iPeriodIndex * iColCnt;
                info.CreateColInfo(SolTr.Translate("Current Light"), iCurrCol, 30, false);
                info.CreateColInfo(SolTr.Translate("Forecast Light"), iCurrCol + 1, 30, false);
                info.CreateColInfo(SolTr.Translate("Current Value"), iCurrCol + 2, 20, true);
                info.CreateColInfo(SolTr.Translate("Target Value"), iCurrCol + 3, 20, true);
                info.CreateColInfo(SolTr.Translate("Forecast Value"), iCurrCol + 4, 20, true);
                info.CreateColInfo(SolTr.Translate("Set Traffic Lights Manually"), iCurrCol + 5, 10, false);
                info.CreateColInfo(SolTr.Translate("Visibility"), iCurrCol + 6, 30, false);
                info.CreateColInfo(SolTr.Translate("Description"), iCurrCol + 7, 30, false);

                // dummy enumerations, to ensure that editing can be done
                AlfaDataSet trafficLightsDS = Cntx.CreateDataSet("Name", "");
                // The first entry is an empty value, so a light can be cleared as well as set.
                trafficLightsDS.AddEmptyRow().Values[0].Set(new AlfaStrValue());
                trafficLightsDS.AddEmptyRow().Values[0].Set(new AlfaStrValue("Green", ValueManager30.GetColorTranslation("Green")));
                trafficLightsDS.AddEmptyRow().Values[0].Set(new AlfaStrValue("Yellow", ValueManager30.GetColorTranslation("Yellow")));
                trafficLightsDS.AddEmptyRow().Values[0].Set(new AlfaStrValue("Red", ValueManager30.GetColorTranslation("Red")));

                AlfaDataSet visDS = Cntx.CreateDataSet("Name", "");
                visDS.AddRow("");
                visDS.AddRow("Public");
                visDS.AddRow("Private");

                // set editable columns
                for (int i = 0; i < resDS.Count; i++)
                {
                    // Goal rows get choice lists only for the two lights and visibility; their
                    // value columns stay without cell info.
                    AlfaDataSetRow row = resDS[i];
                    resDS.CreateCellInfo(i, iCurrCol, trafficLightsDS);
                    resDS.CreateCellInfo(i, iCurrCol + 1, trafficLightsDS);
                    resDS.CreateCellInfo(i, iCurrCol + 6, visDS);
                    if (row.Rows != null)
                    {
                        // Subrows
                        for (int j = 0; j < row.Rows.Count; j++)
                        {
                            AlfaDataSetRow srow = row.Rows[j];
                            // A fresh row info on every call drops the cell settings made for a
                            // previously selected period.
                            srow.RowInfo = new AlfaDataSetRowInfo();
                            srow.CreateCellInfo(iCurrCol, trafficLightsDS);
                            srow.CreateCellInfo(iCurrCol + 1, trafficLightsDS);
                            srow.CreateCellInfo(iCurrCol + 2, false);
                            srow.CreateCellInfo(iCurrCol + 3, false);
                            srow.CreateCellInfo(iCurrCol + 4, false);
                            srow.CreateCellInfo(iCurrCol + 5, true);
                            srow.CreateCellInfo(iCurrCol + 6, true);
                            srow.CreateCellInfo(iCurrCol + 7, true);
                        }
                    }
                }

                ((PrideRen.PageableDataSetBasedPO)anObject).DataSet = resDS;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }
        //-----------------------------------------------------------------------

        private void CreateDataSet(PrideRen.AlfaPresentationDataSet anObject)
        {
            // Unit, year and periodicity are read once here and kept in fields, so later changes
            // to them on the base object are not picked up by this handler instance.
            orgaUnit = Cntx.GetRefValue(anObject.BaseReference, "OrgaUnit");
            iYear = Cntx.GetIntValue(anObject.BaseReference, "Year");
            selTakt = ValueManager30.ParsePeriodicity(Cntx.GetStrValue(anObject.BaseReference, "Periodicity"));
            if (selTakt == TimePeriodicity.None)
                return;

            // The interval list covers exactly the single year iYear.
            periods = ValueManager30.CreatePeriodDataSet(Cntx, selTakt, today, iYear, iYear, false);

            // now create the result dataset
            resDS = Cntx.CreateDataSet("", "");
            resDS.IsTree = true;
            resDS.Info = new AlfaDataSetInfo();
            resDS.Info.ShowRowNumbers = false;

            for (int i = 0; i < periods.Count; i++)
            {
                // period is not used by the column setup below; every block reuses the same nine
                // column names.
                string period = periods[i].GetString(0, true);
                // The nine columns added per interval follow this order, which the offset
                // arithmetic elsewhere relies on. For example, four intervals give 36 columns,
                // with Template at 36 and Name at 37.
                resDS.AddColumn("Current", QuanoLix.AlfaValueType.Enum, false);
                resDS.AddColumn("Forecast", QuanoLix.AlfaValueType.Enum, false);
                resDS.AddColumn("CurrentValue", QuanoLix.AlfaValueType.Real, false);
                resDS.AddColumn("Target", QuanoLix.AlfaValueType.Real, false);
                resDS.AddColumn("ForecastValue", QuanoLix.AlfaValueType.Real, false);
                resDS.AddColumn("SetTrafficLightsManually", QuanoLix.AlfaValueType.Boolean, false);
                resDS.AddColumn("Visibility", QuanoLix.AlfaValueType.Enum, false);
                resDS.AddColumn("Description", QuanoLix.AlfaValueType.Text, false);
                resDS.AddColumn("IDCReference", QuanoLix.AlfaValueType.Reference, false);
            }

            resDS.AddColumn("Template", QuanoLix.AlfaValueType.Reference, false);
            resDS.AddColumn("Name", QuanoLix.AlfaValueType.Enum, false);
            tmplColIndex = resDS.Columns.IndexOf("Template");
            nameColIndex = resDS.Columns.IndexOf("Name");

            int iColCnt = 9;

            int iClassId = Cntx.GetClassId("GoalIndicator");

            // ggf. Leistungen der darunter liegenden Orgaeinheiten ebenfalls berücksichtigen
            AlfaRefArray goals = ValueManager30.GetAllOrgaUnitGoals(Cntx, orgaUnit, true, iYear, iYear);
            // Goals are kept only if their EvaluationPeriodicity text equals the selected
            // periodicity's name.
            AlfaDataSetRowArray results = Cntx.GetDataSet(goals, "EvaluationPeriodicity", "").FindRowsByValue(0, new AlfaStrValue(selTakt.ToString()));

            // The goals array is reused: it is emptied and refilled with only the matching
            // references.
            goals.Clear();
            for (int i = 0; i < results.Count; i++)
                goals.Add(results[i].Reference);

            goalDS = Cntx.GetDataSet(goals, "SortOrder,Name", "SortOrder,Name");
            for (int i = 0; i < goalDS.Count; i++)
            {
                AlfaDataSetRow row = resDS.AddEmptyRow();
                row.RowInfo = new AlfaDataSetRowInfo();
                row.Reference = goalDS[i].Reference;
                // The goal reference is stored both as the row's Reference and as its Tag.
                row.Tag = goalDS[i].Reference;
                row.Values[nameColIndex].Set(goalDS.GetString(i, "Name"));

                // The column order requested here is what the index reads below depend on: 1 and 2
                // are the lights, 3 the manual flag, 4 the indicator references, 5 the visibility
                // and 6 the description.
                AlfaDataSet perfDS = ValueManager30.GetGoalAllEvaluations(Cntx, row.Reference, "TimePeriodBegin,CurrentLight,ForecastLight,SetTrafficLightsManually,GoalIndicators,Visibility,Description", "TimePeriodBegin");
                AlfaDataSet trmDS = ValueManager30.GetApprovedGoalIndicatorTemplates(Cntx, row.Reference, "Name,Unit,Benchmark", "Name");

                // A goal is expandable only when it has at least one approved template, and each
                // template becomes one subrow.
                row.HasChildren = trmDS.Count > 0;
                for (int j = 0; j < trmDS.Count; j++)
                {
                    AlfaDataSetRow subRow = row.CreateSubRow();
                    subRow.Reference = trmDS[j].Reference;
                    subRow.Values[nameColIndex].Set(trmDS.GetString(j, "Name"));
                }

                for (int p = 0; p < periods.Count; p++)
                {
                    DateTime begin = ((DateTime[])periods[p].Tag)[0];

                    // An evaluation belongs to a period only if its TimePeriodBegin equals the
                    // period start exactly; otherwise the goal row's cells for that period stay
                    // empty.
                    AlfaDataSetRow r = perfDS.FindRowByValue("TimePeriodBegin", new AlfaDateTimeValue(begin, QuanoLix.AlfaValueType.DateTime));
                    AlfaDataSet valuesDS = null;
                    if (r != null)
                    {
                        int offset = p * iColCnt;
                        string tl = r.GetString(1, true);
                        row.Values[offset].Set(new AlfaStrValue(tl, ValueManager30.GetColorTranslation(tl)));
                        tl = r.GetString(2, true);
                        row.Values[offset + 1].Set(new AlfaStrValue(tl, ValueManager30.GetColorTranslation(tl)));
                        // Goal rows receive the lights, flag, visibility, description and
                        // evaluation reference; offsets 2 to 4 are filled only on subrows.
                        row.Values[offset + 5].Set(r.GetBool(3));
                        row.Values[offset + 6].Set(r.GetString(5, true));
                        row.Values[offset + 7].Set(r.GetString(6, true));
                        row.Values[offset + 8].Set(r.Reference);
                        // The indicator values are ordered as Template, Value, TargetValue,
                        // ForecastValue, TrafficLight, TrafficLightForecast and SortOrder, which
                        // matches the indexes read in the subrow loop.
                        valuesDS = Cntx.GetDataSet(r.GetRefArray(4), "Template,Value,TargetValue,ForecastValue,TrafficLight,TrafficLightForecast,SortOrder", "SortOrder");
                    }

                    if (row.Rows != null)
                    {
                        for (int j = 0; j < row.Rows.Count; j++)
                        {
                            AlfaDataSetRow srow = row.Rows[j];
                            AlfaDataSetRow valuesRow = null;
                            int offset = p * iColCnt;
                            if (valuesDS != null)
                                valuesRow = valuesDS.FindRowByValue("Template", new AlfaRefValue(srow.Reference));
                            if (valuesRow != null)
                            {
                                string tl = valuesRow.GetString(4, true);
                                srow.Values[offset].Set(new AlfaStrValue(tl, ValueManager30.GetColorTranslation(tl)));
                                tl = valuesRow.GetString(5, true);
                                srow.Values[offset + 1].Set(new AlfaStrValue(tl, ValueManager30.GetColorTranslation(tl)));
                                srow.Values[offset + 2].Set(valuesRow.GetReal(1));
                                srow.Values[offset + 3].Set(valuesRow.GetReal(2));
                                srow.Values[offset + 4].Set(valuesRow.GetReal(3));
                                srow.Values[offset + 8].Set(valuesRow.Reference);
                            }
                            else
                                srow.Values[offset + 8].Set(new QuanoLix.AlfaReference(iClassId, -resDS.Count));
                        }
                    }
                }
            }

            // The finished grid is also published in the view's Globals under this key.
            anObject.Globals["VM_UpdatePerformanceDataSet"] = resDS;
        }

        //-----------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnToggleDataSetRow")]
        public void OnToggleRow(PrideRen.AlfaPresentationDataSet anObject, int iRow)
        {
            try
            {
                AlfaDataSet ds = ((PrideRen.PageableDataSetBasedPO)anObject).DataSet;

                AlfaDataSetRow row = ds[iRow];
                // An expanded row is collapsed; a collapsed row is expanded only if it has
                // subrows, so toggling a goal without templates does nothing. A bad index ends in
                // the catch and is recorded in ErrorState.
                if (row.IsExpanded)
                    ds.CollapseRow(iRow);
                else
                {
                    if (row.Rows != null)
                        ds.ExpandRow(iRow);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }
    }
}
