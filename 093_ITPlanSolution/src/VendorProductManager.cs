/*
 * Static helpers for vendor products, built on the ICT object versioning base class. Deletion goes
 * through the shared ICT object routine. Versioning copies a product into a new planned version,
 * recursively creating new versions of its sub-products and then copying its lifecycle and
 * indicators. The move helpers shift sub-products, components, standard platforms and technologies
 * from one product to another without creating duplicate links. Button setup shows the Technopedia
 * import buttons only while that integration is active.
 */
using QuanoLix;
using System;
using AlfaCore;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
    public class VendorProductManager : ICTObjectVersionManager
    {
        public VendorProductManager(IAlfaContext aCntx) : base(aCntx) { }

        public static void DeleteVendorProduct(IAlfaContext aCntx, AlfaReference aRef)
        {
            ICTObjectManager.OnDeleteICTObject(aCntx, aRef);
        }

        // e.g erase category relations to subproducts and add new relation if newCatRef is not empty
        public static void ChangeVendorProductCategory(IAlfaContext aCntx, AlfaReference aProductRef, AlfaReference oldCatRef, AlfaReference newCatRef)
        {
            // The first entry of the recursive ConsistsOf result is dropped, so only the remaining
            // entries are recategorized. Old and new categories are handled in separate passes;
            // when both are set and equal, the relation is removed and then added again.
            AlfaRefArray subRefs = aCntx.GetAllObjectsRecursive(aProductRef, "ConsistsOf");
            subRefs.RemoveAt(0);
            if (!oldCatRef.IsEmpty)
            {
                for (int i = 0; i < subRefs.Count; i++)
                {
                    aCntx.RemoveRelation(subRefs[i], "Category", oldCatRef);
                }
            }
            if (!newCatRef.IsEmpty)
            {
                for (int i = 0; i < subRefs.Count; i++)
                {
                    aCntx.AddRelation(subRefs[i], "Category", newCatRef);
                }
            }
        }
        /// <summary>
        /// Turns toRef into the next version of fromRef. It copies the artifact properties and the
        /// listed fields, assigns the next version string and sets the plan state. It then builds
        /// new versions of the sub-products and copies the lifecycle and indicators.
        /// </summary>
        public static void CreateNewVersion(IAlfaContext aCntx, AlfaReference fromRef, AlfaReference toRef)
        {
            AlfaModelSource mSrc = ((AlfaContext)aCntx).ModelSource;
            AlfaInstance fromObject = mSrc.GetActualInstance(fromRef);
            AlfaInstance toObject = mSrc.GetActualInstance(toRef);
            SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(fromObject, toObject, false);
            mSrc.CopyInstance(fromObject, toObject, "ShortName,Version,StartDate,EndDate,ICTObject,Domain,Owner,Vendor,StandardPlatforms,Category,Technologies");

            string strVersion = CommonUtil.CreateNextVersionString(aCntx, fromObject);
            aCntx.PutValue(toObject, "Version", strVersion);
            // When the source has an end date, the new version starts the day after that date and
            // runs for five years; a source ending on day D gives D+1 to D+1 plus five years.
            // DateTime.MinValue means no end date, and the copied dates then stay.
            DateTime fromEndDate = aCntx.GetDateTimeValue(fromObject, "EndDate");
            if (fromEndDate != DateTime.MinValue)
            {
                fromEndDate = fromEndDate.AddDays(1.0);
                aCntx.PutValue(toObject, "StartDate", fromEndDate);
                aCntx.PutValue(toObject, "EndDate", fromEndDate.AddYears(5));
            }
            toObject.PutValue("ObjectState", ObjectStateManager.GetPlanStateName(aCntx));

            //-- Handle ConsistsOf
            AlfaRefArray fromSubProductsRefs = aCntx.GetRefArrayValue(fromObject, "ConsistsOf");
            // ConsistsOf is not in the copied field list. Instead, each actual sub-product gets
            // its own new VendorProduct version through a recursive call and is linked under the
            // new product, so the whole sub-tree is duplicated. Sub-products whose actual instance
            // cannot be loaded are skipped.
            if (fromSubProductsRefs.Count > 0)
            {
                AlfaInstRefArray fromSubProductInstArr = new AlfaInstRefArray(fromSubProductsRefs);
                aCntx.ModelSource.GetActualInstances(fromSubProductInstArr);
                fromSubProductInstArr.RemoveNullInstances();
                for (int i = 0; i < fromSubProductInstArr.Count; i++)
                {
                    AlfaInstance fromSubProdInst = fromSubProductInstArr[i].Instance;
                    AlfaInstance toSubProdInst = aCntx.CreateInstance("VendorProduct");
                    CreateNewVersion(aCntx, fromSubProdInst.Reference, toSubProdInst.Reference);
                    aCntx.ModelSource.AddRelation(toObject, "ConsistsOf", toSubProdInst);
                }
            }

            // Handle StandardLifeCycle
            ObjectLifeCycleManager.CopyLifeCycle(aCntx, fromObject.Reference, toObject.Reference);

            //Handle Indicators
            EvaluationManager evMgr = new EvaluationManager(aCntx);
            evMgr.CopyIndicators(fromObject.Reference, toObject.Reference);
        }

        /// <summary>
        /// Each Technopedia import button is shown only when the integration is active. The manager
        /// is created only if at least one of the buttons exists, and missing buttons are ignored.
        /// </summary>
        public static void CheckTechnopediaButtons(IAlfaContext aCntx, AlfaPresentationObject anObj)
        {
            AlfaButton button1 = anObj.FindButtonByName("CreateFromTechnopedia");
            AlfaButton button2 = anObj.FindButtonByName("CreateFromTechnopedia_HW");
            if (button1 != null || button2 != null)
            {
                TechnopediaManager tManager = new TechnopediaManager(aCntx);
                if (button1 != null)
                    button1.Visible = tManager.IsActive;
                if (button2 != null)
                    button2.Visible = tManager.IsActive;
            }
        }

        /// <summary>
        /// Removes the sub-product from the old parent's ConsistsOf and adds it to the new
        /// parent's. Any null argument makes the call do nothing.
        /// </summary>
        public static void MoveSubProduct(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst, AlfaInstance aPrd)
        {
            if (fromInst == null || toInst == null || aPrd == null)
                return;
            var mSrc = aCntx.ModelSource;
            mSrc.RemoveRelation(fromInst, "ConsistsOf", aPrd);
            mSrc.AddRelation(toInst, "ConsistsOf", aPrd);
        }
        /// <summary>
        /// A component points to its product through its VendorProduct value, so only that value
        /// changes; fromInst is checked for null but not otherwise used.
        /// </summary>
        public static void MoveComponent(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst, AlfaInstance anObj)
        {
            if (fromInst == null || toInst == null || anObj == null)
                return;

            anObj.PutValue("VendorProduct", toInst.Reference);
        }
        /// <summary>
        /// Removes the platform from the source product and adds it to the target only if the
        /// target does not already list it, so the target never ends up with a duplicate.
        /// </summary>
        public static void MoveStandardPlatform(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst, AlfaInstance anObj)
        {
            if (fromInst == null || toInst == null || anObj == null)
                return;
            var mSrc = aCntx.ModelSource;
            mSrc.RemoveRelation(fromInst, "StandardPlatforms", anObj);
            
            AlfaRefArray toPlatArr = aCntx.GetRefArrayValue(toInst, "StandardPlatforms");
            if(!toPlatArr.Contains(anObj.Reference))
                mSrc.AddRelation(toInst, "StandardPlatforms", anObj);
        }
        /// <summary>
        /// Works like MoveStandardPlatform, but for the Technologies relation.
        /// </summary>
        public static void MoveTechnology(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst, AlfaInstance anObj)
        {
            if (fromInst == null || toInst == null || anObj == null)
                return;
            var mSrc = aCntx.ModelSource;
            mSrc.RemoveRelation(fromInst, "Technologies", anObj);
            
            AlfaRefArray toRefArr = aCntx.GetRefArrayValue(toInst, "Technologies");
            if (!toRefArr.Contains(anObj.Reference))
                mSrc.AddRelation(toInst, "Technologies", anObj);
        }
    }
}
