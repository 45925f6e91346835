using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Data set handler for data set v_DGRMV_Roots of class DGRMV_Roots.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class DGRMV_Roots : ObjectRelationDataSet
    {
        /// <summary>
        /// This is create instance.
        /// </summary>
        public DGRMV_Roots()
            : base()
        {
        }

        /// <summary>
        /// Called when a new instance is added to the data set.
        /// </summary>
        /// <remarks>Default implementation performs the CREATE action on the new instance.</remarks>
        /// <param name="anObject">The presentation object that called the method.</param>
        /// <param name="anInfo">An action info object containing additional information about the event.</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
			// Any failure is reported through the presentation object's error state instead of
			// being rethrown, so relations added before the failure stay in place.
			try
			{
				// Only the "AddUserProfiles" action is handled here; every other add falls through
				// to the default CREATE behaviour.
				if(anInfo.Name == "AddUserProfiles")
				{
					AlfaDataSet aDataSet = ((PageableDataSetBasedPO)anObject).DataSet;
					// Each selected row receives every profile in the reference block, so three
					// selected roots and two profiles give six relations.
					for(int i=0; i<aDataSet.Count; i++)
					{
						if(aDataSet[i].IsSelected)
						{
							AlfaReference aRef = aDataSet[i].Reference;
							for(int j=0;j<anInfo.RefBlock.Count;j++)
								Cntx.AddRelation(aRef, "UserProfiles", anInfo.RefBlock[j]);
						}
					}
				}
				else{
					base.OnAddInstance(anObject, anInfo);
				}
			}
			catch(Exception aExc)
			{
				anObject.ErrorState.Set(aExc, AppError.Error);
			}
        }

        /// <summary>
        /// Called when a user triggers an action.
        /// </summary>
        /// <param name="anObject">The presentation object that called the method.</param>
        /// <param name="anInfo">An action info object containing additional information about the event.</param>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
			try
			{
				// Only "ClearUserProfiles" is handled here; other actions go to the base handler.
				if(anInfo.Name == "ClearUserProfiles")
				{
					AlfaDataSet aDataSet = ((PageableDataSetBasedPO)anObject).DataSet;
					for(int i=0; i<aDataSet.Count; i++)
					{
						if(aDataSet[i].IsSelected)
						{
							AlfaReference aRef = aDataSet[i].Reference;
							// The current profiles are read once per root, and every one of them
							// is then removed from that root.
							AlfaRefArray aArray = Cntx.GetRefArrayValue(aRef, "UserProfiles");
							for(int j=0;j<aArray.Count;j++)
								Cntx.RemoveRelation(aRef, "UserProfiles", aArray[j]);
						}
					}
				}
				else{
					base.OnExecuteAction(anObject, anInfo);
				}
			}
			catch(Exception aExc)
			{
				anObject.ErrorState.Set(aExc, AppError.Error);
			}
        }
    }
}
