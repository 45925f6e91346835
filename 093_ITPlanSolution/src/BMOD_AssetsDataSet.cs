/*
 * Lists the assets owned by the base object with name, quantity and unit cost, and links each
 * newly created asset to that owner and to the owner's model. OnGetData stores the model in
 * modelRef, and OnCreateInstance reuses it, so a new asset gets the model read at the last data
 * load.
 */
using System;

using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BMOD_AssetsDataSet : AlfaExecutable
    {
        AlfaReference modelRef = AlfaReference.Empty;
        public BMOD_AssetsDataSet()
        { }

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public void OnInitObject(AlfaPresentationObject anObject)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Kept in the field because OnCreateInstance does not read the base object's model
                // itself.
                modelRef = Cntx.GetRefValue(anObject.BaseReference, "Model");
                AlfaSql aSql = new AlfaSql("BusinessModuleAsset", "Name,Quantity,Cost", "Name");
                aSql.Where = "Owner Contains " + anObject.BaseReference.ToSqlString();
                AlfaDataSet ds = Cntx.GetDataSet(aSql);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.Columns.IndexOf("Name"), 70);
                ds.Info.CreateColInfo(SolTr.Translate("Quantity"), ds.Columns.IndexOf("Quantity"), 10);

                // The monetary unit is appended to the caption, so a unit of EUR gives "Unit Cost
                // (EUR)"; the three column widths 70, 10 and 20 add up to 100.
                string edCaption = SolTr.Translate("Unit Cost") + " (" + Cntx.CustomUnitManager.MonetaryUnit + ")";
                ds.Info.CreateColInfo(edCaption, ds.Columns.IndexOf("Cost"), 20);

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }

        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The new asset is tied to the object whose list is shown and to the cached model.
                Cntx.AddRelation(anInfo.Reference, "Owner", anObject.BaseReference);
                Cntx.AddRelation(anInfo.Reference, "Model", modelRef);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
