/*
 * Handles master plan root folders in a relation list. Duplicating a folder copies the source
 * folder's map contents into the new folder under the master plan the list belongs to and prefixes
 * its name. The selector offers only folders of that master plan, and here the list's base
 * reference is used directly as the master plan.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;


namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ITMPFLD_Roots: ObjectRelationDataSet
	{
		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// The new instance is read from anInfo only after the base duplication has run.
				base.OnDuplicateInstance(anObject, anInfo, aSrcRef);

                AlfaInstance instTemplate = Cntx.ModelSource.GetActualInstance(aSrcRef);
                if (instTemplate == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The source instance has not been found."));
                }

                AlfaInstance resInst = anInfo.Instance;
                AlfaReference mpRef = anObject.BaseReference;

                ITMasterPlanManager.CopyMapFolderFull(Cntx, instTemplate, resInst, mpRef, true);

                string strName = Cntx.GetStrValue(instTemplate, "Name");
                // Name is written after the copy, so whatever the copy set, a source named
                // "Network" ends as "Copy of Network" with the prefix translated.
                strName = SolTr.Translate("Copy of") + " " + strName;
                Cntx.PutValue(resInst, "Name", strName);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.None);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
                AlfaReference refMP = anObject.BaseReference;
                AlfaSelectorInfo selInfo = anInfo.SelectorInfo;
                selInfo.AddClassSql("ITMasterPlanFolder", "ITMasterPlan Contains '" + refMP + "'");
			}
			catch (Exception ex) 
			{ 
				anObject.ErrorState.Set(ex, AppError.None);
			}
		}
	}
}
