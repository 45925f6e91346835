/*
 * Lists the business services whose provider is the base object, each joined with its business
 * function. Columns are taken from the configured show-properties of both classes, and each column
 * header joins the class caption with the property caption. A "CreateNewServices" duplicate action
 * creates services from a source function instead of copying it.
 */
using System;


using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class ORG_ServicesDataSet : ObjectRelationDataSet
  {
    protected AlfaInstance baseInst;

    public ORG_ServicesDataSet()
    {
      // Clipboard support is turned off for this list.
      bAllowClipboard = false;
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // ReadDefinition runs first; the column lists and the fixed column count below are read
        // from vx.
        ReadDefinition(anObject);
        string funcCols = vx.GetClassShowProps("BusinessFunction");
        string serviceCols = vx.GetClassShowProps("BusinessService");

        // The prefixes make names such as "Name" into "BusinessFunction.Name", so both classes can
        // appear in one query. Function columns come first.
        AlfaStrArray arr = new AlfaStrArray(funcCols, ',');
        arr.AddPrefix("BusinessFunction.");
        AlfaStrArray arr2 = new AlfaStrArray(serviceCols, ',');
        arr2.AddPrefix("BusinessService.");
        arr.Add(arr2);

        AlfaSql sql = new AlfaSql("BusinessService", arr.ToCommaString());
        sql.Join = "INNERJOIN BusinessFunction ON BusinessService.Function = BusinessFunction.REFSTR";
        // Only services provided by the base object are listed.
        sql.Where = "BusinessService.Provider = '" + anObject.BaseReference + "'";
        AlfaDataSet ds = Cntx.GetDataSet(sql);
        // The data set is sorted on every column in column order.
        ds.SortColumns.Set(ds.Columns);

        // Column headers / captions (translated) are not the same as the actual column names

        ds.Info = new AlfaDataSetInfo();
        ds.Info.FixedColCount = vx.NumberOfFixedColumns;
        for (int i = 0; i < ds.Columns.Count; i++)
        {
          // Each column name is split at the dot back into class name and property name to look up
          // its caption.
          AlfaStrArray s = new AlfaStrArray(ds.Columns[i], '.');
          AlfaClass role = Cntx.FindClassByName(s[0]);
          AlfaProperty prop = role.GetProperty(s[1]);

          // Initial width of the column.
          int colw = AlfaDataSet.GetDataSetColDefaultWidth(prop);

          // The header is the translated class caption, a space, and the property caption; width
          // comes from the property default.
          ds.Info.CreateColInfo(role.Caption.TranslateMM() + " " + Cntx.GetPropertyCaption(role, prop, true), i, colw);
        }

        ((PageableDataSetBasedPO)anObject).DataSet = ds;
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error); 
      }
    }
    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
    {
      try
      {
        // Other action names do nothing here and leave the error state untouched.
        if (anInfo.Name == "CreateNewServices")
        {
          BusinessServiceManager.CreateBusinessServiceFromFunction(Cntx, anObject.BaseReference, aSrcRef, anInfo.Instance);
          // The state is set to Ok only after the service creation returned without throwing.
          anObject.ErrorState.Error = AppError.Ok;
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
