/*
 * After the base class creates a diagram view item, the item's ClassName is copied from the base
 * object, with the stereotype appended after a colon when one is set.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class SettingsDiagramViewItemsDataSet : ObjectRelationDataSet
    {
        public SettingsDiagramViewItemsDataSet()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            base.OnCreateInstance(anObject, anInfo);

            try
            {
                AlfaInstance inst = anInfo.Instance;
                string clsName = Cntx.GetStrValue(anObject.BaseReference, "ClassName");
                string stereotype = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
                // Example: ClassName Application and Stereotype Core give Application:Core; an
                // empty stereotype leaves Application.
                if (stereotype != "")
                    clsName += ":" + stereotype;
                inst.PutValue("ClassName", clsName);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

    }
}
