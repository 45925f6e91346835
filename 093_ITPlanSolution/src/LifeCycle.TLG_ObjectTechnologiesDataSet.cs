/*
 * Handles actions on an object's technology list: "ShiftTime" prepares a lifecycle shift for the
 * current selection, other actions go to the inherited handling, and exceptions are stored in the
 * error state.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClassAttribute("PresentationObjectHandler")]
    public class TLG_ObjectTechnologiesDataSet : ObjectRelationDataSet
	{     
		[AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if(anInfo.Name == "ShiftTime")
				{
					ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
				}
				else
				{
					base.OnExecuteAction(anObject, anInfo);

				}
            }
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
    }
}
