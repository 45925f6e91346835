using System;
using QuanoLix;
using TorlafenCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Contains methods that passes data which are relevant to the IT Strategy
    /// </summary>
    [TorlafenClass("PresentationObjectHandler")]
    public class ITS_Objects : ObjectRelationDataSet
    {
        /// <summary>
        /// This is called when an instance should be duplicated
        /// </summary>
        /// <param name="anObject">parent object</param>
        /// <param name="anInfo"> Action info</param>
        /// <param name="aSrcRef"> Source refference</param>
        [TorlafenMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(TorlafenPresentationObject anObject, TorlafenActionInfo anInfo, TorlafenReference aSrcRef)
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
        [TorlafenMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(TorlafenPresentationObject anObject, TorlafenActionInfo anInfo)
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
