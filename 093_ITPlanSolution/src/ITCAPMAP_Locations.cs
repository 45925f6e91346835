/*
 * Shows the base object's Locations reference array in array order and lets the user reorder it by
 * drag and drop. OnGetData loads the referenced instances straight from the array, since it cannot
 * be queried. OnAddInstance and OnDetachInstance change the array, and OnMoveItem rebuilds the
 * order from the displayed rows and writes the whole array back inside a transaction.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ITCAPMAP_Locations : ObjectRelationDataSet
	{
		public ITCAPMAP_Locations()
		{
			this.bAllowClipboard = false;
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]  //$H2wk
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = (AlfaDataSet) null;
				((AlfaPresentationObject)anObject).CaptionBarString = "";
				// Both the data set and the caption are reset first, so an early return leaves no
				// stale rows or hint.
				this.ReadDefinition(anObject);

				AlfaClassEntry lEntry = this.vx.Entries.Find("Location");
				if (lEntry == null)
					return;

				AlfaClass lClass = this.Cntx.ModelSource.FindClassByName("Location");
				if (lClass == null)
					return;

				// Now we need to take a slightly diferent approach because the location references are stored
				// in an array so we cannot create a query.

				AlfaStrArray lShowProps = new AlfaStrArray(lEntry.ShowProps, ',');
				lShowProps.Adjoin("Name");

				AlfaRefArray lRefArray = this.Cntx.GetRefArrayValue(((AlfaPresentationObject)anObject).BaseReference, "Locations");
				// An empty array leaves the table empty and shows no caption.
				if (lRefArray.Count == 0)
					return;

				// The reorder hint appears only when there is more than one item to reorder.
				if (lRefArray.Count > 1)
					((AlfaPresentationObject)anObject).CaptionBarString = SolTr.Translate("Use the drag-and-drop functionality to reorder the items in the table.");

				// No sort properties are passed; OnMoveItem takes the displayed row order and
				// writes it back as the array.
				AlfaDataSet lDataSet = this.Cntx.GetDataSet(lRefArray, lShowProps.ToCommaString(), "");
				lDataSet.Info = new AlfaDataSetInfo();
				lDataSet.Info.FixedColCount = this.vx.NumberOfFixedColumns;

				// Allows the rows to be reordered in the table.
				lDataSet.Info.AllowReorder = true;

				for (int i = 0; i < lDataSet.Columns.Count; i++)
				{
					AlfaProperty lProp = lClass.GetProperty(lDataSet.Columns[i]);
					int lWidth = AlfaDataSet.GetDataSetColDefaultWidth(lProp);
					lDataSet.Info.CreateColInfo(this.Cntx.GetPropertyCaption(lClass, lProp, true), i, lWidth);
				}


				((PageableDataSetBasedPO)anObject).DataSet = lDataSet;
			}
			catch (Exception anException)
			{
				((AlfaPresentationObject) anObject).ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]	//$H2wk
		override public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Adds the selected reference to the base object's Locations array; detach removes
				// it from the array.
				base.Cntx.AddRelation(anObject.BaseReference, "Locations", anInfo.Reference);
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
				base.Cntx.RemoveRelation(anObject.BaseReference, "Locations", anInfo.Reference);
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
				base.OnExecuteAction(anObject, anInfo);
			}
			catch (System.Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnMoveItem")]     //$H2wk
		public void OnMoveItem(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaActionDropInfo lDropInfo = (AlfaActionDropInfo) anInfo.Argument;
				// Dropping an item on its own row changes nothing.
				if (lDropInfo.Row == anInfo.Row)
				{
					return;
				}

				AlfaDataSet lDataSet = ((PageableDataSetBasedPO)anObject).DataSet;
				if (lDataSet == null || lDataSet.Count == 0)
				{
					return;
				}

				int lOldInx = anInfo.Row;
				int lNewInx = lDropInfo.Row;		// Row Index where we want the object inserted

				// Now move the reference to its new position

				AlfaRefArray lRefArray = lDataSet.GetRowsReferences();

				AlfaReference lOldRef = lDataSet[lOldInx].Reference;
				AlfaReference lNewRef = lDataSet[lNewInx].Reference;


				// Rows [A,B,C,D] moving D from 3 to 1: Insert(1,D) gives [A,D,B,C,D], then
				// RemoveAt(4) gives [A,D,B,C]. Moving A from 0 to 2: Insert(3,A) gives
				// [A,B,C,A,D], then RemoveAt(0) gives [B,C,A,D]. In both directions the item lands
				// at the drop row.
				if (lOldInx > lNewInx)
                {
					lRefArray.Insert(lNewInx, lOldRef);
					lRefArray.RemoveAt(lOldInx + 1);
				}
				else
                {
					lRefArray.Insert(lNewInx + 1, lOldRef);
					lRefArray.RemoveAt(lOldInx);
				}

				// But we also need to update the database

				this.Cntx.StartTransaction();
				// The flag becomes true only after the write, so an exception ends the transaction
				// with false.
				bool lTransComplete = false;

				try
				{
					// The whole reordered array replaces the stored Locations value.
					AlfaInstance lObj = Cntx.GetInstanceForUpdate(((AlfaPresentationObject)anObject).BaseReference);
					lObj.PutValue("Locations", lRefArray);
					
					lTransComplete = true;
				}
				finally
				{
					Cntx.EndTransaction(lTransComplete);
				}
			}
			catch (System.Exception anException)
			{
				((AlfaPresentationObject)anObject).ErrorState.Set(anException, AppError.Error);
			}

		}
	}
}
