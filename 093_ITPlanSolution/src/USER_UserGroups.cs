/*
 * Hands data loading to the ObjectRelationDataSet base handler unchanged, and records any
 * exception in the presentation object's ErrorState instead of letting it propagate.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
[AlfaClass ("PresentationObjectHandler")]
public class USER_UserGroups : ObjectRelationDataSet
{
	public USER_UserGroups () : base ()
	{
	}

	[AlfaMethod ("PresentationObjectHandler", "OnGetData")]
	public override void OnGetData (AlfaPresentationDataSet anObject)
	{
		try
		{
			base.OnGetData (anObject);
		}
		catch (Exception e)
		{
			anObject.ErrorState.Set (e, AppError.Error);
		}
	}
}
}
