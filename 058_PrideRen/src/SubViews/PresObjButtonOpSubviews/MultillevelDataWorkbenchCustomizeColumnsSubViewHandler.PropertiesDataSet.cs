using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation;
using AlfaCore.DataWorkbench;
using PrideRen.DataWorkbench;

namespace PrideRen.SubViews.PresObjButtonOpSubviews;

internal partial class MultillevelDataWorkbenchCustomizeColumnsSubViewHandler
{
  /// <summary>
  /// The properties list of one class of the multilevel workbench: the visible columns first, in
  /// their order and switched on, then the other available columns of that class switched off.
  /// </summary>
  private AlfaDataSet CreatePropertiesDataSet(AlfaQueryPropArray visibleColumns, string className)
  {
    var root = (AlfaDataWorkbench)((AlfaPresentationDef)_multilevelDsPo!.View.ViewDef).OwnerTag;
    return CreatePropertiesDataSet(Cntx.ModelSource, root, visibleColumns, className);
  }

  /// <summary>
  /// Built like the one-level list (DataWorkbenchCustomizeColumnsSubViewHandler.GetDataSet):
  /// columns PropertyName, Selected and Hint, each row tagged with its AlfaQueryProperty, as
  /// DataSetCustomizeViewResultHelper reads them back. The available columns of a child-level
  /// class are those AllAvailableColumns gives for that class name; the root class uses "".
  /// </summary>
  internal static AlfaDataSet CreatePropertiesDataSet(AlfaModelSource ms, AlfaDataWorkbench root, AlfaQueryPropArray visibleColumns, string className)
  {
    var ds = new AlfaDataSet();
    ds.AddColumn("PropertyName", AlfaValueType.String, false);
    ds.AddColumn("Selected", AlfaValueType.Boolean, false);
    ds.AddColumn("Hint", AlfaValueType.String, false);

    var colName = ds.GetColIndex("PropertyName");
    var colSel = ds.GetColIndex("Selected");
    var colHint = ds.GetColIndex("Hint");

    ds.Info = new AlfaDataSetInfo();
    ds.Info.ShowRowNumbers = false;
    ds.Info.ShowSelectRowColumn = false;
    ds.Info.PersistClientSideState = false;
    ds.Info.CreateColInfo(Tr.TranslateMM("Column Name"), colName);
    ds.Info.CreateColInfo(Tr.TranslateMM("Hint"), colHint);
    ds.Info.CreateColInfo(Tr.TranslateMM("Visible"), colSel).BooleanStyle = CheckBoxStyle.Switch;

    var classStName = className == root.Def.ClassName ? "" : className;
    AlfaQueryPropArray available = root.AllAvailableColumns(true, classStName);
    var availableByKey = new Dictionary<string, AlfaQueryProperty>();
    for (int i = 0; i < available.Count; i++)
    {
      AlfaQueryProperty qp = available[i];
      availableByKey[qp.ClassName + qp.ClassAlias + qp.Name] = qp;
    }

    var helper = new DataWorkbenchConfigurationHelper(ms, className);
    var addedKeys = new HashSet<string>();

    void AddRow(AlfaQueryProperty qp, bool selected)
    {
      if (!addedKeys.Add(qp.Type + "___" + qp.ClassName + "___" + qp.ClassAlias + "___" + qp.Name))
      {
        return;
      }
      ds.AddEmptyRow();
      var row = ds[ds.Count - 1];
      if (selected && qp.Type == "GenericAttribute")
      {
        row.Values[colName] = new AlfaStrValue(qp.ShowName, root.GetCurrentGenericAttributeName(((AlfaDataWorkbencConfigProperty)qp).GenericAttributeName));
      }
      else
      {
        row.Values[colName] = new AlfaStrValue(qp.ShowName + qp.MeasurmentUnitDisplay, Tr.TranslateMM(qp.ShowName) + qp.MeasurmentUnitDisplay);
      }
      row.Values[colSel] = new AlfaBoolValue(selected);
      row.Tag = qp;
      row.Values[colHint].Set(helper.GetQueryPropertyHint(qp));
      ds.CreateCellInfo(ds.Count - 1, colSel, false).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
    }

    // Configured columns that are no longer available are dropped.
    if (visibleColumns != null)
    {
      for (int i = 0; i < visibleColumns.Count; i++)
      {
        AlfaQueryProperty qp = visibleColumns[i];
        if (availableByKey.TryGetValue(qp.ClassName + qp.ClassAlias + qp.Name, out var known))
        {
          AddRow(known, true);
        }
      }
    }
    for (int i = 0; i < available.Count; i++)
    {
      AddRow(available[i], false);
    }

    ds.GenerateRowID();
    return ds;
  }
}
