/*
 * Builds the technology list of a base object. The object's own Technologies become Level1 rows.
 * For each entry in AssignedComponents, a header row labelled with the component's name and
 * version is added, with its technologies as Level2 children. If the base object has no
 * technologies, the first component that has any supplies the column layout through an empty copy.
 * Captions come from Technology properties, and ObjectState and Status values are translated when
 * present.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
  /// <summary>
  /// Provides specific behavior for the management of the operations of the technology assignment dataset of an instance.
  /// </summary>

  [AlfaClass("PresentationObjectHandler")]
  public class COM_Technologies: ObjectRelationDataSet
  {
    public COM_Technologies()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try 
      {
        anObject.DataSet = null;
        ReadDefinition(anObject);
        string classShowProps = vx.GetClassShowProps("Technology");
        string classSortProps = "Name";
        string srcClassName = Cntx.GetClassName(anObject.BaseReference);
        AlfaDataSet dsTechnology = GetDataSet(anObject.BaseReference,
          classShowProps, classSortProps);
        if (dsTechnology != null)
          dsTechnology.SetRowsCategory("Level1");
        #region Technology supported by the included application components
        AlfaRefArray includedAppRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "AssignedComponents");
        // Components are read into a dataset sorted by Name and Version, which also supplies the
        // values for the header labels.
        AlfaDataSet dsInAppRefs = Cntx.GetDataSet(includedAppRefs, "Name,Version", "Name,Version");
        for (int i = 0; i < dsInAppRefs.Count; i++)
        {
          anObject.DataSet = null;
          AlfaDataSet ds = GetDataSet(dsInAppRefs[i].Reference,
            classShowProps, classSortProps);
          if (!AlfaDataSet.IsNullOrEmpty(ds))
          {
            // When the base object has no technologies, an empty copy of this component's dataset
            // provides the columns, and later components append to it.
            if (AlfaDataSet.IsNullOrEmpty(dsTechnology))
              dsTechnology = ds.CreateEmptyCopy(true);
            ds.SetRowsCategory("Level2");
            // The header row carries the component's reference, and its label goes into the first
            // column.
            dsTechnology.AddEmptyRow(dsInAppRefs[i].Reference);
            dsTechnology.PutValue(dsTechnology.Count - 1, dsTechnology.Columns[0],
              dsInAppRefs.GetCombinedString(i, "Name,Version", " v.", true));
            dsTechnology[dsTechnology.Count - 1].AddRows(ds.Rows);
            dsTechnology.IsTree = true;
          }
        }
        #endregion
        // The result is null only when the base dataset was null and no component contributed; the
        // DataSet then stays null as set above.
        if (dsTechnology == null)
          return;
        dsTechnology.Info = new AlfaDataSetInfo();
        dsTechnology.Info.FixedColCount = vx.NumberOfFixedColumns;
        AlfaClass appClass = Cntx.FindClassByName("Technology");
        for (int i = 0; i < dsTechnology.Columns.Count; i++)
        {
          AlfaProperty prop = appClass.GetProperty(dsTechnology.Columns[i]);
          if (prop != null)
            dsTechnology.Info.CreateColInfo(
              Cntx.GetPropertyCaption(appClass, prop, true),
              i, AlfaDataSet.GetDataSetColDefaultWidth(prop));
        }
        // Every column becomes a sort column.
        dsTechnology.SortColumns.Set(dsTechnology.Columns);
        if (dsTechnology.IsTree)
        {
          // The first column is the tree column, since header labels were written there.
          dsTechnology.SetTreeColumns(dsTechnology.Columns[0]);
          dsTechnology.Info.TreeLevel = 2;
          dsTechnology.ExpandAllRows();
        }
        dsTechnology.TreeInfoType = DSTreeInfoType.RowId;

        // Enum translation runs only for the columns that exist.
        if (dsTechnology.Columns.IndexOf("ObjectState") != -1)
          dsTechnology.TranslateEnumValues("ObjectState");
        if (dsTechnology.Columns.IndexOf("Status") != -1)
          dsTechnology.TranslateEnumValues("Status");

        anObject.DataSet = dsTechnology;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    private AlfaDataSet GetDataSet(AlfaReference aRef, string aShowProps, string aSortProps)
    {
      AlfaRefArray technologyRefs = this.Cntx.GetRefArrayValue(aRef, "Technologies");
      return this.Cntx.GetDataSet(technologyRefs, aShowProps, aSortProps);
    }
  }
}
