/*
 * Lists ITCapabilityMapFolder folders as a tree level. Under a folder base object it shows the
 * folders whose Parent contains it; under any other base object it shows the top-level folders
 * with no Parent and disables Add and Detach. baseClassName is written by OnGetData and read by
 * OnCreateInstance, so a create sets Parent only after a data load has seen a folder as the base
 * object.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ITCAPFLD_Structure : ObjectRelationDataSet
	{
		/// <summary>
		/// Class name of the base object from the last OnGetData; empty before the first load.
		/// </summary>
		private string baseClassName = "";
		
		public ITCAPFLD_Structure()
		{
			this.bAllowClipboard = false;
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]  //$H2wk
		override public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = (AlfaDataSet) null;
				this.ReadDefinition(anObject);

				AlfaClassEntry lEntry = this.vx.Entries.Find("ITCapabilityMapFolder");
				if (lEntry == null)
					return;

				AlfaClass lClass = this.Cntx.ModelSource.FindClassByName("ITCapabilityMapFolder");
				if (lClass == null)
					return;
			
				AlfaDataSet lTempDataSet = null;

				AlfaStrArray lShowProps = new AlfaStrArray(lEntry.ShowProps, ',');
				AlfaStrArray lSortProps = new AlfaStrArray(lEntry.SortProps, ',');

				lShowProps.Adjoin("Name");
				lSortProps.Adjoin("Name");

				// Stored so OnCreateInstance can tell whether a Parent may be set.
				this.baseClassName = this.Cntx.GetClassName(((AlfaPresentationObject)anObject).BaseReference);

				// A folder base object lists its child folders; any other base object lists the
				// root folders.
				if (this.baseClassName == "ITCapabilityMapFolder")
				{
					AlfaSql lSql = new AlfaSql("ITCapabilityMapFolder", lShowProps.ToCommaString(), lSortProps.ToCommaString());

					lSql.Where = "Parent CONTAINS '" + ((AlfaPresentationObject)anObject).BaseReference?.ToString () + "'";
					lTempDataSet = this.Cntx.GetDataSet(lSql);
				}
				else
				{
					// Because the add and detach buttons read the object ref from the action info we cannot use
					// the standard mechanism to "enable" the buttons so we need to disable them manually.

					((AlfaPresentationObject)anObject).EnableButton("Add", false);
					((AlfaPresentationObject)anObject).EnableButton("Detach", false);

					AlfaSql lSql = new AlfaSql("ITCapabilityMapFolder", lShowProps.ToCommaString(), lSortProps.ToCommaString());

					// Root folders are the ones with no Parent.
					lSql.Where = "Parent IS NULL";
					lTempDataSet = this.Cntx.GetDataSet(lSql);
				}

				lTempDataSet.Info = new AlfaDataSetInfo();
				lTempDataSet.Info.FixedColCount = this.vx.NumberOfFixedColumns;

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
				/*
				 * The base object must be a capability map folder because the button should be disabled when
				 * a base object of another type is passed. However the create can still be invoked as an action
				 * from the menu.
				 */
				if (this.baseClassName == "ITCapabilityMapFolder")
					anInfo.Instance.PutValue("Parent", anObject.BaseReference);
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
				// Makes the viewed folder the Parent of the selected folder; detach removes that
				// same Parent link.
				base.Cntx.AddRelation(anInfo.Reference, "Parent", anObject.BaseReference);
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
				base.Cntx.RemoveRelation(anInfo.Reference, "Parent", anObject.BaseReference);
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
