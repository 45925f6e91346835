/*
 * Drives a category list view whose rows depend on what it is opened on. Opened on a
 * VendorProductCategory, it lists that category's ConsistsOf children; opened on anything else, it
 * lists the top-level categories. Adding a category under another one is checked so the BelongsTo
 * chain cannot loop. An import action creates categories in bulk. Button visibility is set only
 * once, on the first data request, through the bInitialized flag.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
		[AlfaClass("PresentationObjectHandler")]
		public class CALVINO_CategoriesDataSet:ObjectRelationDataSet
		{
			/// <summary>
			/// Per-handler flag that makes OnGetData set up the buttons on its first call only.
			/// </summary>
			private bool bInitialized=false;
			public CALVINO_CategoriesDataSet()
			{
			}
			[AlfaMethod("PresentationObjectHandler","OnGetData")]
			public override void OnGetData(AlfaPresentationDataSet anObject)
			{
			try
				{
				((PageableDataSetBasedPO)anObject).DataSet=null;
				
				if(!bInitialized)
					{
					bInitialized=true;
					EnableButtons(anObject);
					}

				ReadDefinition(anObject);

				if(Cntx.GetClassName(anObject.BaseReference.ClassId)=="VendorProductCategory")
					{
					AlfaRefArray refs=Cntx.GetRefArrayValue(anObject.BaseReference,"ConsistsOf");
					// With no ConsistsOf entries the data set stays null from the reset above, so
					// the view shows nothing.
					if(refs.Count>0)
						{
						string columns=vx.GetDataSetColumns();

						AlfaDataSet ds=Cntx.GetDataSet(refs,columns,vx.SortProps);
						vx.CreateDataSetInfo(ds,null);
						((PageableDataSetBasedPO)anObject).DataSet=ds;
						}
					}
				else
					{
					string columns=vx.GetDataSetColumns();

					AlfaSql pSql=new AlfaSql("VendorProductCategory",columns,vx.SortProps);
					// Only categories without a parent are listed here, so child categories appear
					// only when their parent is opened.
					pSql.Where="BelongsTo IS NULL";

					AlfaDataSet ds=Cntx.GetDataSet(pSql);
					vx.CreateDataSetInfo(ds,null);
					((PageableDataSetBasedPO)anObject).DataSet=ds;
					}
				}
			catch(Exception e)
				{
				anObject.ErrorState.Set(e,AppError.Error);
				}
			}
			[AlfaMethod("PresentationObjectHandler","OnCreateInstance")]
			public override void OnCreateInstance(AlfaPresentationObject anObject,AlfaActionInfo anInfo)
			{
			try
				{
				if(Cntx.GetClassName(anObject.BaseReference.ClassId)=="VendorProductCategory")
					{
					// The new instance is linked as a child of the opened category; for any other
					// base class the new object gets no relation here.
					Cntx.AddRelation(anObject.BaseReference,"ConsistsOf",anInfo.Reference);
					}
				}
			catch(Exception e)
				{
				anObject.ErrorState.Set(e,AppError.Error);
				}
			}

			[AlfaMethod("PresentationObjectHandler","OnAddInstance")]
			public override void OnAddInstance(AlfaPresentationObject anObject,AlfaActionInfo anInfo)
			{
			string className=Cntx.GetClassName(anObject.BaseReference.ClassId);
			// While the action is being enabled, a selected category that already has an owner
			// raises ActionEnableException with a translated question. The throw is outside the
			// try block, so it leaves this method instead of being written to ErrorState.
			if(className=="VendorProductCategory" && anInfo.EnableAction)
				{
				if(!Cntx.GetRefValue(anInfo.Reference,"BelongsTo").IsEmpty)
					throw new ActionEnableException(string.Format(SolTr.Translate("Would you like to change the owner of the selected {0}?"),Tr.TranslateMM(CommonUtil.GetClassTrCaption(Cntx,anObject.BaseReference))));

				return;
				}
			
			try
				{
				if(className=="VendorProductCategory")
					{
					// The result holds every object reached by following BelongsTo from the opened
					// category. For example, if A belongs to B and A is opened, adding B under A
					// finds B in that set and is rejected.
					AlfaRefArray refs=Cntx.GetAllObjectsRecursive(anObject.BaseReference,"BelongsTo");
					if(refs.Contains(anInfo.Reference))
						throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the category hierarchy. Please select a subordinate category."));
					Cntx.AddRelation(anObject.BaseReference,"ConsistsOf",anInfo.Reference);
					// A successful link resets the error state, which clears any earlier error on
					// this view.
					anObject.ErrorState.Error=AppError.None;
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
				if(anInfo.Name=="ImportFromTechnopedia")
					{
					TechnopediaManager tpm=new TechnopediaManager(Cntx);
					// Passing null reads the categories without a filter, and the result is
					// created as VendorProductCategory objects.
					System.Collections.Generic.List<TechnopediaCategory> tpCats=tpm.ReadCategories(null);

					tpm.CreateCategories(tpCats,"VendorProductCategory");
					}
				else
					base.OnExecuteAction(anObject,anInfo);
				}
			catch(Exception e)
				{
				anObject.ErrorState.Set(e,AppError.Error);
				}
			}

			[AlfaMethod("PresentationObjectHandler","OnDeleteInstance")]
			public override void OnDeleteInstance(AlfaPresentationObject anObject,AlfaActionInfo anInfo)
			{
			}

			private void EnableButtons(AlfaPresentationObject anObj)
				{
				AlfaButton btnImport=anObj.FindButtonByName("ImportFromTechnopedia");
				if(btnImport!=null)
					{
					TechnopediaManager tpm=new TechnopediaManager(Cntx);
					// The import button is hidden when the manager is inactive; otherwise it is
					// shown only if category import is enabled for VendorProductCategory.
					if(!tpm.IsActive)
						btnImport.Visible=false;
					else
						btnImport.Visible=tpm.IsImportCategoriesEnabled("VendorProductCategory");
					}
				}
		}
}
