/*
 * Lists the objects of one category through the ObjectRelationDataSet base and adds Technopedia
 * support. On the first load it adjusts the Technopedia buttons and, when the category has a
 * TP_ID, stores the category class and that id in the presentation object's Globals. An object
 * created from Technopedia is then linked to this category through its own Category relation,
 * unless it already points there.
 */
using System;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ICTOC_ICTObjectsDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Set before the first-load work runs, so that work happens once per handler instance,
        /// even when it throws.
        /// </summary>
        private bool bInitialized = false;
        /// <summary>
        /// Holds the category's TP_ID read on the first load; an empty string means no Technopedia
        /// globals are stored.
        /// </summary>
        private string tp_id = "";

        public ICTOC_ICTObjectsDataSet()
        {

        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (!bInitialized)
                {
                    bInitialized = true;
                    VendorProductManager.CheckTechnopediaButtons(Cntx, anObject);
                    tp_id = Cntx.GetStrValue(anObject.BaseReference, "TP_ID");
                    if (tp_id != "")
                    {
                        anObject.Globals["TechnopediaCategoryClass"] = "ICTObjectCategory";
                        anObject.Globals["TechnopediaCategory"] = tp_id;
                    }
                }
                base.OnGetData(anObject);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // When EnableAction is set, the call goes straight to the base and none of the
            // relation logic below runs.
            if (anInfo.EnableAction)
            {
                base.OnAddInstance(anObject, anInfo);
                return;
            }

            try
            {
                switch (anInfo.Name)
                {
                    case "CreateFromTechnopedia_HW":
                    case "CreateFromTechnopedia":
                        AlfaReference category = Cntx.GetRefValue(anInfo.Reference, "Category");
                        // The relation is added when Category is empty or points at another
                        // object; an existing link to this category is left as it is.
                        if (category.IsEmpty || !category.Equals(anObject.BaseReference))
                        {
                            Cntx.AddRelation(anInfo.Reference, "Category", anObject.BaseReference);
                        }
                        break;
                    default:
                        base.OnAddInstance(anObject, anInfo);
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }
    }
}
