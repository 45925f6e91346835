/*
 * Lists the business services provided by the base object, together with the business function
 * each one implements, and creates new services from functions. OnGetData joins each service to
 * its function and captions every column as the class caption plus the property caption. It also
 * disables CreateFromDomain when the base object has no Domain. For CreateFromDomain,
 * OnGetSelector offers the domain's functions, and OnDuplicateInstance passes the chosen source to
 * the business service manager to create the service.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution 
{
	// Dataset for assigned business services
	[AlfaClass("PresentationObjectHandler")]
	public class ICTO_ServicesDataSet : ObjectRelationDataSet
	{
		/// <summary>
		/// Set on every OnGetData call; when it is null, the button check is skipped and the button
		/// state is left as it was.
		/// </summary>
		protected AlfaInstance baseInst;
		
		public ICTO_ServicesDataSet () : base()
		{
			bAllowClipboard = false;
		}

		#region Executable Methods


		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData (AlfaPresentationDataSet anObject)
		{
			try
			{
				ReadDefinition (anObject);
				
				baseInst = Cntx.GetInstance(anObject.BaseReference);
				
				if (baseInst != null)
				{
					if (Cntx.GetRefValue(baseInst, "Domain").IsEmpty)
					{
						anObject.EnableButton("CreateFromDomain", false);
					}
				}
				
				// Build the sql, join the businessservice-table with the businessfunction-table
				string businessFunctionProps = vx.GetClassShowProps("BusinessFunction");
				string businessServiceProps = vx.GetClassShowProps("BusinessService");
				AlfaStrArray arrProps = new AlfaStrArray(businessFunctionProps, ',');
				arrProps.AddPrefix("BusinessFunction.");
				
				AlfaStrArray arrProps2 = new AlfaStrArray(businessServiceProps, ',');
				arrProps2.AddPrefix("BusinessService.");
				
				// Function columns come before service columns in the select list, so each row
				// reads function first, then service.
				arrProps.Add(arrProps2);

				AlfaSql sql = new AlfaSql("BusinessService", arrProps.ToCommaString());
				sql.Join = "INNERJOIN BusinessFunction ON BusinessService.Function = BusinessFunction.REFSTR";
				sql.Where = "BusinessService.Provider = '" + ((AlfaPresentationObject)anObject).BaseReference?.ToString() + "'";

				AlfaDataSet ds = Cntx.GetDataSet(sql);
				
				// All columns are set as sort columns.
				ds.SortColumns.Set(ds.Columns);
				ds.Info = new AlfaDataSetInfo();
				ds.Info.FixedColCount = vx.NumberOfFixedColumns;
				
				// Create the columns
				for (int col = 0; col < ds.Columns.Count; col++)
				{
					// Each column name has the form Class.Property and is split to find the class
					// and property for the caption and default width.
					AlfaStrArray arrColParts = new AlfaStrArray(ds.Columns[col], '.');
					
					AlfaClass theClass = Cntx.FindClassByName(arrColParts[0]);
					AlfaProperty theProp = theClass.GetProperty(arrColParts[1]);
					
					int colWidth = AlfaDataSet.GetDataSetColDefaultWidth(theProp);
					ds.Info.CreateColInfo(Tr.TranslateMM(theClass.Caption) + " " + Cntx.GetPropertyCaption(theClass, theProp, true), col, colWidth);
				}

				anObject.DataSet = ds;
			}
			catch (System.Exception ex) 
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance (AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				string actionName = anInfo.Name;
				switch (actionName)
				{
					case "CreateNewServices":
					case "CreateFromDomain":
						// Both actions create a service for the base object from the source
						// function and the action's instance.
						BusinessServiceManager.CreateBusinessServiceFromFunction(Cntx, anObject.BaseReference, aSrcRef, anInfo.Instance);
						
						// The error state is set to Ok only after creation returns; an exception
						// goes to the catch instead.
						anObject.ErrorState.Error = AppError.Ok;

						break;
				}
			}
			catch (System.Exception ex) 
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string actionName = anInfo.Name;
				switch (actionName)
				{
					case "CreateFromDomain":
						
						AlfaReference domain = Cntx.GetRefValue(anObject.BaseReference, "Domain");
						
						// Without a domain there are no functions to offer, so a translated
						// message is thrown and stored in the error state.
						if (domain.IsEmpty)
						{
							throw new AlfaSolutionException(SolTr.Translate("The ICT object is not assigned to a domain."));
						}
						
						// The domain's functions, ordered by name, become the only selectable
						// class.
						AlfaSql sql = new AlfaSql("BusinessFunction", "Name", "Name");
						sql.Where = "Domain = '" + domain?.ToString() + "'";

						AlfaDataSet ds = Cntx.GetDataSet(sql);
						
						// no assignment
						if (AlfaDataSet.IsNullOrEmpty(ds))
						{
							throw new AlfaSolutionException(SolTr.Translate("A business function is not assigned to the domain."));
						}
	
						anInfo.SelectorInfo.SelectableClasses.Add("BusinessFunction");
						anInfo.SelectorInfo.DataSet = ds;
						
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						
						break;						
				}
			}
			catch (System.Exception ex) 
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		#endregion
	}
}
