/*
 * Manages the indicator types of one evaluation type, the base reference, listed by ordinal number
 * and then by name. Indicator types can be created here, moved in from another evaluation type,
 * deleted, or reordered by drag and drop. Moving a type in also rewrites the EvaluationType of all
 * existing indicators of that type in every table-backed indicator subclass. Reordering renumbers
 * all rows from 1 to n inside one transaction. After changes EvaluationManager is reset, either
 * fully or for this evaluation type only.
 */
using System;
using System.Globalization;
using System.Text;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass(AlfaPresentationObjectHandler.SClassName)]
  public class EvaluationTypeIndicatorsDataSet : AlfaExecutable
  {
    // the indicator type's properties and class, the evaluation type's list of them and the indicator class
    private const string DSName = IndicatorType.NamePropName;
    private const string DSDescription = IndicatorType.DescriptionPropName;
    private const string DSRange = IndicatorType.RangePropName;
    private const string DSGeneration = IndicatorType.GenerationPropName;
    private const string DSIsGlobal = IndicatorType.IsGlobalPropName;
    private const string DSOrdinalNumber = IndicatorType.OrdinalNumberPropName;
    private const string DSEvaluationType = IndicatorType.EvaluationTypePropName;
    private const string DSIndicatorType = IndicatorType.ClassName;
    private const string DSIndicators = EvaluationType.IndicatorTypesPropertyName;
    private const string SIndicator = EvaluationManager.IndicatorClassName;

    private static string IndicatorTypeSelectFields = string.Join(",", 
      DSName,
      DSDescription,
      "Value",
      DSRange,
      DSGeneration,
      "IconGroup",
      DSIsGlobal,
      DSOrdinalNumber);
    /// <summary>
    /// Ordinal number drives the order, and the name breaks ties between equal ordinals.
    /// </summary>
    private static string IndicatorTypeSortFields = string.Join(",", DSOrdinalNumber, DSName);

    public EvaluationTypeIndicatorsDataSet() { }

    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, AlfaPresentationObjectHandler.MOnGetData)]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Only indicator types referenced by the base object's "Indicators" value are loaded.
        AlfaRefArray refs = Cntx.GetRefArrayValue(anObject.BaseReference, "Indicators");
        AlfaDataSet ds = Cntx.GetDataSet(refs, IndicatorTypeSelectFields, IndicatorTypeSortFields);

        AlfaDataSetInfo info = new(); 
        ds.Info = info;

        anObject.DataSet = ds;

        info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex(DSName), 30);
        info.CreateColInfo(SolTr.Translate("Description"), ds.GetColIndex(DSDescription), 30);
        info.CreateColInfo(SolTr.Translate("Range"), ds.GetColIndex(DSRange), 10);
        info.CreateColInfo(SolTr.Translate("Default Value"), ds.GetColIndex("Value"), 10);
        info.CreateColInfo(SolTr.Translate("Generation"), ds.GetColIndex(DSGeneration), 10);
        info.CreateColInfo(SolTr.Translate("Icon Gallery"), ds.GetColIndex("IconGroup"), 10);
        info.CreateColInfo(SolTr.Translate("Is Global"), ds.GetColIndex(DSIsGlobal), 10);
        // The column is hidden but must stay in the set, because OnMoveItem writes the new
        // ordinals into it by column index.
        info.CreateColInfo("OrdinalNumber", ds.GetColIndex(DSOrdinalNumber), 10).IsVisible = false;
        info.AllowReorder = true; //umožní drag and drop

        // Multi-configuration button and row rules apply only when that manager is active and
        // IndicatorType has design info.
        if (Cntx.ModelSource.MultiConfigManager.Active && Cntx.HasClassDesignInfo("IndicatorType"))
        {
          anObject.EnableButtontsByMultiConfiguration(["Create", "MoveHere"]);
          anObject.SetMultiConfigCategoriesToButtons(["Edit", "Delete"]);
          anObject.SetMultiConfigCategoriesToDataSet();
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, "OnCreateInstance")]
    public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // A newly created indicator type is linked to this evaluation type.
        Cntx.AddRelation(anObject.BaseReference, DSIndicators, anInfo.Reference);
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, "OnDeleteInstance")]
    public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Only resets; the relation itself is not touched here.
        EvaluationManager.Reset(Cntx); //při každé manipulaci doresetuj
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, "OnAddInstance")]
    public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      // In the enable pass the exception carries the confirmation text. It is thrown outside the
      // try so it is not turned into an error state.
      if (anInfo.EnableAction)
        throw new ActionEnableException(SolTr.Translate("All existing indicators of selected indicator type will be moved to new evaluation type.") +
          SolTr.Translate("Would you like to proceed?"));
      try
      {
        // A name clash throws before anything is unlinked, so the catch reports it and nothing is
        // moved.
        CheckNameDuplication(anObject.BaseReference, anInfo.Reference);

        // An empty reference means the indicator type had no evaluation type, so there is nothing
        // to unlink.
        AlfaReference oldEval = Cntx.GetRefValue(anInfo.Reference, "EvaluationType");
        if (oldEval.IsEmpty == false)
          Cntx.RemoveRelation(oldEval, DSIndicators, anInfo.Reference);

        Cntx.AddRelation(anObject.BaseReference, DSIndicators, anInfo.Reference);
        MoveIndicatorsToNewEvaluationType(anInfo.Reference, anObject.BaseReference);
        EvaluationManager.Reset(Cntx); //při každé manipulaci doresetuj
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, "OnMoveItem")]
    public void OnMoveItem(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      if (anInfo.Argument is not AlfaActionDropInfo dropInfo )
        return;
      int idToMove = dropInfo.RowIDToMove;
      // -1 means the drop has no row to move.
      if (idToMove == -1)
        return;
      AlfaDataSet dataSet = anObject.DataSet!;

      AlfaDataSetRow? rowToMove = dataSet.FindRowByRowID(idToMove);
      if (rowToMove is null)
        return;
      int idToInsertAfter = dropInfo.RowIDToInsertAfter;
      // Dropping a row onto itself changes nothing.
      if (idToInsertAfter == idToMove)
        return; // Target row is the same as row to move, we return without doing anything

      AlfaDataSetRowArray rows = dataSet.Rows;

      // Move the row into a position and update 'OrdinalColumn'
      if (idToInsertAfter == -1)
      {
        // An insert-after ID of -1 puts the row at the top.
        rows.RemoveRowByID(idToMove);
        rows.Insert(0, rowToMove);
      }
      else
      {
        AlfaDataSetRow? targetRow = dataSet.FindRowByRowID(idToInsertAfter);
        if (targetRow is null)
          return;

        rows.RemoveRowByID(idToMove);
        // The index is read after the removal so it reflects the shifted rows: for A,B,C,D with A
        // dropped after C, removal gives B,C,D, C is at 1, and A goes in at 2, giving B,C,A,D.
        int targetIndex = dataSet.FindRowIndexByRowId(idToInsertAfter);
        if (targetIndex < 0)
          throw new InvalidOperationException("row index not found for an existing row.");
        rows.Insert(targetIndex + 1, rowToMove);
      }

      int ordinalColumnIndex = anObject.DataSet!.GetColIndex(DSOrdinalNumber);
      AlfaModelSource modelSource = Cntx.ModelSource;
      // True when no transaction is active, so this method opens and closes its own; otherwise the
      // updates join the caller's transaction.
      bool wasTransactionStarted = modelSource.GetActiveTransaction() == null;

      if (wasTransactionStarted)
        Cntx.StartTransaction();

      bool commitTransaction = false;
      try
      {
        // Every row is renumbered from 1, in memory and in the database, so B,C,A,D get 1,2,3,4
        // with no gaps or repeats.
        for (int i = 0, n = rows.Count; i < n; i++)
        {
          int index = i + 1;
          AlfaDataSetRow row = rows[i];
          row.Values[ordinalColumnIndex].Set(index);
          AlfaUpdateSql sql = new AlfaObjectUpdateSql(DSIndicatorType, row.Reference)
          {
            Update = DSOrdinalNumber + " = " + Convert.ToString(index, CultureInfo.InvariantCulture)
          };
          modelSource.ExecuteCommandSql(sql);
        }
        // Set only after every update ran; if one throws, the flag stays false and the owned
        // transaction is ended with false.
        commitTransaction = true;
      }
      finally
      {
        if (wasTransactionStarted)
          Cntx.EndTransaction(commitTransaction);
      }

      // When the transaction belongs to the caller, the flag is still true here, so the reset
      // happens even though the commit is left to the caller.
      if (commitTransaction)
      {
        EvaluationManager.ResetEvaluationType(Cntx, anObject.BaseReference);
      }
    }

    public void MoveIndicatorsToNewEvaluationType(AlfaReference anIndType, AlfaReference aNewEvType)
    {
      // An empty indicator type or evaluation type makes this a no-op.
      if (anIndType.IsEmpty || aNewEvType.IsEmpty)
        return;

      AlfaClass? indClass = Cntx.ModelSource.FindClassByName(SIndicator);
      if (indClass == null)
        return;

      AlfaClassArray subClassRefs = new();
      // All descendant classes of the indicator class are gathered; only those with a table get an
      // update.
      indClass.GetAllChildren(subClassRefs);

      foreach (AlfaClass cl in subClassRefs)
      {
        if (cl.HasTable)
        {
          // One raw UPDATE per table, moving every indicator of the given type to the new
          // evaluation type.
          AlfaNativeSql sql = new(string.Format("UPDATE {0} SET EVALUATIONTYPE = {1} WHERE INDICATORTYPE = {2}",
            cl.DBTableName, aNewEvType.ToSqlString(), anIndType.ToSqlString()));
          Cntx.ModelSource.ExecuteCommandSql(sql);
        }
      }
    }

    private void CheckNameDuplication(AlfaReference anEvTypeRef, AlfaReference anIndTypeRef)
    {
      string newName = Cntx.GetStrValue(anIndTypeRef, DSName, false);

      AlfaSql sql = new(DSIndicatorType, DSName, "");
      // Collects the names of indicator types already linked to the target evaluation type.
      sql.Where = DSEvaluationType + " = " + anEvTypeRef.ToSqlString();
      AlfaDataSet ds = Cntx.GetDataSet(sql);

      AlfaStrArray otherNames = new();
      for (int i = 0; i < ds.Count; i++)
        otherNames.Add(ds.GetString(i, DSName, false));

      // The match is exact string equality against the incoming type's name.
      if (otherNames.Contains(newName))
        throw new AlfaSolutionException(string.Format(
          SolTr.Translate("Cannot move indicator type with the same name '{0}'"), newName));
    }
  }
}
