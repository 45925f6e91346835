/*
 * Lists standard platform categories as a tree and keeps the "ConsistsOf" relation in step when
 * categories are created or added. Opened on a category, it shows that category's "ConsistsOf"
 * children. Opened anywhere else, it shows the top-level categories, those whose "BelongsTo" is
 * null. Adding an existing category under another first asks for confirmation if it already has an
 * owner. It then refuses any choice that would make a cycle.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using QuanoLix;
using AlfaCore;
using ObdaLix;

using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SPLC_CategoriesDataSet : ObjectRelationDataSet
	{
		public SPLC_CategoriesDataSet()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO) anObject).DataSet = null;
				// ReadDefinition fills vx, whose column list and sort properties are used by both
				// branches below.
				ReadDefinition(anObject);

				String className = Cntx.GetClassName(anObject.BaseReference.ClassId);
				if (className == "StandardPlatformCategory")
				{
					AlfaRefArray categories = Cntx.GetRefArrayValue(anObject.BaseReference, "ConsistsOf");
					if (categories.Count > 0)
					{
						String columns = vx.GetDataSetColumns();
						AlfaDataSet ds = Cntx.GetDataSet(categories, columns, vx.SortProps);
						vx.CreateDataSetInfo(ds, null);
						((PageableDataSetBasedPO) anObject).DataSet = ds;
					}
				}
				else
				{
					String columns = vx.GetDataSetColumns();
					AlfaSql optimaSql = new AlfaSql("StandardPlatformCategory", columns, vx.SortProps);
					optimaSql.Where = "BelongsTo IS NULL";
					AlfaDataSet ds = Cntx.GetDataSet(optimaSql);

					vx.CreateDataSetInfo(ds, null);
					((PageableDataSetBasedPO) anObject).DataSet = ds;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only a new category created under a category is linked. At the top level nothing
				// is related, so it stays without a parent.
				if (Cntx.GetClassName(anObject.BaseReference.ClassId) == "StandardPlatformCategory")
				{
					Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler","OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			String className = Cntx.GetClassName(anObject.BaseReference.ClassId);
			// On the enable pass, an owned category throws ActionEnableException with a
			// confirmation question. An unowned one returns at once. In both cases no relation is
			// added during this pass.
			if (className == "StandardPlatformCategory" && anInfo.EnableAction)
			{
				AlfaReference oldOwnerRef = Cntx.GetRefValue(anInfo.Reference, "BelongsTo");
				if (!oldOwnerRef.IsEmpty)
				{
					throw new ActionEnableException(String.Format(SolTr.Translate("Would you like to change the owner of the selected {0}?"), Tr.TranslateMM(CommonUtil.GetClassTrCaption(Cntx, anObject.BaseReference))));
				}
				return;
			}
			try
			{
				if (className == "StandardPlatformCategory")
				{
					
					// Objects reached from the base category by following "BelongsTo" recursively;
					// adding one of them as a child would close a loop.
					AlfaRefArray subNodes = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo");
					if (subNodes.Contains(anInfo.Reference))
					{
						throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the category hierarchy. Please select a subordinate category."));
					}

					Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
					// The error state is reset to Ok after a successful add.
					anObject.ErrorState.Error = AppError.Ok;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
		}
	}
}
