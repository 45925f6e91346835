/*
 * Lists migration items through the base relation handling. An item created under a Project gets
 * that project as its Owner. Detaching an item that has an Owner deletes it instead of only
 * unlinking it.
 */
using System;
using PrideRen;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_Migrations : ObjectRelationDataSet
    {
        public PRJ_Migrations()
        { }

        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnCreateInstance(anObject, anInfo);
                string cName = Cntx.GetClassName(anObject.BaseReference);
                // Owner is set only when the base call produced an instance and the host object is
                // a Project.
                if ((anInfo.Instance != null) && (cName == "Project"))
                {
                    anInfo.Instance.PutValue("Owner", anObject.BaseReference);
                }
            }
            catch (Exception excp)
            {
                anObject.ErrorState.Set(excp, AppError.Error);
            }
        }

        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // An item with no Owner is simply unlinked by the base handler. An owned item is
                // deleted outright.
                if (Cntx.GetRefValue(anInfo.Reference, "Owner").IsEmpty)
                {
                    base.OnDetachInstance(anObject, anInfo);
                }
                else
                {
                    Cntx.DeleteInstance(anInfo.Reference);
                }
            }
            catch (Exception excp)
            {
                anObject.ErrorState.Set(excp, AppError.Error);
            }
        }

    } // end of PRJ_Migrations
}
