/*
 * Handles a view that links an object to one vendor product. GetVendorProduct reads the
 * VendorProduct reference of the base object and loads that product's name, version and edition,
 * plus its vendor's name, into a data set with translated column captions. OnAddInstance stores
 * the chosen product on the base object and copies that product's Vendor with it. OnDetachInstance
 * clears both fields together. The bInitialized field makes the button and global setup run only
 * on the first data request handled by this instance.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class COM_VendorProduct_ViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Stays true for the rest of this handler's life, so EnableButtons and the global
        /// assignment below run at most once per instance.
        /// </summary>
        bool bInitialized = false;
        public COM_VendorProduct_ViewHandler()
        {
        }
        
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void GetVendorProduct(AlfaPresentationDataSet anObj)
        {
            try
            {
                if (!bInitialized)
                {
                    bInitialized = true;
                    EnableButtons(anObj);
                    anObj.Globals["TechnopediaCategoryClass"] = "ComponentCategory";
                }

                // Cleared before anything else, so an empty reference or a failing query leaves no
                // data set from an earlier call.
                anObj.DataSet = null;
                AlfaReference vendorProductRef = Cntx.GetRefValue(anObj.BaseReference, "VendorProduct");
                if (!vendorProductRef.IsEmpty)
                {
                    AlfaSql sql = new AlfaSql("VendorProduct", "VendorProduct.Name,VendorProduct.Version,VendorProduct.Edition,Vendor.Name", "VendorProduct.Name,VendorProduct.Version,VendorProduct.Edition,Vendor.Name");
                    // A left join keeps the product row even when its Vendor field matches no
                    // vendor row.
                    sql.Join = "LEFTJOIN Vendor ON VendorProduct.Vendor = Vendor.REFSTR";
                    // Single quotes are doubled so the reference text stays inside the SQL
                    // literal; for example, a'b becomes a''b.
                    sql.Where = String.Format("VendorProduct.REFSTR = '{0}'", Convert.ToString(vendorProductRef).Replace("'", "''"));
                    AlfaDataSet ds = Cntx.GetDataSet(sql);
                    // A new info object is created, and each caption is tied to the column index
                    // that GetColIndex finds for its field.
                    ds.Info = new AlfaDataSetInfo();

                    ds.Info.CreateColInfo(SolTr.Translate("Vendor Product Name"), ds.GetColIndex("VendorProduct.Name"));
                    ds.Info.CreateColInfo(SolTr.Translate("Vendor Product Version"), ds.GetColIndex("VendorProduct.Version"));
                    ds.Info.CreateColInfo(SolTr.Translate("Vendor Product Edition"), ds.GetColIndex("VendorProduct.Edition"));
                    ds.Info.CreateColInfo(SolTr.Translate("Vendor"), ds.GetColIndex("Vendor.Name"));



                    anObj.DataSet = ds;
                }
            }
            catch (Exception exc)
            {
                // Errors go to the presentation object's error state and are not rethrown to the
                // caller.
                anObj.ErrorState.Set(exc, AppError.Error);
            }
        }

        
        [AlfaMethod("ViewHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObj, AlfaActionInfo anInfo)
        {
            try
            {
                // If no updatable instance comes back, neither field is touched.
                AlfaInstance instance = Cntx.GetInstanceForUpdate(anObj.BaseReference);
                if (instance != null)
                {
                    // anInfo.Reference is the product the user picked, and its own Vendor is read
                    // next so the two fields agree.
                    instance.PutValue("VendorProduct", anInfo.Reference);
                    AlfaReference vendorRef = Cntx.GetRefValue(anInfo.Reference, "Vendor");
                    // A product with no vendor clears Vendor, so no vendor from an earlier product
                    // is kept.
                    if (vendorRef.IsEmpty)
                        instance.ClearValue("Vendor", false);
                    else
                        instance.PutValue("Vendor", vendorRef);
                }
            }
            catch (Exception exc)
            {
                anObj.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObj, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaInstance instance = Cntx.GetInstanceForUpdate(anObj.BaseReference);
                if (instance != null)
                {
                    // Both fields are cleared as a pair, which undoes what OnAddInstance writes.
                    instance.ClearValue("VendorProduct", false);
                    instance.ClearValue("Vendor", false);
                }
            }
            catch (Exception exc)
            {
                anObj.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Hides AddFromTechnopedia when the TechnopediaManager built for this context is not
        /// active; if the view has no such button, nothing changes.
        /// </summary>
        void EnableButtons(AlfaPresentationObject anObj)
        {
            AlfaButton btn = anObj.FindButtonByName("AddFromTechnopedia");
            if (btn != null && !new TechnopediaManager(Cntx).IsActive)
                btn.Visible = false;
        }

    }
}
