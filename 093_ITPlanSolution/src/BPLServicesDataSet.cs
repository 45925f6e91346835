/*
 * Shows the Services referenced by the base object as a name and description grid sorted by name.
 * OnCreateInstance adds the instance named in the action to the base object's Services relation.
 * Both handlers record any exception on the presentation object instead of throwing it.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;


namespace ITPlanSolution
{
	[ AlfaClass("PresentationObjectHandler") ] 
	public class BPLServicesDataSet : AlfaExecutable
	{
		#region ================================================ Methods ==
		public BPLServicesDataSet() : base()
		{

		}

		[ AlfaMethod("PresentationObjectHandler", "OnGetData") ] 
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaRefArray refArr = Cntx.GetRefArrayValue(anObject.BaseReference, "Services");
				var ds = Cntx.GetDataSet(refArr, "Name,Description", "Name");
				((PageableDataSetBasedPO)anObject).DataSet = ds;
			}
            catch (Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}


        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        { 
            try
            {
                Cntx.AddRelation(anObject.BaseReference, "Services", anInfo.Reference);
			}
            catch (Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
        }
        #endregion
	}
}
