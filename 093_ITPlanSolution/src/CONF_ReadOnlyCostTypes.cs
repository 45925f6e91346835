/*
 * Builds a cost-type tree with a "ReadOnly" check column and lets the user toggle whether each
 * selected cost type belongs to the base object's "ReadOnlyCostTypes" relation. OnGetData builds
 * the dataset once, then caches it with a map from each reference to its row. OnExecuteAction
 * depends on both being built first. It updates the relation and the cached row together, so the
 * view stays in step without a rebuild.
 */
using System;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass(AlfaPresentationObjectHandler.SClassName)]
  public class CONF_ReadOnlyCostTypes : ObjectRelationDataSet
  {
    /// <summary>
    /// Built on the first OnGetData and returned as is afterwards, so relation changes made outside
    /// OnExecuteAction are not picked up by later loads.
    /// </summary>
    private AlfaDataSet? dsCostTypes;
    /// <summary>
    /// Lets OnExecuteAction reach a row straight from a selected reference, even one nested under a
    /// collapsed node.
    /// </summary>
    private Dictionary<AlfaReference, AlfaDataSetRow>? refRowDict;

    public CONF_ReadOnlyCostTypes() : base()
    {
      bAllowClipboard = false;
    }

    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, AlfaPresentationObjectHandler.MOnGetData)]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        if (dsCostTypes == null)
        {
          string useCase = Cntx.GetStrValue(anObject.BaseReference, "ClassName");
          string stereotype = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
          MonetaryManager manager = new(Cntx);
          MonetaryTypeConfig types;
          // Maintenance cost types are always listed; investment cost types are merged in and the
          // list is re-sorted by name only when the base object's ClassName is "Project".
          types = manager.GetMaintenanceCostTypes("Project");

          if (useCase == "Project")
          {
            MonetaryTypeConfig types2 = manager.GetInvestmentCostTypes("Project");
            types.Merge(types2);
            types.SortByName();
          }

          var monetaryDs = manager.CreateTreeDataSet(types, Tr.TranslateMM("Cost Type"));
          var costTypesOfRelatedPo = Cntx.GetRefArrayValue(anObject.BaseReference, "ReadOnlyCostTypes");

          monetaryDs.AddColumn("ReadOnly", AlfaValueType.Boolean, false);
          monetaryDs.Info.CreateColInfo(SolTr.Translate("Is Read-Only"), monetaryDs.GetColIndex("ReadOnly"));

          // Expanding first lets the index loop reach nested cost types too; the tree is collapsed
          // again afterwards for display.
          monetaryDs.ExpandAllRows();
          refRowDict = [];
          for (int i = 0; i < monetaryDs.Count; i++)
          {
            var reference = monetaryDs[i].Reference;
            var isReadOnlyCur = costTypesOfRelatedPo.Contains(reference);
            monetaryDs.SetValue(i, "ReadOnly", isReadOnlyCur);
            // A repeated reference makes Add throw, which lands in the catch and leaves
            // dsCostTypes null, so the next OnGetData rebuilds from scratch.
            refRowDict.Add(reference, monetaryDs[i]);
          }
          monetaryDs.CollapseAllRows();

          dsCostTypes = monetaryDs;
        }

        anObject.DataSet = dsCostTypes;
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, AlfaPresentationObjectHandler.MOnExecuteAction)]
    public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (anInfo.Name == SolActions.ToggleReadOnly)
        {
          var selection = anObject.GetSelection();

          foreach (AlfaReference r in selection)
          {
            // Selected references with no row in the map are skipped.
            if (refRowDict!.TryGetValue(r, out var row))
            {
              // The cached flag decides the direction: true removes the relation, false adds it.
              bool isReadOnly = row.GetBool(dsCostTypes!.GetColIndex("ReadOnly"));
              if (isReadOnly)
                Cntx.RemoveRelation(anObject.BaseReference, "ReadOnlyCostTypes", r);
              else
                Cntx.AddRelation(anObject.BaseReference, "ReadOnlyCostTypes", r);

              isReadOnly = !isReadOnly;
              // The cached row is flipped so a second toggle, or a reload served from the cache,
              // matches the relation just written.
              dsCostTypes!.SetValue(row, "ReadOnly", isReadOnly);
            }
          }
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

  }
}
