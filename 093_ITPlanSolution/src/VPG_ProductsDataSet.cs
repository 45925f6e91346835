/*
 * Lists the products of a product group using the inherited data loading, and configures the
 * import buttons on the first data request. Add actions are dispatched by name. A merge needs
 * exactly one selected row. Imported products are linked to the group through Products. AddProduct
 * goes to the base handler, and other names are ignored. Deletion is handed to
 * VendorProductManager, and the ShiftTime action prepares a time shift for the selection.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
		[AlfaClass("PresentationObjectHandler")]
		public class VPG_ProductsDataSet:ObjectRelationDataSet
		{
			bool bInitialized=false;

			public VPG_ProductsDataSet()
			{
			}
			[AlfaMethod("PresentationObjectHandler","OnGetData")]
			public override void OnGetData(AlfaPresentationDataSet anObject)
			{
			try
				{
				if(!bInitialized)
					{
					bInitialized=true;
					EnableButtons(anObject);
					}

				// Apart from the one-time button setup, the rows come entirely from the base
				// handler.
				base.OnGetData(anObject);
				}
			catch(Exception e)
				{
				anObject.ErrorState.Set(e,AppError.Error);
				}
			}

			[AlfaMethod("PresentationObjectHandler","OnAddInstance")]
			public override void OnAddInstance(AlfaPresentationObject anObject,AlfaActionInfo anInfo)
			{
			if(anInfo.EnableAction)
				{
				base.OnAddInstance(anObject,anInfo);
				
				return;
				}
			
			try
				{
				switch(anInfo.Name)
					{
					case "MergeVendorProduct":
						{
						AlfaRefArray refs=anObject.GetSelection();
						// With no selected row or more than one, the merge is abandoned and
						// nothing changes.
						if(refs.Count!=1)
							return;

						anObject.Globals["MergeWithObject"]=anInfo.Reference;
						// The picked object becomes the merge partner in Globals, and the selected
						// product replaces it as the action's reference.
						anInfo.Reference=refs[0];
						break;
						}
					case "CreateFromTechnopedia_HW":
					case "CreateFromTechnopedia":
						// Unlike the category view, the link runs from the group to the product
						// through Products, and it is added without checking for an existing one.
						Cntx.AddRelation(anObject.BaseReference,"Products",anInfo.Reference);
						break;
					case "AddProduct":
						// Only AddProduct reaches the base add handler; any other action name
						// falls through the switch and does nothing.
						base.OnAddInstance(anObject,anInfo);
						break;
					}
				}
			catch(Exception e)
				{
				anObject.ErrorState.Set(e,AppError.Error);
				}
			}
			[AlfaMethod("PresentationObjectHandler","OnDeleteInstance")]
			public override void OnDeleteInstance(AlfaPresentationObject anObject,AlfaActionInfo anInfo)
			{
			try
				{
				VendorProductManager.DeleteVendorProduct(Cntx,anInfo.Reference);
				}
			catch(Exception e)
				{
				anObject.ErrorState.Set(e,AppError.Error);
				}
			}

			[AlfaMethod("PresentationObjectHandler","OnExecuteAction")]
			public override void OnExecuteAction(AlfaPresentationObject anObject,AlfaActionInfo anInfo)
			{
			try
				{
				switch(anInfo.Name)
					{
					case "ShiftTime":
						ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx,anObject.GetSelection(),anInfo);
						break;
					default:
						base.OnExecuteAction(anObject,anInfo);
						break;
					}
				}
			catch(Exception e)
				{
				anObject.ErrorState.Set(e,AppError.Error);
				}
			}

			private void EnableButtons(AlfaPresentationObject anObj)
				{
				AlfaButton btnImport=anObj.FindButtonByName("CreateFromTechnopedia");
				AlfaButton btnImport_HW=anObj.FindButtonByName("CreateFromTechnopedia_HW");
				// The manager is created only if one of the buttons exists, and each existing
				// button is visible exactly when the manager is active.
				if(btnImport!=null || btnImport_HW!=null)
					{
					TechnopediaManager tpm=new TechnopediaManager(Cntx);
					if(btnImport!=null)
						btnImport.Visible=tpm.IsActive;
					if(btnImport_HW!=null)
						btnImport_HW.Visible=tpm.IsActive;
					}
				}
		    }
}
