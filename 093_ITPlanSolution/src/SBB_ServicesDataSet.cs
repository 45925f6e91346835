/*
 * Shows the business services a solution building block provides, joined with their business
 * functions, and creates services either from its Domain's functions or from the services of its
 * ICTObject. OnGetData stores the Domain and ICTObject references in fields and disables the
 * matching create buttons when they are empty. OnGetSelector relies on those fields to offer
 * business functions of the domain or business services provided by the ICT object.
 * OnDuplicateInstance builds the new service from the chosen source. The fields keep their last
 * values, so the selector depends on OnGetData having run on the same handler instance.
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
	public class SBB_ServicesDataSet : ObjectRelationDataSet
	{
		/// <summary>
		/// Domain of the building block, set in OnGetData and checked before offering the domain
		/// selector.
		/// </summary>
		AlfaReference domRef = AlfaReference.Empty;
		/// <summary>
		/// ICT object of the building block, set in OnGetData and used as the provider filter for
		/// the ICT object selector.
		/// </summary>
		AlfaReference ictoRef = AlfaReference.Empty;

		public SBB_ServicesDataSet ()
			: base()
		{
			bAllowClipboard = false;
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				ReadDefinition(anObject);

				AlfaInstance inst = Cntx.GetInstance(anObject.BaseReference);
				// When the instance cannot be read, both fields keep whatever they held before.
				if(inst != null)
				{
					domRef = Cntx.GetRefValue(inst, "Domain");
					ictoRef = Cntx.GetRefValue(inst, "ICTObject");
				}
				if(domRef.IsEmpty)
					anObject.EnableButton("CreateFromDomain", false);
				if(ictoRef.IsEmpty)
					anObject.EnableButton("CreateFromICTObject", false);
				
				// Column list is each class's shown properties, prefixed with its class name, so
				// Name becomes BusinessFunction.Name and BusinessService.Name.
				string bfProps = vx.GetClassShowProps("BusinessFunction");
				string bsProps = vx.GetClassShowProps("BusinessService");
				AlfaStrArray sb = new AlfaStrArray(bfProps, ',');
				sb.AddPrefix("BusinessFunction.");
				AlfaStrArray bss = new AlfaStrArray(bsProps, ',');
				bss.AddPrefix("BusinessService.");
				sb.Add(bss);
				AlfaSql sql = new AlfaSql("BusinessService", sb.ToCommaString());
				sql.Join = "INNERJOIN BusinessFunction ON BusinessService.Function = BusinessFunction.REFSTR";
				// Only services whose Provider is this building block are listed.
				sql.Where = "BusinessService.Provider = '" + anObject.BaseReference + "'";
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				
				// Rows sort by every column in order, starting with the business function
				// properties.
				ds.SortColumns.Set(ds.Columns);

				ds.Info = new AlfaDataSetInfo();
				ds.Info.FixedColCount = vx.NumberOfFixedColumns;
				
				for(int i=0; i<ds.Columns.Count; i++)
				{
					// Each column name is split at the dot into class and property, which relies
					// on the prefixes added above.
					AlfaStrArray sa = new AlfaStrArray(ds.Columns[i], '.');
					AlfaClass cls = Cntx.FindClassByName(sa[0]);
					AlfaProperty prop = cls.GetProperty(sa[1]);
					int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
					// Header joins the translated class caption with the property caption so equal
					// property names of both classes stay apart.
					ds.Info.CreateColInfo(Tr.TranslateMM(cls.Caption) + " " + Cntx.GetPropertyCaption(cls, prop, true), i, width);
				}
				
				((PageableDataSetBasedPO)anObject).DataSet = ds;				
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}			
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				switch(anInfo.Name)
				{
					// New services and domain-based creation share one path that builds the
					// service from the selected business function.
					case "CreateNewServices":
					case "CreateFromDomain":
						BusinessServiceManager.CreateBusinessServiceFromFunction(Cntx, anObject.BaseReference, aSrcRef, anInfo.Instance);
						// Clears the error state after creating the service.
						anObject.ErrorState.Error = AppError.None;
						break;
					case "CreateFromICTObject":
					{
						// If the source instance cannot be read, nothing is copied.
						AlfaInstance inst = Cntx.GetInstance(aSrcRef);
						if(inst != null)
						{
							// Only Function, Caption, Category and Description come from the
							// source service; Provider and Object are then pointed at this
							// building block.
							Cntx.ModelSource.CopyInstance(inst, anInfo.Instance, "Function,Caption,Category,Description");
							anInfo.Instance.PutValue("Provider", anObject.BaseReference);
							anInfo.Instance.PutValue("Object", anObject.BaseReference);
						}
						break;
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch(anInfo.Name)
				{
					case "CreateFromDomain":
						// Thrown errors are caught below and put into the error state, so no
						// selector is shown.
						if(domRef.IsEmpty)
							throw new AlfaSolutionException(SolTr.Translate("The solution building block is not assigned to a domain."));

						// Offers the domain's business functions sorted by name.
						AlfaSql sql1 = new AlfaSql("BusinessFunction", "Name", "Name");
						sql1.Where = "Domain = '" + domRef + "'";
						AlfaDataSet ds1 = Cntx.GetDataSet(sql1);
						if(AlfaDataSet.IsNullOrEmpty(ds1))
							throw new AlfaSolutionException(SolTr.Translate("A business function is not assigned to the domain."));
		
						anInfo.SelectorInfo.SelectableClasses.Add("BusinessFunction");
						anInfo.SelectorInfo.DataSet = ds1;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						break;
						
					case "CreateFromICTObject":
						if(ictoRef.IsEmpty)
							throw new AlfaSolutionException(SolTr.Translate("An ICT object is not defined."));
						
						// Offers the ICT object's services as business function name and caption,
						// sorted by function name.
						AlfaSql sql2 = new AlfaSql("BusinessService", "BusinessFunction.Name,BusinessService.Caption", "BusinessFunction.Name");
						sql2.Join = "INNERJOIN BusinessFunction ON BusinessService.Function = BusinessFunction.REFSTR";
						sql2.Where = "BusinessService.Provider = '" + ictoRef + "'";
						AlfaDataSet ds2 = Cntx.GetDataSet(sql2);
						if(AlfaDataSet.IsNullOrEmpty(ds2))
							throw new AlfaSolutionException(SolTr.Translate("A business function is not assigned to the ICT object."));
		
						anInfo.SelectorInfo.SelectableClasses.Add("BusinessService");
						anInfo.SelectorInfo.DataSet = ds2;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
	}
}
