/*
 * Handles component view actions and passes the creation of versions, copies and
 * vendor-product-based components to ComponentManager. When a presentation object is initialised,
 * the view's base object is inspected and lookup hints are stored in the presentation object's
 * Globals: a category id, a manufacturer id or a ProductInfo. These hints are written through the
 * tp_id and tpInfo fields inherited from CaptureTP_ArtifactReport. Actions that build a new
 * version read the source component through GetSelectedComponent, which throws when nothing is
 * selected. Errors are caught and stored in the presentation object's error state.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;


namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CaptureComponentsReport : CaptureTP_ArtifactReport
    {
        public CaptureComponentsReport() { }

        protected override void InitPresentationObject(AlfaPresentationObject anObject)
        {
            // The base initialisation runs first, and then the Globals hints for the vendor
            // product lookup are added on top.
            base.InitPresentationObject(anObject);
            SetBaseObjectContext(anObject);
        }

        /// <summary>
        /// The override is empty, so the inherited create handling is replaced and creating a
        /// component makes no manager call here.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("ViewHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "CreateNewVersion": 
                    case "CreateNewVersionSimple": 
                        {
                            ComponentManager mngr = new ComponentManager(Cntx);
                            mngr.CreateNewVersion(aSrcRef, anInfo.Reference);
                            // After the version is made, the view is told to continue with a
                            // Create operation and to show a translated confirmation message.
                            anInfo.NextOperation = ButtonOperation.Create;
                            anInfo.Message = SolTr.Translate("A new version of the component has been created.");
                            break;
                        }
                    case "CreateAsCopy":
                        {
                            AlfaInstance srcInst = Cntx.GetInstance(aSrcRef);
                            if (srcInst == null) throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));

                            ComponentManager mngr = new ComponentManager(Cntx);
                            mngr.CreateComponentAsCopy(srcInst, anInfo.Instance);
                            break;
                        }
                    // The hardware and plain lookup variants take the same path: aSrcRef points to
                    // a vendor product, whose data is copied into the new instance.
                    case "CreateFromTechnopedia_HW":
                    case "CreateFromTechnopedia":
                        {
                            AlfaInstance technopediaVendorProduct = Cntx.GetInstance(aSrcRef);
                            if (technopediaVendorProduct == null)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                            }
                            ComponentManager mngr = new ComponentManager(Cntx);
                            mngr.CopyComponentFromVendorProduct(Cntx, anInfo.Instance, technopediaVendorProduct);
                            break;
                        }
                }
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }
        
        [AlfaMethod("ViewHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                 switch (anInfo.Name)
                 {
                     // This uses the same swap as in the applications view: the original target is
                     // kept under MergeWithObject and the action continues with the single
                     // selected row. Any other selection count ends the handler without changes.
                     case "CopyFromComponent":
                         AlfaRefArray selection = anObject.GetSelection();
                         if (selection.Count != 1)
                         {
                             return;
                         }
                         anObject.Globals["MergeWithObject"] = anInfo.Reference;
                         anInfo.Reference = selection[0];
                         break;
                     case "CreateNewVersionWithTechnopedia_HW":
                     case "CreateNewVersionWithTechnopedia":
                         // Here anInfo.Reference is the chosen vendor product, and the selected
                         // component is the source of the new version.
                         AlfaInstance vendorProduct = Cntx.GetInstance(anInfo.Reference);
                         if (vendorProduct == null)
                         {
                             throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                         }
                         AlfaReference srcComponentRef = GetSelectedComponent(anObject);
                         ComponentManager mngr = new ComponentManager(Cntx);
                         AlfaInstance newDraft = mngr.CreateNewVersionWithVendorProduct(srcComponentRef, anInfo.Reference);
                         // The new draft replaces both the instance and the reference in anInfo,
                         // so later steps act on the draft and not on the vendor product.
                         anInfo.Instance = newDraft;
                         anInfo.Reference = newDraft.Reference;
                         break;
                 }
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }

        [AlfaMethod("ViewHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                ComponentManager mngr = new ComponentManager(Cntx);
                mngr.DeleteComponent(anInfo.Reference);
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // This switch is on the button name, not the action name. Before the selector
                // opens, CheckNextVersion runs on the selected component, so any error it raises
                // is recorded before a vendor product is picked.
                switch (anInfo.Button.Name)
                {
                    case "CreateNewVersionWithTechnopedia_HW":
                    case "CreateNewVersionWithTechnopedia":
                        {
                            AlfaReference compRef = GetSelectedComponent(anObject);
                            AlfaInstance instComponent = Cntx.GetInstance(compRef);
                            ComponentManager mngr = new ComponentManager(Cntx);
                            mngr.CheckNextVersion(instComponent);
                            break;
                        }
                }
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }

        /// <summary>
        /// Returns the first selected reference. Extra selected rows are ignored, and an empty
        /// selection throws a translated error.
        /// </summary>
        protected AlfaReference GetSelectedComponent(AlfaPresentationObject anObject)
        {
            AlfaRefArray selection = anObject.GetSelection();
            if (selection.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("Component not selected."));
            return selection[0];
        }

        /// <summary>
        /// Sets a lookup hint chosen by the class name of the view's base object. For example, a
        /// Vendor whose TP_ID is "X" sets TechnopediaManufacturer to "X". If no class-specific hint
        /// is set and the class has a Name property with a non-empty value, a ProductInfo holding
        /// only that name is stored under TechnopediaProduct.
        /// </summary>
        protected void SetBaseObjectContext(AlfaPresentationObject anObject)
        {
            AlfaReference obRef = anObject.BaseReference;
            // An empty base reference or an unknown class id leaves Globals untouched.
            if (obRef.IsEmpty) return;

            AlfaClass cl = Cntx.ModelSource.FindClassById(obRef.ClassId);
            if (cl == null) return;
            
            bool tpContextFound = false;
            switch (cl.Name)
            {
                case "ComponentCategory":
                {
                    // The TP_ID value is kept in the inherited tp_id field as well as in Globals.
                    tp_id = Cntx.GetStrValue(obRef, "TP_ID");
                    if (tp_id != "")
                    {
                        anObject.Globals["TechnopediaCategoryClass"] = "ComponentCategory";
                        anObject.Globals["TechnopediaCategory"] = tp_id;
                        tpContextFound = true;
                    }
                    break;
                }
                case "ICTObject":
                {
                    tpContextFound = SetICTObjectContext(anObject);
                    break;
                }
                case "Vendor":
                {
                    tp_id = Cntx.GetStrValue(obRef, "TP_ID");
                    if (!string.IsNullOrEmpty(tp_id))
                    {
                        anObject.Globals["TechnopediaManufacturer"] = tp_id;
                        tpContextFound = true;
                    }
                    break;
                }
            }

            // This fallback also runs for ICTObject rows with an empty name and for categories or
            // vendors without a TP_ID.
            if (!tpContextFound && cl.HasProperty("Name"))
            {
                string name = Cntx.GetStrValue(obRef, "Name");
                if (!name.IsEmptyOrNull())
                {
                    tpInfo = new TechnopediaManager.ProductInfo();
                    tpInfo.Name = name;
                    anObject.Globals["TechnopediaProduct"] = tpInfo;
                }
            }
        }

        /// <summary>
        /// Reads the name and the two TP columns of the ICTOBJECT row that matches the base
        /// reference. It returns true only when a row exists and its name is non-empty, and then
        /// stores the filled ProductInfo under TechnopediaProduct. A fresh ProductInfo is assigned
        /// to tpInfo even when false is returned, and the caller's name fallback then replaces it.
        /// </summary>
        private bool SetICTObjectContext(AlfaPresentationObject anObject)
        {
            string sql = "SELECT NAME,TP_ID,TP_TYPE FROM ICTOBJECT WHERE REFSTR = " + anObject.BaseReference.ToSqlString();
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            tpInfo = new TechnopediaManager.ProductInfo();
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                // Only the first row is read, and the column indexes 0, 1 and 2 follow the SELECT
                // list: NAME, TP_ID, TP_TYPE.
                tpInfo.Name = ds[0].GetString(0, true);
                if (tpInfo.Name != "")
                {
                    tpInfo.Id = ds[0].GetString(1, true);
                    tpInfo.Type = ds[0].GetString(2, true);
                    anObject.Globals["TechnopediaProduct"] = tpInfo;
                    return true;
                }
            }
            return false;
        }
    }
}
