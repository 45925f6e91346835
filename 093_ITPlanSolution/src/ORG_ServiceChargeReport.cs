/*
 * Fills a grid with next year's service contract total prices for an organization unit, optionally
 * including every unit reached through ConsistsOf. ServiceContractManager builds the rows and then
 * appends a total row.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using ITPlanSolution;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ORG_ServiceChargeReport : AlfaExecutable
	{
		public ORG_ServiceChargeReport ()
			: base()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				int year = DateTime.Today.Year + 1;
				// IncludeChildren is read from the context object, not from the organization
				// itself.
				bool incChildren = Cntx.GetBoolValue(anObject.ContextReference, "IncludeChildren");
				
				AlfaRefArray allRefs = new AlfaRefArray();
				if(incChildren)
					allRefs = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "ConsistsOf");
				// The base reference is added in both cases, to the recursive set or to the still
				// empty array.
				allRefs.Adjoin(anObject.BaseReference);
				
				AlfaDataSet contDs = ServiceContractManager.CreateSCTotalPricesPresentation(Cntx, allRefs, year);
				ServiceContractManager.AddTotalSumRow(contDs);
				
				((PageableDataSetBasedPO)anObject).DataSet = contDs;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
	}
}
