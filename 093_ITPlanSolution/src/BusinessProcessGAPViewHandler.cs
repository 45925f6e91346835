/*
 * Supplies a control with the business process hierarchy as a tree, built from the processes that
 * belong to no other process, with an empty row first.
 */
namespace ITPlanSolution;

using AlfaCore;
using PrideRen;
using System;

[AlfaClass("ViewHandler")]
public class BusinessProcessGAPViewHandler : AlfaExecutable
{
    public BusinessProcessGAPViewHandler() { }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetProcesses(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            // Only top-level processes are queried, ordered by LevelIDNum, which is then removed;
            // CreateTreeDataSet gets just their references and expands them through ConsistsOf.
            AlfaSql processesSql = new AlfaSql("BusinessProcess", "LevelIDNum,LevelID,Name", "LevelIDNum");
            processesSql.Where = "BelongsTo IS NULL";

            AlfaDataSet processesDataSet = Cntx.GetDataSet(processesSql);
            processesDataSet.RemoveColumn(0);

            processesDataSet = CommonUtil.CreateTreeDataSet(Cntx, "BusinessProcess", "ConsistsOf", "LevelID,Name", "LevelIDNum", processesDataSet.GetRowsReferences());

            processesDataSet.InsertRow(0);
            aCtrl.DataSet = processesDataSet;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }
}
