/*
 * Builds a summary table of business capabilities at one depth of the domain hierarchy, with an
 * indicator column for each indicator type of the chosen evaluation type, then orders the rows by
 * a weighted score. OnGetData reads the context settings and loads capabilities whose LevelIDNum
 * length matches the level. When an evaluation type is set, it calls base-class helpers that add
 * and fill indicator columns from the query built in CreateIndicatorDataSet. SortByWeight then
 * scores each row from the array in its Tag. OnBeforeNavigate hands the selection to report views
 * through Globals["Capabilities"].
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;
using System;


namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class CAPM_MapSummary: CAPM_MapEvaluation
  {
    public CAPM_MapSummary()
    {

    }

    public override void GetContextSettings(AlfaPresentationDataSet anObject)
    {
      bAccending = Cntx.GetBoolValue(anObject.ContextReference, "Accending");
      bAbsoluteValue = Cntx.GetBoolValue(anObject.ContextReference, "AbsoluteValue");
      string strInd = Cntx.GetStrValue(anObject.ContextReference, "IndicatorFlag");
      indFlag = CapabilityEvaluationManager.ParseIndFlag(strInd);
      aspectRef = Cntx.GetRefValue(anObject.ContextReference, "Aspect");
      // A negative instance id means no aspect was chosen; normalising it to Empty makes
      // CreateIndicatorDataSet filter on "Aspect IS NULL" instead.
      if (aspectRef.InstanceId < 0)
        aspectRef = AlfaReference.Empty;

      // Unlike the other settings, the evaluation type comes from the map itself (BaseReference),
      // not from the context.
      evalTypeRef = Cntx.GetRefValue(anObject.BaseReference, "SummaryEvaluationType");
      bShowIndiactorAsPicture = Cntx.GetBoolValue(anObject.ContextReference, "ShowIndicatorAsPicture");
      
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try 
      {
        mapRef = anObject.BaseReference;
        GetContextSettings(anObject);
        string strLevel = Cntx.GetStrValue(anObject.ContextReference, "Level");
        // A missing or non-numeric Level is ignored here, so iLevels keeps whatever value it
        // already held.
        try { iLevels = int.Parse(strLevel); }
        catch {}

        // Four underscores per level form a LIKE pattern of fixed length; Level 2 gives eight
        // underscores and matches only LevelIDNum values exactly eight characters long.
        string hashkeystr = new String('_',4*iLevels);
        AlfaSql sqlLevels = new AlfaSql("Domain", "LevelIDNum,LevelID,Name", "LevelIDNum");
        sqlLevels.Where = "LevelIDNum LIKE '" + hashkeystr + "'";
        AlfaDataSet dsCaps = Cntx.GetDataSet(sqlLevels);
        dsCaps.SortColumns.Clear();
        // After this removal and join, Name is column 0, so indicator columns start at index 1,
        // which the CreateColInfo(i + 1) call below relies on.
        dsCaps.RemoveColumn("LevelIDNum");
        dsCaps.JoinColumns("LevelID,Name", "Name");
       
        // Without an evaluation type no indicator columns or values are added, and SortByWeight
        // only appends an empty Weight column.
        if (!evalTypeRef.IsEmpty)
        {
          evMngr = new CapabilityEvaluationManager(Cntx, mapRef);
          evMngr.Aspect = aspectRef;
          evMngr.EvaluationType = evalTypeRef;
          evMngr.Evaluator = userGroupRef;
          AddIndicatorColumns(dsCaps);
          CreateIndicatorDataSet(dsCaps);
          FillDataSetWithIndicatorValues(dsCaps);
        }

        // Integer division, counted before SortByWeight adds Weight: Name plus three indicators
        // gives 100 / 4 = 25, and the Name column gets 75.
        int colWidth = 100 / dsCaps.Columns.Count;
        dsCaps.Info = new AlfaDataSetInfo();
        dsCaps.Info.ShowRowNumbers = false;
        dsCaps.Info.CreateColInfo(SolTr.Translate("Business Capability"), dsCaps.GetColIndex("Name"), colWidth * 3);
        if (evMngr != null)
        {
          EvaluationType evType = evMngr.GetEvaluationType(evalTypeRef);
          if (evType != null)
          {
            for (int i = 0; i < evType.IndicatorTypes.Count; i++)
            {
              string strName = evType.IndicatorTypes[i].GetIndicatorPrintName();
              AlfaDataSetColInfo colInfo = dsCaps.Info.CreateColInfo(strName, i + 1, colWidth);
              colInfo.Alignment = HorizontalAlignment.Center;
              if (bShowIndiactorAsPicture)
                colInfo.SubType = AlfaDataSetColSubType.Picture;
            }
          }
        }
        // This must follow the indicator fill, because SortByWeight reads the value array each row
        // carries in its Tag.
        SortByWeight(anObject, dsCaps);
        ((PageableDataSetBasedPO)anObject).DataSet = dsCaps;
      }
      catch(Exception e)
      {
        // On failure, the presentation object's DataSet is not assigned by this call.
        anObject.ErrorState.Set(e);
      }
    }


    [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
    public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try {
      // Only the listed report actions store the selection; CAPM_ProjectReport reads it back from
      // Globals["Capabilities"].
      switch (anInfo.Name) {
      case "ProjectReport":
      case "ICTCostReport":
      case "ArchitectureReport":
      case "ICTSupportReport":
      case "FunctionUsageReport":
      case "ICTRedundancyReport":
      case "ArchitectureDiagram":
      case "ITMapReport":
        anObject.Globals["Capabilities"] = anObject.GetSelection(); 
      break;
      }
      }
      catch(Exception e)
      {
        anObject.ErrorState.Set(e);
      }
    }

    // Creates indicator values for dataset
    protected override void CreateIndicatorDataSet(AlfaDataSet dsCaps)
    {
      // With no rows, dsIndicators and indHash are not rebuilt and keep their earlier contents.
      if (dsCaps.Count == 0)
        return;
      AlfaRefArray oids = dsCaps.GetRowsReferences();
      AlfaSql sqlApp = new AlfaSql("CapabilityIndicator", "Value,SemanticValue,Object,IndicatorType,Flag");
      // Prefix-style condition opened with "(AND" and closed after the aspect clause: current map,
      // evaluation type, main indicators only, and objects among the table's row references.
      sqlApp.Where = "(AND Map Contains '" + mapRef?.ToString() + "' EvaluationType Contains '" + evalTypeRef?.ToString() + "' Main = true Object ContainsOR '" + oids.ToCommaString() + "' ";
      if (indFlag != IndicatorTypeFlag.None)
      {
        // Adds one Flag equality per set bit inside an "(OR ...)" group, so two set flags give two
        // alternatives.
        sqlApp.Where += "(OR ";
        if ((indFlag & IndicatorTypeFlag.Current) != 0)
          sqlApp.Where += "Flag = " + (int)IndicatorTypeFlag.Current + " ";
        if ((indFlag & IndicatorTypeFlag.Plan) != 0)
          sqlApp.Where += "Flag = " + (int)IndicatorTypeFlag.Plan + " ";
        if ((indFlag & IndicatorTypeFlag.Delta) != 0)
          sqlApp.Where += "Flag = " + (int)IndicatorTypeFlag.Delta + " ";
        sqlApp.Where +=") ";
      }

      if (aspectRef.IsEmpty)
        sqlApp.Where += "Aspect IS NULL ";
      else
        sqlApp.Where += "Aspect Contains '" + aspectRef?.ToString() + "' ";
      
      sqlApp.Where += ")";
      dsIndicators = Cntx.GetDataSet(sqlApp);
      // Indexes the fetched indicators by Object so each capability row can look up its values.
      indHash = dsIndicators.CreateHashTableForColumn("Object");
    }

    private void SortByWeight(AlfaPresentationObject anObject, AlfaDataSet ds)
    {
      // Weight is appended even when there is no evaluation type, so the column always exists as
      // the last column.
      ds.AddColumn("Weight", AlfaValueType.Real, false);
      if (evalTypeRef.IsEmpty)
        return;
      AlfaSql sqlTypes = new AlfaSql("IndicatorType","Name", "Name");
      sqlTypes.Where = "EvaluationType CONTAINS '" + evalTypeRef?.ToString() + "'";
      AlfaDataSet dsWeights = Cntx.GetDataSet(sqlTypes);
      dsWeights.AddColumn("Weight", AlfaValueType.Real, false);

      // read IndicatorWeights
      AlfaStrArray wgt = new AlfaStrArray(Cntx.GetStrValue(anObject.ContextReference, "IndicatorWeight"), ';');
      AlfaRefArray duplicated = new AlfaRefArray();
      AlfaRealArray newWeights = new AlfaRealArray();
      double totalWgt = 0;
      for (int i=0; i < wgt.Count; i++)
      {
        AlfaStrArray sarr = new AlfaStrArray(wgt[i], ' ');
        if (sarr.Count == 2)
        {
          AlfaReference oid = AlfaReference.Empty; 
          double val = double.MinValue;
          try { oid = new AlfaReference(sarr[0]); }
          catch {}
          try { val = double.Parse(sarr[1], System.Globalization.CultureInfo.InvariantCulture); }
          catch {}

          // An entry counts only if its reference parses, its value parses, it is an indicator
          // type of this evaluation type, and it was not seen before; later duplicates are
          // dropped.
          if (!oid.IsEmpty && val != double.MinValue && dsWeights.Rows.IndexOf(oid) != -1 && duplicated.IndexOf(oid) == -1)
          {
            duplicated.Add(oid);
            newWeights.Add(val);
            totalWgt += val;
          }
        }
      }
      bool weightOk = true;
      // Custom weights apply only if they total exactly 100 and cover every indicator type; for
      // example, 60 and 30 over two types fall back to the default for all.
      if (totalWgt != 100 || duplicated.Count != dsWeights.Count)
        weightOk = false;

      double defVal = 100.0 / (ds.Count * 1.0);
      for (int i = 0; i < dsWeights.Count; i++)
      {
        if (weightOk)
        {
          int index = duplicated.IndexOf(dsWeights[i].Reference);
          dsWeights.PutValue(i, "Weight", newWeights[index]);
        }
        else
          dsWeights.PutValue(i, "Weight", defVal);
      }

      bool bCalc = false;
      for (int row=0; row < ds.Count; row++)
      {
        defVal = 0;
        // Columns 1 through Count-2 are the indicators, between Name and the trailing Weight;
        // column i uses index i-1 both in the Tag array and in dsWeights.
        for (int i = 1; i < ds.Columns.Count-1; i++)
        {
          AlfaRealArray rarr = (AlfaRealArray)ds[row].Tag;
          if (rarr != null)
          {
            double val = rarr[i-1];
            // Missing values count as zero, and rows without a Tag array score 0. Example: values
            // 3 and 5 with weights 40 and 60 give 1.2 + 3.0 = 4.2.
            if (val == double.MinValue) val = 0;
            double weight = dsWeights.GetReal(i-1, "Weight")/100;
            val *= weight;
            defVal += val;
          }
        }
        ds.PutValue(row, "Weight", defVal);
        bCalc = true;
      }
      // bCalc is set for every row, so sorting happens whenever the table has rows.
      if (bCalc)
      {
        ds.SortColumns.Add("Weight");
        // The flag is passed inverted: bAccending true calls Sort(false). The sort columns are
        // cleared afterwards so Weight does not stay as a sort key.
        if (bAccending)
        {
          ds.Sort(false);
        }
        else
        {
          ds.Sort(true);
        }
        ds.SortColumns.Clear();
      }
    }
  }
}
