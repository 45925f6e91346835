/*
 * Lists the vendor products of one category, showing only root products (those without BelongsTo)
 * that the user's mandates allow. Add actions are dispatched by name: merge, move into this
 * category, or link an imported product to the category. Deletion and new versions go through
 * VendorProductManager. On the first data request the import buttons are configured, and the
 * category's TP_ID is published into the view's Globals. Both steps are guarded by bInitialized.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
		[AlfaClass("PresentationObjectHandler")]
		public class CALVINO_ProductsDataSet:ObjectRelationDataSet
		{
			/// <summary>
			/// Ensures the one-time setup in OnGetData runs only on the first call of this handler
			/// instance.
			/// </summary>
			bool bInitialized=false;

			/// <summary>
			/// Holds the opened category's TP_ID as read on the first OnGetData; an empty string
			/// means none was set.
			/// </summary>
			string tp_id="";

			public CALVINO_ProductsDataSet()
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

					tp_id=Cntx.GetStrValue(anObject.BaseReference,"TP_ID");
					if(tp_id!="")
						{
						// The class name and id go into the view's shared Globals only when the
						// category has a TP_ID.
						anObject.Globals["TechnopediaCategoryClass"]="VendorProductCategory";
						anObject.Globals["TechnopediaCategory"]=tp_id;
						}
					}

				ReadDefinition(anObject);

				string columns=vx.GetDataSetColumns();
				AlfaSql pSql=new AlfaSql("VendorProduct",columns,vx.SortProps);

				// select only roots
				pSql.Where="(AND Category Contains '"+anObject.BaseReference.ToString() +"' BelongsTo IS NULL)";
				// The query is restricted to the current user's mandate mask, so products outside
				// it are not listed.
				pSql.Mandates=Cntx.UserMandateMask;
				AlfaDataSet ds=Cntx.GetDataSet(pSql);
				vx.CreateDataSetInfo(ds,null);
				((PageableDataSetBasedPO)anObject).DataSet=ds;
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
				// In the enable phase everything is left to the base handler; the action-specific
				// handling below runs only for the actual add.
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
						// A merge needs exactly one selected product; with none or several, the
						// method returns and nothing is changed.
						if(refs.Count!=1)
							return;

						anObject.Globals["MergeWithObject"]=anInfo.Reference;
						// The picked object is stored as the merge partner, and the action's
						// reference is swapped to the selected row. After this, the caller sees
						// the selected product as the instance.
						anInfo.Reference=refs[0];
						break;
						}
					case "MoveHere":
						{
						// The old category has to be read before the base add runs, so the manager
						// receives both the previous and the new category.
						AlfaReference oldCat=Cntx.GetRefValue(anInfo.Reference,"Category");
						AlfaReference newCat=anObject.BaseReference;

						base.OnAddInstance(anObject,anInfo);

						VendorProductManager.ChangeVendorProductCategory(Cntx,anInfo.Reference,oldCat,newCat);
						break;
						}
					case "CreateFromTechnopedia_HW":
					case "CreateFromTechnopedia":
						AlfaReference catRef=Cntx.GetRefValue(anInfo.Reference,"Category");
						// The relation is added when the product has no category or a different
						// one; a product already in this category is left as it is.
						if(catRef.IsEmpty || !catRef.Equals(anObject.BaseReference))
							Cntx.AddRelation(anInfo.Reference,"Category",anObject.BaseReference);
						break;
					// Any other add action name does nothing here and does not reach the base
					// handler.
					default:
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
				// Deletion is handed entirely to VendorProductManager; any exception is stored in
				// ErrorState rather than thrown.
				VendorProductManager.DeleteVendorProduct(Cntx,anInfo.Reference);
				}
			catch(Exception e)
				{
				anObject.ErrorState.Set(e,AppError.Error);
				}
			}
			[AlfaMethod("PresentationObjectHandler","OnDuplicateInstance")]
			public override void OnDuplicateInstance(AlfaPresentationObject anObject,AlfaActionInfo anInfo,AlfaReference aSrcRef)
			{
			try
				{
				switch(anInfo.Name)
					{
					case "CreateNewProductVersion":
						// The manager fills the new object from the source, and then the new
						// version is put into the opened category.
						VendorProductManager.CreateNewVersion(Cntx,aSrcRef,anInfo.Reference);
						Cntx.AddRelation(anInfo.Reference,"Category",anObject.BaseReference);
						break;
					case "CreateFromTechnopedia_HW":
					case "CreateFromTechnopedia":
						// A missing source object raises a translated error, which the catch below
						// records, so no category link is made.
						if(Cntx.GetInstance(aSrcRef)==null)
							throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
						Cntx.AddRelation(anInfo.Reference,"Category",anObject.BaseReference);
						break;
					}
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
						// ShiftTime works on the current selection; every other action name goes
						// to the base handler.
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
				// The manager is created only when at least one import button exists, and each
				// button that exists is shown exactly when the manager is active.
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
