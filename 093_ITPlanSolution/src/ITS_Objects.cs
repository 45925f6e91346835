using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Contains methods that passes data which are relevant to the IT Strategy
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ITS_Objects : ObjectRelationDataSet
    {
        /// <summary>
        /// This is called when an instance should be duplicated
        /// </summary>
        /// <param name="anObject">parent object</param>
        /// <param name="anInfo"> Action info</param>
        /// <param name="aSrcRef"> Source refference</param>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Duplicating a strategy copies it through the strategy manager from the source
                // reference.
                ITStrategyManager.CreateITStrategyAsCopy(Cntx, anInfo.Instance, aSrcRef);
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// This occurs when the system attempts to delete the specified reference. 
        /// </summary>
        /// <param name="anObject">parent object</param>
        /// <param name="anInfo"> Action info</param>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Deletion goes through the strategy manager instead of the default delete.
                ITStrategyManager.DeleteITStrategy(Cntx, anInfo.Reference);
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }
    }
}
