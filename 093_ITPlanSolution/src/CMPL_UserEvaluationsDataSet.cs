/*
 * Builds a compliance evaluation grid for one compliance instance, either as a list of matching
 * objects of a chosen class or as a list of compliance controls with a completion percentage.
 * OnGetData reads the instance and the context settings, builds an evaluation map through the
 * compliance manager, and keeps that map in the map field and in the global variable CmplMap.
 * OnBeforeEdit and OnBeforeNavigate depend on the map, instance, manager and mode left behind by
 * OnGetData. For the clicked row they gather the matching indicator references and pass them on,
 * as the edit's reference block or as global variables.
 */
using System;
using System.Text;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  public class CMPL_UserEvaluationsDataSet : ObjectRelationDataSet
  {
    /// <summary>
    /// Chooses which axis the grid lists. OnGetData throws while the mode is still Unknown.
    /// </summary>
    protected enum Modes
    {
      Unknown, ByObjects, ByControls
    }

    protected Modes mode = Modes.Unknown;

    /// <summary>
    /// Created again on every OnGetData call. The edit and navigate handlers reuse it for per-pair
    /// indicator lookups.
    /// </summary>
    protected ComplianceManager cmplMan;
    /// <summary>
    /// Read from the view's base reference. When it is null, OnGetData stops and leaves the data
    /// set empty.
    /// </summary>
    protected ComplianceCSInstance csInst;
    /// <summary>
    /// Evaluation map from the last search that got far enough to build one. Early returns in
    /// OnGetData do not reset it, and it is null until the first map is built.
    /// </summary>
    protected ComplianceEvalMap map;
    protected ComplianceSearchFilter searchFilter;

    /// <summary>
    /// Taken from the context's Class value. An empty name stops OnGetData before any search is
    /// run.
    /// </summary>
    protected string selClass = "";

    public CMPL_UserEvaluationsDataSet()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      // Any exception below is recorded in the view's error state and is not rethrown.
      try
      {
        anObject.ObjectDef.AllowWizardOverload = false;
        // Cleared first, so each early return below leaves the view with no rows.
        anObject.DataSet = null;

        if (mode == Modes.Unknown)
        { throw new AlfaSolutionException(SolTr.Translate("Unknown User Evaluations DataSet mode")); }

        cmplMan = SolutionFactory.CreateComplianceManager(Cntx);

        AlfaClass cmplControlClass = Cntx.FindClassByName("ComplianceControl");

        // When the model has no ComplianceControl class there is nothing to evaluate, so the
        // handler returns without data or caption.
        if (cmplControlClass == null)
        { return; }

        csInst = cmplMan.ReadCSInstance(anObject.BaseReference);

        selClass = Cntx.GetStrValue(anObject.ContextReference, "Class");

        if (selClass == "" || csInst == null)
        { return; }

        // Object mode puts a definition copy on the view that holds a single navigable item for
        // the selected class, so each row opens as an object of that class.
        if (mode == Modes.ByObjects)
        {
          AlfaPresentationDef opd1 = anObject.ObjectDef;
          AlfaPresentationDef opd2 = Cntx.ModelSource.ViewManager.CopyPresentationDef(opd1);
          opd2.Items.Clear();
          anObject.ObjectDef = opd2;
          AlfaPresentationItemDef ipd = new AlfaPresentationItemDef(selClass);
          opd2.Items.Add(ipd);
          ipd.CanNavigate = true;
        }

        searchFilter = new ComplianceSearchFilter();

        DateTime today = DateTime.Today;

        // Counts as out of period when the instance is inactive or today lies outside StartDate to
        // EndDate, both ends included. For example, an EndDate of yesterday disables the
        // UpdateControls button if the view has one.
        if (!csInst.Active || (csInst.StartDate > today || today > csInst.EndDate))
        {
          AlfaButton buttonUpdate = anObject.FindButtonByName("UpdateControls");
          if (buttonUpdate != null)
          { buttonUpdate.Enabled = false; }
        }

        ReadDefinition(anObject);
        csInst.ControlInstances.SortByLevelID();

        searchFilter.Controls = cmplMan.GetControlsForEvaluation(csInst);

        AlfaClassEntry entry = vx.Entries.Find(selClass);

        // When no entry exists for the class, a bare entry that carries only the class name is
        // used, so the map can still be built.
        if (entry == null)
        {
          entry = new AlfaClassEntry();
          entry.ClassName = selClass;
        }

        AlfaReference userRef = Cntx.ModelSource.User.Reference;

        switch (mode)
        {
          case Modes.ByObjects:
            // In object mode, ShowOnlyPending goes straight into the filter, and the grid shows
            // the map's own object data set.
            searchFilter.OnlyNotEvaluatedObjects = Cntx.GetBoolValue(anObject.ContextReference, "ShowOnlyPending");
            configurableClasses = selClass;
            searchFilter.ObjectPattern = Cntx.GetStrValue(anObject.ContextReference, "ObjectPattern");

            // With no pattern, no search runs. The caption asks for a pattern and the data set
            // stays null.
            if (searchFilter.ObjectPattern == "")
            {
              anObject.CaptionBarString = SolTr.Translate("Please define a search pattern.");
              return;
            }

            searchFilter.ObjectPattern = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchFilter.ObjectPattern);

            map = cmplMan.CreateEvalMap(csInst, entry, userRef, searchFilter);
            // Published under CmplMap, so code that reads that global variable sees the same map
            // as this grid.
            ComplianceManager.AddGlobalVar(Cntx, "CmplMap", map);
            anObject.DataSet = map.ObjectDataSet;
            break;

          case Modes.ByControls:
          {
            // In control mode, ShowOnlyPending is not put into the filter. It is applied below by
            // dropping controls whose completion is 100.
            bool onlyNotEvaluatedControls = Cntx.GetBoolValue(anObject.ContextReference, "ShowOnlyPending");

            configurableClasses = "ComplianceControl";
            searchFilter.ControlPattern = Cntx.GetStrValue(anObject.ContextReference, "ControlPattern");

            if (searchFilter.ControlPattern == "")
            {
              anObject.CaptionBarString = SolTr.Translate("Please define a search pattern.");
              return;
            }

            searchFilter.ControlPattern =
              Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchFilter.ControlPattern);

            map = cmplMan.CreateEvalMap(csInst, entry, userRef, searchFilter);
            ComplianceManager.AddGlobalVar(Cntx, "CmplMap", map);

            AlfaRefArray controls = map.Controls;
            // Maps each kept control reference to its completion percentage, which feeds the
            // Complete column.
            Hashtable complete = new Hashtable();

            if (controls.Count > 0)
            {
              // Walks backwards, so RemoveAt never shifts an index that is still to be visited.
              for (int ix = controls.Count - 1; ix >= 0; ix--)
              {
                AlfaRefArray objects = map.GetObjects(controls[ix]);

                AlfaDataSet dataSetInd = map.IndicatorDataSet;
                AlfaDataSetRowArray rows = dataSetInd.FindRowsByValue("Control", controls[ix]);

                // Controls that have no objects in the map are removed from the list and get no
                // completion entry.
                if (objects.Count == 0)
                {
                  controls.RemoveAt(ix);
                  continue;
                }

                int qq = 0;
                int cvg = 0;

                // qq counts every indicator row of the control, and cvg counts those whose
                // SemanticValue is not empty.
                for (int ii = 0; ii < rows.Count; ii++)
                {
                  qq = qq + 1;

                  if (rows[ii].GetString(dataSetInd.GetColIndex("SemanticValue")) != "")
                  { cvg = (cvg + 1); }
                }

                // Completion is the share of indicator rows with a semantic value, truncated to a
                // whole percent: 2 of 3 rows gives 66. With no rows the completion is 0.
                int quote = qq == 0 ? 0 : (int) (cvg / ((qq) / 100.0));

                // With pending-only set, a fully evaluated control is removed. For example, 3 of 3
                // rows filled gives 100, and the control disappears.
                if (onlyNotEvaluatedControls && quote == 100)
                {
                  controls.RemoveAt(ix);
                  continue;
                }

                complete[controls[ix]] = quote;
              }

              // Columns come from the configured show and sort properties of ComplianceControl.
              // Either one falls back to Name when it is empty.
              string classShow = vx.GetClassShowProps("ComplianceControl");
              string classSort = vx.GetClassSortProps("ComplianceControl");

              if (classShow == "")
              { classShow = "Name"; }

              if (classSort == "")
              { classSort = "Name"; }

              AlfaStrArray propShow = new AlfaStrArray(classShow, ',');
              // Built only from the controls that survived the filtering above.
              AlfaDataSet dataSetControls = Cntx.GetDataSet(controls, classShow, classSort);

              dataSetControls.Info = new AlfaDataSetInfo();
              dataSetControls.Info.FixedColCount = vx.NumberOfFixedColumns;

              for (int ii = 0; ii < propShow.Count; ii++)
              {
                string colName = Cntx.GetPropertyCaption(cmplControlClass, propShow[ii], true);
                dataSetControls.Info.CreateColInfo(colName, dataSetControls.GetColIndex(propShow[ii]));
              }

              // Complete is a text column, so it can hold values such as "66%".
              dataSetControls.AddColumn("Complete", AlfaValueType.Text, true);
              dataSetControls.Info.CreateColInfo(Tr.Translate("Complete"), dataSetControls.GetColIndex("Complete"));

              for (int ii = 0; ii < dataSetControls.Count; ii++)
              {
                int val = 0;

                // A control that is missing from the table shows 0%.
                if (complete.Contains(dataSetControls[ii].Reference))
                {
                  val = (int) complete[dataSetControls[ii].Reference];
                }

                dataSetControls[ii].Values[dataSetControls.GetColIndex("Complete")].Set(val + "%");

                // Colour bands: at or above GreenThreshold is green, otherwise at or above
                // YellowThreshold is yellow, otherwise red. With thresholds of 80 and 50, a value
                // of 66 is yellow and 49 is red.
                System.Drawing.Color bgCol = ComplianceManager.Red;
                if (val >= cmplMan.Def.GreenThreshold)
                {
                  bgCol = ComplianceManager.Green;
                }
                else if (val >= cmplMan.Def.YellowThreshold)
                {
                  bgCol = ComplianceManager.Yellow;
                }

                dataSetControls[ii].CreateCellInfo(dataSetControls.GetColIndex("Complete")).BgColor = bgCol;
              }

              // Assigned only when the map has controls. Otherwise the data set stays null and the
              // caption reports that nothing was found.
              anObject.DataSet = dataSetControls;
            }

            break;
          }
        }

        if (anObject.DataSet != null)
        {
          // The caption shows the row count, and stereotype values in the data set are translated
          // for display.
          anObject.CaptionBarString = string.Format(SolTr.Translate("{0} object(s) have been found."), anObject.DataSet.Count);
          CommonUtil.TranslateStereotype(Cntx, anObject.DataSet);
        }
        else
        { anObject.CaptionBarString = SolTr.Translate("No objects have been found."); }
      }
      catch (Exception e)
      { anObject.ErrorState.Set(e, AppError.Error); }
    }

    /// <summary>
    /// Before an edit, gathers the indicators that link the clicked row to the other axis. Both
    /// lists stay index-aligned, so step i belongs to indicator i.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
    public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (map == null)
        { return; }

        switch (mode)
        {
          case Modes.ByObjects:
          {
            // Here the clicked row is an object, and its controls come from the map.
            AlfaReference oref = anInfo.Reference;
            AlfaRefArray controls = map.GetControls(oref);
            AlfaRefImageArray indRefs = new AlfaRefImageArray();
            AlfaRefArray steps = new AlfaRefArray();

            if (controls.Count > 0)
            {
              // With an indicator data set, rows for this object are kept when their control is in
              // the object's list. Without one, an indicator is looked up for each control and
              // empty references are skipped.
              if(map.IndicatorDataSet != null)
              {
                AlfaDataSetRowArray rows = map.IndicatorDataSet.FindRowsByValue("Object", oref);

                for (int ii = 0; ii < rows.Count; ii++)
                {
                  AlfaReference pref = rows[ii].GetReference(map.IndicatorDataSet.GetColIndex("Control"));
                  
                  if(controls.Contains(pref))
                  {
                    indRefs.Add(new AlfaRefImage(rows[ii].Reference, "Indicator"));
                    steps.Add(pref);
                  }
                }
              }
              else
              {
                for (int ii = 0; ii < controls.Count; ii++)
                {
                  AlfaReference indRef = cmplMan.EvalManager.GetComplianceIndicator(csInst, oref, controls[ii]);

                  if (!indRef.IsEmpty)
                  {
                    indRefs.Add(new AlfaRefImage(indRef, "Indicator"));
                    steps.Add(controls[ii]);
                  }
                }
              }
            }

            // When no indicator is found, the edit is cancelled and a message explains why.
            if (indRefs.Count == 0)
            {
              anInfo.Message = SolTr.Translate("No controls have been defined for the selected object.");
              anInfo.NextOperation = ButtonOperation.Cancel;
            }
            else
            {
              // The indicators become the edit block, and the aligned list of controls is
              // published as CMPL_Steps.
              anInfo.RefImageBlock = indRefs;
              ComplianceManager.AddGlobalVar(Cntx, "CMPL_Steps", steps);
            }

            break;
          }

          case Modes.ByControls:
          {
            // Here the clicked row is a control, so the roles are swapped: the loop walks its
            // objects, and steps holds object references.
            AlfaReference pref = anInfo.Reference;
            AlfaRefArray objects = map.GetObjects(pref);
            AlfaRefImageArray indRefs = new AlfaRefImageArray();
            AlfaRefArray steps = new AlfaRefArray();

            if (objects.Count > 0)
            {
              if (map.IndicatorDataSet != null)
              {
                AlfaDataSetRowArray rows = map.IndicatorDataSet.FindRowsByValue("Control", pref);

                for (int ii = 0; ii < rows.Count; ii++)
                {
                  AlfaReference oref = rows[ii].GetReference(map.IndicatorDataSet.GetColIndex("Object"));
                  if (objects.Contains(oref))
                  {
                    indRefs.Add(new AlfaRefImage(rows[ii].Reference, "Indicator"));
                    steps.Add(oref);
                  }
                }
              }
              else
              {
                for (int ii = 0; ii < objects.Count; ii++)
                {
                  AlfaReference indRef = cmplMan.EvalManager.GetComplianceIndicator(csInst, objects[ii], pref);

                  if (!indRef.IsEmpty)
                  {
                    indRefs.Add(new AlfaRefImage(indRef, "Indicator"));
                    steps.Add(objects[ii]);
                  }
                }
              }
            }

            // As in object mode, finding nothing cancels the edit with a message.
            if (indRefs.Count == 0)
            {
              anInfo.Message = SolTr.Translate("No objects have been found for the selected compliance control.");
              anInfo.NextOperation = ButtonOperation.Cancel;
            }
            else
            {
              anInfo.RefImageBlock = indRefs;
              ComplianceManager.AddGlobalVar(Cntx, "CMPL_Steps", steps);
            }

            break;
          }
        }
      }
      catch (Exception e)
      { anObject.ErrorState.Set(e, AppError.Error); }
    }

    /// <summary>
    /// Runs only for the EvaluationDetails navigation. It gathers the same indicators as
    /// OnBeforeEdit, but it builds no steps and does not cancel when none are found.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
    public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (anInfo.Name != "EvaluationDetails")
        { return; }

        switch (mode)
        {
          case Modes.ByObjects:
          {
            AlfaReference oref = anInfo.Reference;
            AlfaRefArray controls = map.GetControls(oref);
            AlfaRefImageArray indRefs = new AlfaRefImageArray();

            if (controls.Count > 0)
            {
              if(map.IndicatorDataSet != null)
              {
                AlfaDataSetRowArray rows = map.IndicatorDataSet.FindRowsByValue("Object", oref);

                for (int ii = 0; ii < rows.Count; ii++)
                {
                  AlfaReference pref = 
                    rows[ii].GetReference(map.IndicatorDataSet.GetColIndex("Control"));
                 
                  if(controls.Contains(pref))
                  {
                    indRefs.Add(new AlfaRefImage(rows[ii].Reference, "Indicator"));
                  }
                }
              }
              else
              {
                for (int ii = 0; ii < controls.Count; ii++)
                {
                  AlfaReference indRef = cmplMan.EvalManager.GetComplianceIndicator(csInst, oref, controls[ii]);

                  if (!indRef.IsEmpty)
                  { indRefs.Add(new AlfaRefImage(indRef, "Indicator")); }
                }
              }
            }
 
            // Published even when the list is empty.
            ComplianceManager.AddGlobalVar(Cntx, "CMPL_Indicators", indRefs);
            break;
          }

          case Modes.ByControls:
          {
            // Same lookup, keyed by the clicked control and filtered by the map's objects for it.
            AlfaReference pref = anInfo.Reference;
            AlfaRefArray objects = map.GetObjects(pref);
            AlfaRefImageArray indRefs = new AlfaRefImageArray();

            if (objects.Count > 0)
            {
              if (map.IndicatorDataSet != null)
              {
                AlfaDataSetRowArray rows = map.IndicatorDataSet.FindRowsByValue("Control", pref);

                for (int ii = 0; ii < rows.Count; ii++)
                {
                  AlfaReference oref = rows[ii].GetReference(map.IndicatorDataSet.GetColIndex("Object"));
                  if (objects.Contains(oref))
                  {
                    indRefs.Add(new AlfaRefImage(rows[ii].Reference, "Indicator"));
                  }
                }
              }
              else
              {
                for (int ii = 0; ii < objects.Count; ii++)
                {
                  AlfaReference indRef = cmplMan.EvalManager.GetComplianceIndicator(csInst, objects[ii], pref);

                  if (!indRef.IsEmpty)
                  { indRefs.Add(new AlfaRefImage(indRef, "Indicator")); }
                }
              }
            }

            ComplianceManager.AddGlobalVar(Cntx, "CMPL_Indicators", indRefs);
            break;
          }
        }
      }
      catch (Exception e)
      { anObject.ErrorState.Set(e, AppError.Error); }
    }
  }
}
