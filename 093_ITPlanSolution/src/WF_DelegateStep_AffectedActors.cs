/*
 * Limits the person selector used when delegating a step to the classes stored in the base
 * object's Arg value. When Arg is empty, no class filter is added.
 */
using System;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for WF_DelegateStep_AffectedActors.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class WF_DelegateStep_AffectedActors : ObjectRelationDataSet
	{
		public WF_DelegateStep_AffectedActors() : base()
		{
		}

		
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string classes = Cntx.GetStrValue(anObject.BaseReference, "Arg");
				if (classes != "")
					anInfo.SelectorInfo.AddClassSql("Person", classes);
			}
			catch (System.Exception ex)
			{
				// Only the exception message is recorded on the presentation object.
				anObject.ErrorState.SetError(ex.Message);
			}
		}
	}

}
