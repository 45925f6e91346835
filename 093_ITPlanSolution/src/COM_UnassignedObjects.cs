/*
 * Lists components with no Category and lets the user assign the selected ones to a category.
 * OnGetData takes columns and sort from the Component class settings, or from a fixed fallback,
 * and limits rows by the user's mandate mask. OnAddInstance adds a Category relation from each
 * selected component to the chosen reference.
 */
using PrideRen;
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COM_UnassignedObjects : ObjectRelationDataSet
    {   
        public COM_UnassignedObjects() {
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
		    try
		    {
		        anObject.DataSet = null;
				ReadDefinition(anObject);
		        string classColumns = vx.GetClassShowProps("Component");
		        string classSort = vx.GetClassSortProps("Component");
				// When no columns are configured, the fallback also replaces the sort order.
				if(classColumns == "")
				{
					classColumns = "Name,Version,StartDate,EndDate,Status";
					classSort = "Name";
				}
				AlfaSql sql = new AlfaSql("Component", classColumns, classSort);
				sql.Where = "Category IS NULL";
				// Only components allowed by the current user's mandates are returned.
				sql.Mandates = Cntx.UserMandateMask;
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				vx.CreateDataSetInfo(ds, null);
				anObject.DataSet = ds;
			}
			catch (Exception e)
			{
			    anObject.ErrorState.Set(e, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
			    // Each selected row gets the same category; with nothing selected, nothing
			    // changes.
			    AlfaRefArray selectedRefs = ((AlfaPresentationDataSet)anObject).DataSet.Selection;
				for (int i = 0; i < selectedRefs.Count; i++)
					Cntx.AddRelation(selectedRefs[i], "Category", anInfo.Reference);
			}
			catch (Exception e)
			{
			    anObject.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
