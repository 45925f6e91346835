/*
 * Lists the business processes linked through Processes to the base object. It also builds a tree
 * for each component in the object's AssignedComponents. The object's own processes are tagged
 * Level1. Each component that has processes gets a header row with its reference and Name, and its
 * processes are attached as children. Column captions and widths come from BusinessProcess
 * properties, sort columns are cleared, and exceptions go to the error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class COM_SupportedProcesses : ObjectRelationDataSet
  {
    public COM_SupportedProcesses()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        anObject.DataSet = null;
        ReadDefinition(anObject);
        // A missing instance means the object was deleted, and the handler stops with a translated
        // message.
        AlfaInstance appInst = Cntx.GetInstance(anObject.BaseReference);
        if (appInst == null)
          throw new AlfaSolutionException(SolTr.Translate(
            "The object has been deleted. The operation has been cancelled."));
        string classShowProps = vx.GetClassShowProps("BusinessProcess");
        // Rows are ordered by LevelIDNum then Name; LevelIDNum is removed once the rows are
        // fetched.
        string classSortProps = "LevelIDNum,Name";
        AlfaDataSet dsSupportedProcess = GetDataSet(appInst, classShowProps, classSortProps);
        if (dsSupportedProcess != null)
          dsSupportedProcess.SetRowsCategory("Level1");
        // LevelID is folded into the Name column, so the level code and name appear together.
        dsSupportedProcess.JoinColumns("LevelID,Name", "Name");
        dsSupportedProcess.RemoveColumn("LevelIDNum");
        #region Processes supported by the included applications
        AlfaRefArray includedAppRefs = Cntx.GetRefArrayValue(appInst, "AssignedComponents");
        if (includedAppRefs.Count > 0)
        {
          AlfaInstRefArray includedApps = new AlfaInstRefArray(includedAppRefs);
          Cntx.ModelSource.GetInstances(includedApps);
          // References whose instance could not be loaded are dropped, so the loop only sees
          // existing components.
          includedApps.RemoveNullInstances();
          for (int i = 0; i < includedApps.Count; i++)
          {
            // appInst is reused here and now holds the included component.
            appInst = includedApps[i].Instance;
            AlfaDataSet ds = GetDataSet(appInst, classShowProps, classSortProps);
            if (ds.Count != 0)
            {
              ds.JoinColumns("LevelID,Name", "Name");
              ds.RemoveColumn("LevelIDNum");
              // The header row is appended last, so Count - 1 addresses it when its Name is
              // written.
              AlfaDataSetRow row = dsSupportedProcess.AddEmptyRow();
              row.Reference = appInst.Reference;
              string refImg = Cntx.GetStrValue(appInst, "Name");
              dsSupportedProcess.PutValue(dsSupportedProcess.Count - 1, "Name", refImg);
              row.AddRows(ds.Rows);
              // IsTree becomes true only when at least one component contributes processes.
              dsSupportedProcess.IsTree = true;
            }
          }
        }
        #endregion
        dsSupportedProcess.Info = new AlfaDataSetInfo();
        dsSupportedProcess.Info.FixedColCount = vx.NumberOfFixedColumns;
        AlfaClass appClass = Cntx.FindClassByName("BusinessProcess");
        for (int i = 0; i < dsSupportedProcess.Columns.Count; i++)
        {
          // A column with no matching BusinessProcess property gets no caption or width info.
          AlfaProperty prop = appClass.GetProperty(dsSupportedProcess.Columns[i]);
          if (prop != null)
            dsSupportedProcess.Info.CreateColInfo(
              Cntx.GetPropertyCaption(appClass, prop, true),
              i, AlfaDataSet.GetDataSetColDefaultWidth(prop));
        }
        dsSupportedProcess.SortColumns.Clear();
        if (dsSupportedProcess.IsTree)
        {
          // In tree mode, tree level 2 is used and all rows start expanded.
          dsSupportedProcess.Info.TreeLevel = 2;
          dsSupportedProcess.ExpandAllRows();
        }
        dsSupportedProcess.TreeInfoType = DSTreeInfoType.RowId;
        anObject.DataSet = dsSupportedProcess;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    private AlfaDataSet GetDataSet(AlfaInstance anInst, string aShowProps, string aSortProps)
    {
      AlfaRefArray bizProcessRefs = this.Cntx.GetRefArrayValue(anInst, "Processes");
      return this.Cntx.GetDataSet(bizProcessRefs, aShowProps, aSortProps);
    }
  }
}
