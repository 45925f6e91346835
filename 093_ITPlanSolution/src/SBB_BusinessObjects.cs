/*
 * Lists the business-data usages of the base object, each joined to its business object, and adds
 * a CRUDP letter column built from the usage flags. OnGetData also stores the base instance's
 * Domain and ICTObject references in fields. OnGetSelector then uses them to offer domain business
 * objects, or the ICT object's usages, that this object does not use yet. OnDuplicateInstance
 * fills the new usage from the picked item. The edit, navigate and details handlers redirect from
 * a usage to the business object it refers to.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SBB_BusinessObjects : AlfaExecutable
	{
		/// <summary>
		/// These stay Empty until OnGetData finds the base instance. While empty, the related
		/// buttons are disabled and the selectors give nothing.
		/// </summary>
		AlfaReference domainRef = AlfaReference.Empty;
		AlfaReference ictoRef   = AlfaReference.Empty;

		public SBB_BusinessObjects()
		{
		}

		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Set to null first, so a failure later in the method leaves the view with no
				// data.
				anObject.DataSet = null;

				AlfaInstance obj = Cntx.GetInstance(anObject.BaseReference);
				// If the base instance is missing, both fields keep whatever an earlier call
				// stored.
				if( obj != null )
				{
					domainRef = Cntx.GetRefValue(obj, "Domain");
					ictoRef   = Cntx.GetRefValue(obj, "ICTObject");
				}

				if( domainRef.IsEmpty )
					anObject.EnableButton("AddFromDomain", false);

				if( ictoRef.IsEmpty )
					anObject.EnableButton("CopyFromICTObject", false);

				// Columns are BusinessObject.Name followed by the eight BusinessDataUsage
				// properties, all prefixed with the class name.
				AlfaStrArray fromProps = new AlfaStrArray("Create,Read,Update,Delete,Processing,IsInput,IsOutput,Description",',');
				fromProps.AddPrefix("BusinessDataUsage.");
				fromProps.Insert(0,"BusinessObject.Name");
				AlfaSql sql;

				sql = new AlfaSql("BusinessDataUsage", fromProps.ToCommaString(), fromProps.ToCommaString() );
				sql.Join = "INNERJOIN BusinessObject ON BusinessDataUsage.Data = BusinessObject.REFSTR";
				// Only usages whose Object is the base reference are listed.
				sql.Where = "Object = '" + anObject.BaseReference + "'";

				AlfaDataSet dataSet = Cntx.GetDataSet(sql);

				dataSet.AddColumn("CRUDP", AlfaValueType.String, true);

				// Letters are appended in fixed C, R, U, D, P order. For example, Create and
				// Update set gives "CU", and no flags set gives an empty string.
				for(int i = 0; i < dataSet.Count; i++)
				{
					string cmb = "";
					if(dataSet.GetBool(i,"BusinessDataUsage.Create"))
						cmb += "C";
					if(dataSet.GetBool(i,"BusinessDataUsage.Read"))
						cmb += "R";
					if(dataSet.GetBool(i,"BusinessDataUsage.Update"))
						cmb += "U";
					if(dataSet.GetBool(i,"BusinessDataUsage.Delete"))
						cmb += "D";
					if(dataSet.GetBool(i,"BusinessDataUsage.Processing"))
						cmb += "P";

					dataSet.PutValue(i, "CRUDP", cmb);
				}

				// Headers are made only for the name, CRUDP, IsInput, IsOutput and Description
				// columns. The five separate flag columns get none.
				dataSet.Info = new AlfaDataSetInfo();

				AlfaClass cls  = Cntx.FindClassByName("BusinessObject");
				AlfaProperty p = cls.GetProperty("Name");

				// The header reads "class caption.property caption".
				string prop = Tr.TranslateMM(cls.Caption) + "." + Cntx.GetPropertyCaption(cls, p, true);

				dataSet.Info.CreateColInfo(prop, dataSet.GetColIndex("BusinessObject.Name"), 50);
				dataSet.Info.CreateColInfo("CRUDP", dataSet.GetColIndex("CRUDP"), 10);
				dataSet.Info.CreateColInfo(SolTr.Translate("Is Input"), dataSet.GetColIndex("BusinessDataUsage.IsInput"), 10);
				dataSet.Info.CreateColInfo(SolTr.Translate("Is Output"), dataSet.GetColIndex("BusinessDataUsage.IsOutput"), 10);
				dataSet.Info.CreateColInfo(SolTr.Translate("Description"), dataSet.GetColIndex("BusinessDataUsage.Description"), 50);

				anObject.DataSet = dataSet;

				// Group edit is disabled when there are no rows.
				if( dataSet.Count == 0 )
					anObject.EnableButton("DataUsageGroupEdit", false);

				if( domainRef.IsEmpty )
					anObject.EnableButton("AddFromDomain", false);
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error );
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				switch(anInfo.Name)
				{
					case "AddBusinessObject":
						{
							// Runs before any value is put on the new usage.
							BusinessObjectManager.CheckExistingDataUsage(Cntx, anObject.BaseReference, aSrcRef);

							anInfo.Instance.PutValue("Object", anObject.BaseReference);
							anInfo.Instance.PutValue("Data", aSrcRef);
							string name = Cntx.GetStrValue(aSrcRef,"Name");
							break;
						}
					case "CopyFromICTObject":
						{
							// When the source is missing, the new usage is left unfilled and no
							// error is raised.
							AlfaInstance src = Cntx.GetInstance(aSrcRef);
							if( src == null )
								break;

							anInfo.Instance.PutValue("Object", anObject.BaseReference);
							// Only the listed properties are copied, and Object is set separately
							// to the base reference. The copy therefore belongs to this object,
							// not to the ICT object.
							Cntx.ModelSource.CopyInstance(src, anInfo.Instance, "Data,Create,Read,Update,Delete,Processing,IsInput,IsOutput,Description");
							break;
						}
					case "AddFromDomain":
						// Here aSrcRef is a business object picked from the domain selector.
						anInfo.Instance.PutValue("Object", anObject.BaseReference);
						anInfo.Instance.PutValue("Data", aSrcRef);
						break;
				}
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error );
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Detaching deletes the usage instance itself.
				Cntx.DeleteInstance(anInfo.Reference);
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error );
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch(anInfo.Name)
				{
					case "EditDataUsage":
					{		
						// Puts the referenced business object's name into NameTmp before editing
						// starts.
						AlfaReference refRef = Cntx.GetRefValue(anInfo.Reference, "Data");
						string name = Cntx.GetStrValue(refRef,"Name");
						Cntx.PutValue(anInfo.Reference,"NameTmp",name);
						break;
					}
					case "DataUsageGroupEdit":
					{
						// The group edit covers the selected rows, or every row when nothing is
						// selected. The array is passed on through Globals.
						AlfaRefArray arr = anObject.GetSelection();
						if( arr.Count == 0 )
							arr = anObject.DataSet.GetRowsReferences();

						anObject.Globals["BusinessDataUsageArray"] = arr;
						break;
					}
				}
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error );
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch(anInfo.Name)
				{
					case "NavigateToBusinessData":
					{		
						// Navigation goes to the business object the usage refers to, not to the
						// usage.
						AlfaReference refRef = Cntx.GetRefValue(anInfo.Reference, "Data");
						anInfo.Reference = refRef;
						break;
					}
				}
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error );
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch(anInfo.Name)
				{
					case "CopyFromICTObject":
					{
						// Relies on ictoRef having been stored by OnGetData.
						if( ictoRef.IsEmpty )
							throw new AlfaSolutionException(SolTr.Translate("The solution building block is not assigned to an ICT object."));

						// Collects the business objects this object already uses, so they can be
						// left out of the choices.
						string sql = string.Format("SELECT DATA FROM BUSINESSDATAUSAGE WHERE OBJECT = '{0}'", anObject.BaseReference);

						AlfaRefArray inputUsedRefs = Cntx.ModelSource.GetDataSetSql(sql).GetColumnRefArray("DATA");

						AlfaSql sql1 = new AlfaSql("BusinessDataUsage", "BusinessObject.Name,BusinessObject.Version", "BusinessObject.Name,BusinessObject.Version");
						sql1.Join = "INNERJOIN BusinessObject ON BusinessDataUsage.Data = BusinessObject.REFSTR";

						// With no existing usages, only the owner filter applies. Otherwise rows
						// whose Data is already used are excluded.
						if( inputUsedRefs.Count == 0 )
							sql1.Where = string.Format("BusinessDataUsage.Object = '{0}'", ictoRef);
						else
							sql1.Where = string.Format("(AND BusinessDataUsage.Object = '{0}' BusinessDataUsage.Data NOT IN {1})", ictoRef, inputUsedRefs.ToString_AQL());

						AlfaDataSet outputSet = Cntx.GetDataSet(sql1);

						// When nothing is selectable, the exception is recorded on the error state
						// and no selector is set up.
						if(AlfaDataSet.IsNullOrEmpty(outputSet))
							throw new AlfaSolutionException(SolTr.Translate("Either a business object is not assigned to the ICT object or all business objects are already assigned to a solution building block."));

						anInfo.SelectorInfo.SelectableClasses.Add("BusinessDataUsage");
						anInfo.SelectorInfo.DataSet = outputSet;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						break;
					}
					case "AddFromDomain":
					{
						// Unlike the ICT case, an empty domain returns quietly with no selector
						// and no error.
						if( domainRef.IsEmpty )
							return;

						string sql = string.Format("SELECT DATA FROM BUSINESSDATAUSAGE WHERE OBJECT = '{0}'", anObject.BaseReference);
						AlfaRefArray inputUsedRefs = Cntx.ModelSource.GetDataSetSql(sql).GetColumnRefArray("DATA");

						// Selects business objects of the domain directly, excluding those already
						// in use.
						AlfaSql sql1 = new AlfaSql("BusinessObject", "BusinessObject.Name,BusinessObject.Version", "BusinessObject.Name,BusinessObject.Version");
						sql1.SetVersion5();
						if( inputUsedRefs.Count == 0 )
							sql1.Where = string.Format("BusinessObject.Domain = '{0}'", domainRef);
						else
							sql1.Where = string.Format("(AND BusinessObject.Domain = '{0}' BusinessObject.REFSTR NOT IN {1})", domainRef, inputUsedRefs.ToString_AQL());

						AlfaDataSet outputSet = Cntx.GetDataSet(sql1);

						if(AlfaDataSet.IsNullOrEmpty(outputSet))
							throw new AlfaSolutionException(SolTr.Translate("Either a business object is not assigned to the domain or all business objects are already assigned to a solution building block."));

						anInfo.SelectorInfo.SelectableClasses.Add("BusinessObject");
						anInfo.SelectorInfo.DataSet = outputSet;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						break;
					}
				}
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error );
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetDetailsHtml")]
		public void OnGetDetailsHtml(AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try 
			{
				string cls = Cntx.GetClassName(anInfo.Reference);
				if( cls.Equals("BusinessDataUsage") )
				{
					// Details for a usage row show its business object instead.
					anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Data");  
				}
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error );
			}
		}
	}
}
