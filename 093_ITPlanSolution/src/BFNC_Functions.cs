/*
 * Manages a list of business functions attached to an object. On data load it removes the
 * ImportCapabilityMap button unless the solution's business function type is "Capability". It
 * sends the SplitFunction and MergeFunction actions to their own views and passes every other
 * action to the base handler. Errors from either handler are recorded on the presentation object's
 * error state instead of propagating.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class BFNC_Functions : ObjectRelationDataSet
	{
		public BFNC_Functions()
		{
		}

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData( AlfaPresentationDataSet anObject )
		{			
			try
			{
				base.OnGetData( anObject );
				// The base load runs first, so the button tree exists before the import button is
				// looked up; if the button is not in the tree, nothing is removed.
				if (SolutionOptionsManager.GetOptions(Cntx).BusinessFunctionType != "Capability") { 
					AlfaButton importButton = anObject.FindButtonByName("ImportCapabilityMap");
					if (importButton != null) {
						anObject.RootButton.RemoveChildButton(importButton);
                    }
                }
			}	
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
            base.OnAddInstance(anObject, anInfo);
		}

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
                switch (anInfo.Name)
                {
                    case "SplitFunction":
                        // For these two actions only the target view is set, and the base handler
                        // is not called.
                        anInfo.View = "BusinessFunctionSplit";
                        break;
                    case "MergeFunction":
                        anInfo.View = "BusinessFunctionMerge";
                        break;
                    default:
					    base.OnExecuteAction(anObject,anInfo);
                        break;
                }
			}	
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}
    }
}
