/*
 * Fills the weights view. A new ValueManager is built on every OnGetData call, and its predicate
 * data set for the base object becomes the page's data set. Any exception is recorded on the
 * object's error state.
 */
using System;
using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using PrideRen;
using ZendeLin;
using ITPlanSolution;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class VMND_Weights : AlfaSolutionPresentationObject
    {
        public VMND_Weights()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				ValueManager vm = SolutionFactory.CreateValueManager(Cntx);
                // Common: 21971
                AlfaDataSet ds = ((PageableDataSetBasedPO)anObject).DataSet = vm.CreatePredicateDataSet(anObject.BaseReference);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
    }
}
