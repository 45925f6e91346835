/*
 * Lists the market products linked through Products to the base object. It also builds a tree for
 * each component in the object's AssignedComponents. The object's own products are tagged Level1.
 * Each component with products gets a header row carrying its reference and Name, and its products
 * are attached as child rows. Captions and widths come from MarketProduct properties, sort columns
 * are cleared, and any exception is recorded on the error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class COM_SupportedProducts : ObjectRelationDataSet
  {
    public COM_SupportedProducts()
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
        string classShowProps = vx.GetClassShowProps("MarketProduct");
        // Products are sorted by Name inside each group.
        string classSortProps = "Name";
        AlfaDataSet dsSupportedProduct = GetDataSet(appInst, classShowProps, classSortProps);
        if (dsSupportedProduct != null)
          dsSupportedProduct.SetRowsCategory("Level1");
        #region Products supported by the included applications
        AlfaRefArray includedAppRefs = Cntx.GetRefArrayValue(appInst, "AssignedComponents");
        if (includedAppRefs.Count > 0)
        {
          AlfaInstRefArray includedApps = new AlfaInstRefArray(includedAppRefs);
          Cntx.ModelSource.GetInstances(includedApps);
          // References whose instance could not be loaded are dropped before the loop.
          includedApps.RemoveNullInstances();
          for (int i = 0; i < includedApps.Count; i++)
          {
            // appInst is reused here and now holds the included component.
            appInst = includedApps[i].Instance;
            AlfaDataSet ds = GetDataSet(appInst, classShowProps, classSortProps);
            if (ds.Count != 0)
            {
              // The header row is appended last, so Count - 1 addresses it when its Name is
              // written.
              AlfaDataSetRow row = dsSupportedProduct.AddEmptyRow();
              row.Reference = appInst.Reference;
              string refImg = Cntx.GetStrValue(appInst, "Name");
              dsSupportedProduct.PutValue(dsSupportedProduct.Count - 1, "Name", refImg);
              row.AddRows(ds.Rows);
              // IsTree becomes true only when at least one component contributes products.
              dsSupportedProduct.IsTree = true;
            }
          }
        }
        #endregion
        dsSupportedProduct.Info = new AlfaDataSetInfo();
        dsSupportedProduct.Info.FixedColCount = vx.NumberOfFixedColumns;
        AlfaClass appClass = Cntx.FindClassByName("MarketProduct");
        for (int i = 0; i < dsSupportedProduct.Columns.Count; i++)
        {
          // A column with no matching MarketProduct property gets no caption or width info.
          AlfaProperty prop = appClass.GetProperty(dsSupportedProduct.Columns[i]);
          if (prop != null)
            dsSupportedProduct.Info.CreateColInfo(
              Cntx.GetPropertyCaption(appClass, prop, true),
              i, AlfaDataSet.GetDataSetColDefaultWidth(prop));
        }
        dsSupportedProduct.SortColumns.Clear();
        if (dsSupportedProduct.IsTree)
        {
          // In tree mode, tree level 2 is used and all rows start expanded.
          dsSupportedProduct.Info.TreeLevel = 2;
          dsSupportedProduct.ExpandAllRows();
        }
        dsSupportedProduct.TreeInfoType = DSTreeInfoType.RowId;
        anObject.DataSet = dsSupportedProduct;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    private AlfaDataSet GetDataSet(AlfaInstance anInst, string aShowProps, string aSortProps)
    {
      AlfaRefArray productRefs = this.Cntx.GetRefArrayValue(anInst, "Products");
      return this.Cntx.GetDataSet(productRefs, aShowProps, aSortProps);
    }
  }
}
