/*
 * Lists the top-level compliance control instances of the control set instance at the base
 * reference. Columns and sort order come from the view definition for ComplianceControl. The
 * manager is created on the first data request and kept for later calls.
 */
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class CMPLI_ControlsDataSet : ObjectRelationDataSet
  {
    protected ComplianceManager manager;
    
    public CMPLI_ControlsDataSet()
    {
    }
    
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try {
        if (manager == null)
          manager = SolutionFactory.CreateComplianceManager(Cntx);
        ReadDefinition(anObject);
        string strProps = vx.GetClassShowProps("ComplianceControl");
        string sqlSortOrder = vx.GetClassSortProps("ComplianceControl");
        // The property and sort lists describe ComplianceControl, the joined table, while the
        // query's main table is ComplianceControlInstance.
        strProps = CommonUtil.AddClass4Query("ComplianceControl", strProps);
        sqlSortOrder = CommonUtil.AddClass4Query("ComplianceControl", sqlSortOrder);
        AlfaSql sql = new AlfaSql("ComplianceControlInstance", strProps, sqlSortOrder);
        sql.Join = "INNERJOIN ComplianceControl ON ComplianceControlInstance.Control = ComplianceControl.RefStr";
        // BelongsTo IS NULL keeps only instances without a parent instance.
        sql.Where = "(AND ComplianceControlInstance.BelongsTo IS NULL ComplianceControlInstance.CSInstance CONTAINS " + 
                    anObject.BaseReference.ToSqlString()+")";
        AlfaDataSet dsCtrl = Cntx.GetDataSet(sql);
        dsCtrl.Info = new AlfaDataSetInfo();
        dsCtrl.Info.FixedColCount = vx.NumberOfFixedColumns;
        AlfaClassEntry ce = vx.Entries.Find("ComplianceControl");
        // Column layout is built only when the view defines an entry for ComplianceControl.
        if (ce != null)
          CommonUtil.CreateDataSetInfo(Cntx, dsCtrl, ce);
        ((PageableDataSetBasedPO)anObject).DataSet = dsCtrl;
      }
      catch (Exception e)
      { 
        anObject.ErrorState.Set(e);
      }
    }
  }

}
