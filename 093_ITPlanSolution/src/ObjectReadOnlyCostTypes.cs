/*
 * Shows the cost types as a tree with each type's read-only state for a base object, and lets the
 * user toggle that state. OnGetData builds the dataset once and caches it together with a map from
 * cost type reference to row. Later calls reuse the cache and do not re-read the model.
 * OnExecuteAction works on those cached fields, so OnGetData must run first. Otherwise refRowDict
 * is null and the resulting exception is stored on the object's error state. A toggle creates or
 * deletes a CostTypeReadOnly instance and updates the cached row to match.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class ObjectReadOnlyCostTypes : AlfaExecutable
  {
    AlfaDataSet dsCostTypes;
    /// <summary>
    /// Filled together with dsCostTypes; OnExecuteAction uses it to find the row for each selected
    /// reference.
    /// </summary>
    Dictionary<AlfaReference, AlfaDataSetRow> refRowDict;

    /// <summary>
    /// Constructor.
    /// </summary>
    public ObjectReadOnlyCostTypes() 
    {
    }

    #region "Events handling"
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        if (dsCostTypes == null)
        {
          string objClassName = base.Cntx.GetClassName(anObject.BaseReference);
          MonetaryManager monMgr = new MonetaryManager(base.Cntx);
          MonetaryTypeConfig config = null;
          config = monMgr.GetMaintenanceCostTypes("Project");
          // Maintenance types are always read for "Project". For a Project base object, the
          // investment types are merged in and the list is sorted by name.
          if (objClassName == "Project") // merge both cost type configs
          {
            MonetaryTypeConfig invConfig = monMgr.GetInvestmentCostTypes("Project");
            config.Merge(invConfig);
            config.SortByName();
          }
          AlfaDataSet ds = monMgr.CreateTreeDataSet(config, Tr.TranslateMM("Cost Type"));

          AlfaRefArray readOnly = monMgr.GetReadOnlyCostTypes(anObject.BaseReference);
          // add extra columns with the read-only state
          ds.AddColumn("ReadOnly", AlfaValueType.Boolean, false);
          // RO_Config keeps the read-only state that comes from the configuration, so it can be
          // restored later; RO_Object holds the instance that makes the type read-only for this
          // object.
          ds.AddColumn("RO_Config", AlfaValueType.Boolean, false);
          ds.AddColumn("RO_Object", AlfaValueType.Reference, false);
          ds.Info.CreateColInfo(SolTr.Translate("Is Read-Only"), ds.GetColIndex("ReadOnly"));

          ds.ExpandAllRows();
          refRowDict = new Dictionary<AlfaReference, AlfaDataSetRow>();

          // get the objects that make cost types read-only for the base object
          Dictionary<AlfaReference, AlfaReference> masterReadOnlyObj = monMgr.GetCostTypeReadOnlyObjects(anObject.BaseReference);

          for (int i = 0; i < ds.Count; i++)
          {
            AlfaReference ctRef = ds[i].Reference;
            bool curValue = readOnly.Contains( ctRef);
            ds.SetValue(i, "ReadOnly", curValue);
            ds.SetValue(i, "RO_Config", curValue);
            // Add throws on a duplicate reference. The catch then records the error, and
            // dsCostTypes stays null, so the next call rebuilds the dataset.
            refRowDict.Add(ctRef, ds[i]);
            // Traced cases: read-only by configuration gives protect false and the secondary font
            // colour; neither read-only nor object-bound gives category "MYCT"; an existing
            // read-only object sets ReadOnly true and also gives "MYCT".
            bool protect = !curValue;
            AlfaReference roRef;
            // these are read-only for the master object but also modifiable for itself
            if ( masterReadOnlyObj.TryGetValue(ctRef, out roRef)) 
            {
              ds.SetValue(i, "ReadOnly", true);
              ds.SetValue( i, "RO_Object", roRef);
              protect = true; // can change the value but cannot remove it
            }

            if (protect)
              ds[i].Category = "MYCT"; // can't change 
            else
              ds[i].RowInfo = new AlfaDataSetRowInfo(base.Cntx.ModelSource.GuiScheme.SecondaryAppFontColor);
          }
          // The row loop runs between expanding and collapsing, so the dataset is cached and shown
          // collapsed.
          ds.CollapseAllRows();
          dsCostTypes = ds;
        }

        anObject.DataSet = dsCostTypes;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (anInfo.Name == "ToggleReadOnly")
        {
          // Selected references that have no row in refRowDict are skipped.
          foreach( AlfaReference curRef in (ArrayList) anObject.GetSelection())
          {
            AlfaDataSetRow row;
            if ( refRowDict.TryGetValue( curRef, out row))
            {
              bool readOnly = row.GetBool( dsCostTypes.GetColIndex("ReadOnly"));
              AlfaReference readOnlyObj = row.GetReference( dsCostTypes.GetColIndex("RO_Object"));
              // Only object-made read-only state can be removed here. A row that is read-only
              // through the configuration alone has an empty RO_Object and stays unchanged.
              if (readOnly)
              {
                if (!readOnlyObj.IsEmpty)
                {
                  this.Cntx.DeleteInstance(readOnlyObj);
                  dsCostTypes.SetValue( row, "RO_Object", AlfaReference.Empty);
                  bool originRO = row.GetBool( dsCostTypes.GetColIndex("RO_Config"));
                  // Example: toggling a row whose RO_Config is false first sets ReadOnly true and
                  // stores a new instance; toggling again deletes that instance and restores
                  // ReadOnly to false.
                  dsCostTypes.SetValue(row, "ReadOnly", originRO);
                }
              }
              else
              {
                // The new instance links the base object as Owner to the cost type, and the row
                // keeps its reference so a later toggle can delete it.
                AlfaInstance ob = this.Cntx.CreateInstance("CostTypeReadOnly");
                ob.PutValue("Owner", anObject.BaseReference);
                ob.PutValue("CostType", curRef);
                dsCostTypes.SetValue(row, "RO_Object", ob.Reference);
                dsCostTypes.SetValue(row, "ReadOnly", true);
              }

            }
          }


        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion

  }

}
