/*
 * Edits goal performance of the edited object period by period. Entering reads the year and
 * periodicity from the activator's context object. The period control then gets that year's
 * periods, with today's period preselected and its name stored in SelectedPeriod. A confirmed exit
 * walks the grid held in the global VM_UpdatePerformanceDataSet. For each goal row and period it
 * creates or updates a goal evaluation and its goal indicators, then recomputes achievement. The
 * exit only handles periods after OnGetPeriods has filled the periods field.
 */
using System;
using System.Data;
using System.Text;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution {
  [AlfaClassAttribute("EditorHandler")]
  public class VM_UpdatePerformanceEditorHandler : ArtifactEditorHandler {
    /// <summary>
    /// Built by OnGetPeriods and reused by OnExitView to map period indexes to column blocks and
    /// dates; null until the control asked for data.
    /// </summary>
    AlfaDataSet periods;
    AlfaReference orgaUnit = AlfaReference.Empty;
    int iYear = DateTime.Now.Year;
    TimePeriodicity selTakt = TimePeriodicity.None;
    DateTime today = DateTime.Today.Date;

    [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
    public override void OnEnterView(IAlfaView aView) {

      try {
        base.OnEnterView(aView);
        AlfaReference ctxRef = aView.Activator.ContextReference;
        iYear = Cntx.GetIntValue(ctxRef, "Year");
        string strTakt = Cntx.GetStrValue(ctxRef, "Periodicity");
        selTakt = ValueManager30.ParsePeriodicity(strTakt);
        orgaUnit = aView.BaseReference;

      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
    public void OnGetPeriods(IAlfaView aView, IAlfaControl aCtrl) {

      try {
        // With periodicity None, no data set is built, so periods stays null and the exit
        // processes no period.
        if (selTakt == TimePeriodicity.None) {
          return;
        }
        DateTime today = DateTime.Today;
        // Both year bounds are iYear, so the set covers that single year.
        periods = ValueManager30.CreatePeriodDataSet(Cntx, selTakt, today, iYear, iYear, false);
        aCtrl.DataSet = periods;

        DateTime from = DateTime.Now, until = DateTime.Now;
        // Returns the index of the period containing today, or -1; from and until are not used
        // afterwards.
        int index = ValueManager30.FindPeriodOfDatum(aCtrl.DataSet, ref from, ref until, today);
        if (index == -1) {
          index = 0; // use first period if today is not in this year
        }

        // set selection to 'today'
        aCtrl.DataSet.Select(index, true);
        // Memorize selected period
        Cntx.PutValue(aView.BaseReference, "SelectedPeriod", periods.GetString(index, "Name"));

      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes) {
      // Cancelled exits and views already in error save nothing.
      if (!bRes) return;
      if (aView.ErrorState.IsError) {
        return;
      }

      try {
        // The grid has goal rows tagged with a reference; each goal row has child rows, one per
        // indicator, holding a block of nine columns per period.
        AlfaDataSet indicators = (AlfaDataSet)aView.Globals["VM_UpdatePerformanceDataSet"];
        AlfaRefArray arrChangedIndicators = new AlfaRefArray();

        int goalColumn = indicators.Columns.IndexOf("Goal");
        // A period's block starts at col0 = p * 9; for p = 2, col0 is 18, and the goal row's
        // evaluation reference is read from column 26.
        int columnsPerPeriod = 9; // TrafficLight, Forecast, Achieved, TargetValue, Value, Visible, Description, GoalIndicator, GoalIndicatorValue

        for (int j = 0; j < indicators.Rows.Count; j++) {
          AlfaDataSetRow idc = indicators.Rows[j];

          // Rows without a reference tag are not goal rows and are skipped.
          if (idc.Tag is AlfaReference) {
            AlfaReference indRef = idc.Reference;
            if (indRef.IsEmpty) continue;
            // The three requested columns are read later by position: 0 yellow deviation, 1 red
            // deviation, 2 target direction.
            AlfaDataSet dsIdc = ValueManager30.GetApprovedGoalIndicatorTemplates(Cntx, indRef,
              "DeviationYellow,DeviationRed,TargetDirection", "");

            bool bManSetLights;
            // Stops at once when periods is null.
            for (int p = 0; periods != null && p < periods.Count; p++) {
              AlfaDataSetRow prd = periods[p];
              // Each period row's Tag holds a two-element array of begin and end date.
              DateTime dtBegin = ((DateTime[])prd.Tag)[0];
              DateTime dtEnd = ((DateTime[])prd.Tag)[1];

              int col0 = p * columnsPerPeriod;
              AlfaReference grRef = idc.GetReference(col0 + 8);
              // The manual-lights flag comes from the goal row and is reused for every indicator
              // row of this period.
              bManSetLights = idc.GetBool(col0 + 5);
              if (idc.Changed) {
                AlfaStrValue trLight = (AlfaStrValue)idc[col0];
                AlfaStrValue trFore = (AlfaStrValue)idc[col0 + 1];
                AlfaStrValue visible = (AlfaStrValue)idc[col0 + 6];

                // No evaluation exists yet. If light, forecast and visibility are all empty, none
                // is created and control jumps to the indicator rows. Otherwise one is created for
                // the period's dates and grRef is set to it.
                if (grRef.InstanceId <= 0) {
                  if (!trLight.Defined() && !trFore.Defined() && !visible.Defined())
                    goto IndicatorRows;
                  grRef.Set(ValueManager30.CreateGoalEvaluation(Cntx, indRef, dtBegin, dtEnd));
                }
                // Clearing before writing makes emptied cells remove stored values instead of
                // keeping old ones.
                Cntx.GetInstanceForUpdate(grRef);
                Cntx.ClearValue(grRef, "CurrentLight");
                Cntx.ClearValue(grRef, "ForecastLight");
                Cntx.ClearValue(grRef, "Visibility");
                if (trLight != null && trLight.Defined()) {
                  Cntx.PutValue(grRef, "CurrentLight", trLight.Datum);
                }
                if (trFore != null && trFore.Defined()) {
                  Cntx.PutValue(grRef, "ForecastLight", trFore.Datum);
                }
                if (visible != null && visible.Defined()) {
                  Cntx.PutValue(grRef, "Visibility", visible.Datum);
                }
                Cntx.PutValue(grRef, "SetTrafficLightsManually", bManSetLights);
                Cntx.PutValue(grRef, "Description", idc.GetString(col0 + 7, true));
                AlfaRefArray arrChangedEvaluationGoalIndicators = Cntx.GetRefArrayValue(grRef, "Indicators");
                // Gathers the indicators of every updated evaluation into one array.
                arrChangedIndicators.Adjoin(arrChangedEvaluationGoalIndicators);
              }

              // Reached after the goal row update, when the goal row is unchanged, or via the jump
              // when no evaluation was needed.
              IndicatorRows:
              if (idc.Rows != null) {
                for (int i = 0; i < idc.Rows.Count; i++) {
                  AlfaDataSetRow row = idc.Rows[i];
                  // An indicator row is rewritten if either it or its goal row changed.
                  if (idc.Changed || row.Changed) {
                    // Column col0 + 8 of the child row holds this period's goal indicator
                    // reference.
                    AlfaReference grRef2 = row.GetReference(col0 + columnsPerPeriod - 1);
                    AlfaReference indRef2 = row.Reference;
                    AlfaStrValue rTrLight = (AlfaStrValue)row[col0];
                    AlfaStrValue rTrFore = (AlfaStrValue)row[col0 + 1];
                    AlfaRealValue rValue = (AlfaRealValue)row[col0 + 2];
                    AlfaRealValue rTarget = (AlfaRealValue)row[col0 + 3];
                    AlfaRealValue rFore = (AlfaRealValue)row[col0 + 4];

                    // No goal indicator yet and all five cells empty: nothing is created for this
                    // row and period.
                    if (grRef2.InstanceId <= 0) {
                      if (!rTrLight.Defined() && !rTrFore.Defined() && !rValue.Defined()
                        && !rTarget.Defined() && !rFore.Defined())
                        continue;
                      AlfaReference prevGrRef = AlfaReference.Empty;
                      // Links the new indicator to the previous period's one; for period 0 this
                      // stays empty.
                      if (p > 0) {
                        int prevCol0 = (p - 1) * columnsPerPeriod;
                        prevGrRef = row.GetReference(prevCol0 + columnsPerPeriod - 1);
                      }

                      // The evaluation may still be missing here if the goal row jumped past its
                      // creation or was unchanged.
                      if (grRef.InstanceId <= 0) {
                        grRef.Set(ValueManager30.CreateGoalEvaluation(Cntx, indRef, dtBegin, dtEnd));
                      }
                      grRef2 = ValueManager30.CreateGoalIndicator(Cntx, indRef, indRef2, prevGrRef, dtBegin, dtEnd);
                      Cntx.AddRelation(grRef, "GoalIndicators", grRef2);
                    }
                    // Same clear-then-write pattern as the goal row, over the five indicator
                    // fields.
                    Cntx.GetInstanceForUpdate(grRef2);
                    Cntx.ClearValue(grRef2, "TrafficLight");
                    Cntx.ClearValue(grRef2, "TrafficLightForecast");
                    Cntx.ClearValue(grRef2, "Value");
                    Cntx.ClearValue(grRef2, "TargetValue");
                    Cntx.ClearValue(grRef2, "ForecastValue");
                    if (rTrLight.Defined()) {
                      Cntx.PutValue(grRef2, "TrafficLight", rTrLight.Datum);
                    }
                    if (rTrFore.Defined()) {
                      Cntx.PutValue(grRef2, "TrafficLightForecast", rTrFore.Datum);
                    }
                    if (rValue.Defined()) {
                      Cntx.PutValue(grRef2, "Value", rValue.Datum);
                    }
                    if (rTarget.Defined()) {
                      Cntx.PutValue(grRef2, "TargetValue", rTarget.Datum);
                    }
                    if (rFore.Defined()) {
                      Cntx.PutValue(grRef2, "ForecastValue", (rFore.Datum));
                    }

                    // Achievement is recomputed only for indicators found among the approved
                    // templates fetched for this goal.
                    int indIndex = dsIdc.Rows.IndexOf(indRef2);
                    if (indIndex != -1) {
                      AlfaDataSetRow goalindicator = dsIdc[indIndex];
                      double percDeviationYellow = goalindicator.GetReal(0);
                      double percDeviationRed = goalindicator.GetReal(1);
                      string targetDir = goalindicator.GetString(2, true);
                      ComputeIndicatorValues(grRef2, targetDir, percDeviationYellow, percDeviationRed,
                        bManSetLights);
                    }
                  }
                }
              }
            }
          }
        }
      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    /// <summary>
    /// Reads Value and TargetValue back from the stored goal indicator and writes Achieved as a
    /// percentage of the target. Unless lights are manual, it also writes Green, Yellow or Red from
    /// the deviation thresholds. An unknown direction leaves Achieved 0 and the light Red.
    /// </summary>
    public void ComputeIndicatorValues(AlfaReference idcRef, string trgDir,
      double devYel, double devRed, bool bSetLightsManually) {
      double valIndicator = Cntx.GetRealValue(idcRef, "Value");
      double valTarget = Cntx.GetRealValue(idcRef, "TargetValue");
      double fAchieved = 0.0;
      string achievedLight = "Red";

      switch (trgDir) {
        case "Exact":
          // Value 90 with target 100 gives 90; the distance from 100 is 10, so with yellow 5 and
          // red 15 the light is Yellow.
          fAchieved = valIndicator / (valTarget / 100);
          fAchieved = Math.Round(fAchieved, 2);
          if (!bSetLightsManually) { // user could have defined lights, so do not override his choice
            if (Math.Abs(fAchieved - 100) < devYel)
              achievedLight = "Green";
            else
              if (Math.Abs(fAchieved - 100) < devRed)
              achievedLight = "Yellow";
          }
          break;

        case "Above":
          // Value 110 with target 100 gives 110; with yellow 5 it is Green, since 110 exceeds 95.
          fAchieved = ((valIndicator - valTarget) / valTarget) * 100 + 100;
          fAchieved = Math.Round(fAchieved, 2);
          if (!bSetLightsManually) {
            if (fAchieved > (100 - devYel))
              achievedLight = "Green";
            else
              if (fAchieved > (100 - devRed))
              achievedLight = "Yellow";
          }
          break;

        case "Below":
          // Mirrors Above: value 90 with target 100 gives 110, so staying under target scores
          // above 100.
          fAchieved = (((valIndicator - valTarget) / valTarget) * 100) * -1 + 100;
          fAchieved = Math.Round(fAchieved, 2);
          if (!bSetLightsManually) {
            if (fAchieved > (100 - devYel))
              achievedLight = "Green";
            else
              if (fAchieved > (100 - devRed))
              achievedLight = "Yellow";
          }
          break;
      }
      // Update GoalIndicator
      Cntx.PutValue(idcRef, "Achieved", fAchieved);
      if (!bSetLightsManually) { // user could have defined lights, so do not override his choice
                                 // here we handle custom deviation values; depending on target direction this is above or below 100 %
        Cntx.PutValue(idcRef, "TrafficLight", achievedLight);
      }
    }
  }
}
