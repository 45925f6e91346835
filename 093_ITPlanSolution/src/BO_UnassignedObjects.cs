/*
 * Lists business objects that have no Category and lets the user attach the selected ones to a
 * category. OnGetData queries BusinessObject rows where Category is null, using the configured
 * show and sort properties and falling back to Name for both when the show list is empty.
 * OnAddInstance adds a Category relation from each selected row to the instance the action refers
 * to.
 */
using System;

using PrideRen;
using AlfaCore;
using QuanoLix;
  
namespace ITPlanSolution
{
	[ AlfaClass("PresentationObjectHandler") ] 
	public class BO_UnassignedObjects : ObjectRelationDataSet
	{
		#region ================================================ Methods ==
		public BO_UnassignedObjects() : base()
		{
		}
		[ AlfaMethod("PresentationObjectHandler", "OnGetData") ] 
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = null;
				ReadDefinition(anObject);
				string aClassName = vx.GetClassShowProps("BusinessObject");
				string aClassOrderName = vx.GetClassSortProps("BusinessObject");
				
				if (aClassName == "")
				{
					aClassName = "Name";
					aClassOrderName = "Name";
				}
				AlfaSql aPOSql = new AlfaSql("BusinessObject", aClassName, aClassOrderName);
				aPOSql.Where = "Category IS NULL";
				AlfaDataSet aKPIDataSet = (AlfaDataSet)Cntx.GetDataSet(aPOSql);
				// The fixed column count from the read definition is applied only when the dataset
				// and its info exist.
				if (aKPIDataSet?.Info != null)
				{
					aKPIDataSet.Info.FixedColCount = vx.NumberOfFixedColumns;		
				}
				((PageableDataSetBasedPO)anObject).DataSet = aKPIDataSet;
				
			}
			catch(Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}
		
		[ AlfaMethod("PresentationObjectHandler", "OnAddInstance") ] 
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaRefArray aSelectedRefs = ((PageableDataSetBasedPO)anObject).DataSet.Selection;

				// An exception stops the loop, so any selected rows after the failing one are not
				// related.
				for (int i = 0; i < aSelectedRefs.Count; i++)
				{
					Cntx.AddRelation(aSelectedRefs[i], "Category", anInfo.Reference);
				}
			}
			catch(Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}		
		#endregion
	}
}
