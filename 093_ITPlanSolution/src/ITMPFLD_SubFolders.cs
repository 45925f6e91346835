/*
 * Handles subfolders of a master plan folder. New and duplicated folders take the master plan
 * recorded on the parent folder. Duplication copies the source folder's map contents and prefixes
 * its name, and the selector lists only folders of that same master plan. Unlike the root handler,
 * the base reference here is a folder, so the master plan is read from its ITMasterPlan field.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;


namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ITMPFLD_SubFolders: ObjectRelationDataSet
	{
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnCreateInstance(anObject, anInfo);

                // A new subfolder inherits the parent folder's ITMasterPlan, which puts it in the
                // set the selector below filters on.
                AlfaReference refMP = Cntx.GetRefValue(anObject.BaseReference, "ITMasterPlan");
                Cntx.PutValue(anInfo.Instance, "ITMasterPlan", refMP);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.None);
            }
        }

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				base.OnDuplicateInstance(anObject, anInfo, aSrcRef);

                AlfaInstance instTemplate = Cntx.ModelSource.GetActualInstance(aSrcRef);
                // A missing source throws inside the try, so it is reported through ErrorState
                // after the base duplication has already run.
                if (instTemplate == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The source instance has not been found."));
                }

                AlfaInstance resInst = anInfo.Instance;
                AlfaReference mpRef = Cntx.GetRefValue(anObject.BaseReference, "ITMasterPlan");

                ITMasterPlanManager.CopyMapFolderFull(Cntx, instTemplate, resInst, mpRef, true);

                string strName = Cntx.GetStrValue(instTemplate, "Name");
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
                AlfaReference refMP = Cntx.GetRefValue(anObject.BaseReference, "ITMasterPlan");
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
