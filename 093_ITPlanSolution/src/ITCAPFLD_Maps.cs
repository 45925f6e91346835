/*
 * Shows the ITCapabilityMap instances whose Folder contains the current base object and keeps that
 * Folder link in step with the create, add and detach actions. OnGetData builds the query from the
 * view's ITCapabilityMap entry, always shows and sorts by Name, and takes column captions and
 * widths from the class properties.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ITCAPFLD_Maps : ObjectRelationDataSet
	{	
		public ITCAPFLD_Maps()
		{
			this.bAllowClipboard = false;
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]  //$H2wk
		override public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = (AlfaDataSet) null;
				// The data set was cleared first, so an early return shows an empty table.
				this.ReadDefinition(anObject);

				AlfaClassEntry lEntry = this.vx.Entries.Find("ITCapabilityMap");
				// A missing view entry or a class missing from the model both leave the table
				// empty.
				if (lEntry == null)
					return;

				AlfaClass lClass = this.Cntx.ModelSource.FindClassByName("ITCapabilityMap");
				if (lClass == null)
					return;
			
				AlfaDataSet lTempDataSet = null;

				AlfaStrArray lShowProps = new AlfaStrArray(lEntry.ShowProps, ',');
				AlfaStrArray lSortProps = new AlfaStrArray(lEntry.SortProps, ',');

				// Makes Name part of both the shown columns and the sort order.
				lShowProps.Adjoin("Name");
				lSortProps.Adjoin("Name");
				
				AlfaSql lSql = new AlfaSql("ITCapabilityMap", lShowProps.ToCommaString(), lSortProps.ToCommaString());

				// With a null base reference the ?. gives null, the concatenation adds nothing,
				// and the condition becomes Folder CONTAINS ''.
				lSql.Where = "Folder CONTAINS '" + ((AlfaPresentationObject)anObject).BaseReference?.ToString () + "'";
				lTempDataSet = this.Cntx.GetDataSet(lSql);

				lTempDataSet.Info = new AlfaDataSetInfo();
				lTempDataSet.Info.FixedColCount = this.vx.NumberOfFixedColumns;

				// Each column gets the caption and default width of its matching class property.
				for (int i = 0; i < lTempDataSet.Columns.Count; i++)
				{
					AlfaProperty lProp = lClass.GetProperty(lTempDataSet.Columns[i]);
					int lWidth = AlfaDataSet.GetDataSetColDefaultWidth(lProp);
					lTempDataSet.Info.CreateColInfo(this.Cntx.GetPropertyCaption(lClass, lProp, true), i, lWidth);
				}
				
				((PageableDataSetBasedPO) anObject).DataSet = lTempDataSet;
			}
			catch (Exception anException)
			{
				((AlfaPresentationObject) anObject).ErrorState.Set(anException, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]   //$H2wk
		override public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// A newly created map is placed in the folder being viewed.
				anInfo.Instance.PutValue("Folder", anObject.BaseReference);
			}
			catch (System.Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]	//$H2wk
		override public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Adds this folder to the selected map's Folder relation; detach removes only that
				// link and leaves the map in place.
				base.Cntx.AddRelation(anInfo.Reference, "Folder", anObject.BaseReference);
			}
			catch (System.Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]   //$H2wk
		override public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.Cntx.RemoveRelation(anInfo.Reference, "Folder", anObject.BaseReference);
			}
			catch (System.Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]	//$H2wk
		override public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try 
			{
				// The base action runs unchanged; only its errors are caught and recorded.
				base.OnExecuteAction(anObject, anInfo);
			}
			catch (System.Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}
	}
}
