/*
 * Queries and edits business services, which are records tying a business function to an object
 * and a provider, along with the data usages and dimension links that hang off functions. The
 * three Get methods share one query shape. A fixed column list plus the service class's public
 * properties is prefixed with the class name and left-joined to BusinessFunction for its name. The
 * prefixes are then stripped, the rows sorted, and the result passed through
 * ReplaceNameWithCaption. The class of the object reference decides whether BusinessService or
 * SolutionBusinessService is read. Split and Merge rewrite usages, services and dimensions when
 * one function becomes several or several become one.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
/// <summary>
/// Holds no state: every member is static and works only through the context passed in.
/// </summary>
public class BusinessServiceManager
	{
		
		/// <summary>
		/// With the BusinessServiceUniqueness option off, every row with a non-empty caption gets
		/// that caption copied into its name column. For example, Name "Billing" with Caption
		/// "Invoice billing" becomes "Invoice billing", while an empty caption leaves "Billing".
		/// The caption column is dropped in both branches, so callers always get a single display
		/// column.
		/// </summary>
		public static void ReplaceNameWithCaption(IAlfaContext aCntx, AlfaDataSet ds, string aNameCol, string aCapCol)
		{
			if (!SolutionOptionsManager.GetOptions(aCntx).BusinessServiceUniqueness)
			{
				for (int i = 0; i < ds.Count; i++)
				{
					string caption = ds.GetString(i, aCapCol);
					if (caption != "")
					{
						ds.PutValue(i, aNameCol, caption);
					}
				}
				// Sorting again with the set's existing sort columns is needed because the name
				// values may have changed.
				ds.Sort();
			}
			ds.RemoveColumn(aCapCol);

		}
		/// <summary>
		/// Returns the services whose Object contains aRef; unlike GetObjectProvidedServices, a
		/// match on Provider alone does not count. Only the four listed solution classes switch the
		/// query to SolutionBusinessService. SplitBusinessFunction uses this to learn which
		/// functions an object already has services for.
		/// </summary>
		public static AlfaDataSet GetObjectServices(IAlfaContext aCntx, AlfaReference aRef)
		{
			string serviceClassName = "BusinessService";
			string className = aCntx.GetClassName(aRef);
			if (className == "SolutionBusinessProcess" || 
				className == "SolutionApplication" || 
				className == "SolutionComponent" || 
				className == "SolutionLocalComponent")
			{
				serviceClassName = "SolutionBusinessService";
			}

			AlfaClass cls = aCntx.FindClassByName(serviceClassName);

			// The five fixed columns come first and any public properties of the service class
			// follow them.
			AlfaStrArray columns = new AlfaStrArray("Caption,Function,Object,Provider,CostCoverage", ',');
			AlfaStrArray extraColumns = cls.PublicPropertyNames;
			if (extraColumns.Count != 0)
			{
				columns.Adjoin(extraColumns);
			}
			// The prefix keeps columns unambiguous across the join; for example, "Caption" becomes
			// "BusinessService.Caption". The function name is then inserted at index 0 so it leads
			// the column list.
			columns.AddPrefix(serviceClassName + ".");
			columns.Insert(0, "BusinessFunction.Name");

			AlfaSql sql = new AlfaSql(serviceClassName, columns.ToCommaString(), "BusinessFunction.Name");
			// A left join keeps services whose Function matches no BusinessFunction; their Name is
			// simply empty.
			sql.Join = "LEFTJOIN BusinessFunction ON " + serviceClassName + ".Function = " + "BusinessFunction.REFSTR";
			sql.Where = serviceClassName + ".Object Contains '" + aRef + "'";
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			// The rename comes before the prefix-stripping loop, so this column is already "Name"
			// when the loop reaches it.
			ds.RenameColumn("BusinessFunction.Name", "Name");

			// Each column name is split on '.', and only names with exactly two parts are
			// shortened. For example, "SolutionBusinessService.Provider" becomes "Provider"; names
			// with no dot or with several dots are left as they are.
			for (int i = 0; i < ds.Columns.Count; i++)
			{
				columns = new AlfaStrArray(ds.Columns[i], '.');
				if (columns.Count == 2)
				{
					ds.Columns[i] = columns[1];
				}
			}
			// Every column becomes a sort key, in column order.
			ds.SortColumns.Set(ds.Columns);
			ds.Sort();

			// Must run after the rename, because it reads the columns "Name" and "Caption" by
			// their stripped names.
			ReplaceNameWithCaption(aCntx, ds, "Name", "Caption");
			return ds;
		}

		/// <summary>
		/// Concatenates the results of the single-reference overload. The first non-empty result
		/// becomes the accumulator, and later non-empty results are appended to it. An empty array,
		/// or a run where every result is empty, returns a fresh set from CreateDataSet rather than
		/// null.
		/// </summary>
		public static AlfaDataSet GetObjectProvidedServices(IAlfaContext aCntx, AlfaRefArray aRefArray)
		{
			if (aRefArray.Count == 0)
			{
				return aCntx.CreateDataSet();
			}

			AlfaDataSet resDS = null;

			for (int i = 0; i < aRefArray.Count; i++)
			{
				AlfaDataSet ds = GetObjectProvidedServices(aCntx, aRefArray[i]);
				if (!AlfaDataSet.IsNullOrEmpty(ds))
				{
					if (AlfaDataSet.IsNullOrEmpty(resDS))
					{
						// The first non-empty result object itself is kept, so the later appends
						// modify that dataset.
						resDS = ds;
					}
					else
					{
						resDS.AddDataSet(ds, false);
					}
				}
			}

			if (resDS == null)
			{
				return aCntx.CreateDataSet();
			}

			return resDS;
		}

		/// <summary>
		/// An empty reference returns an empty set at once. A ComponentModule reads
		/// SolutionBusinessService only when its Owner's class name starts with "Solution"; the six
		/// listed solution classes always do; every other class reads BusinessService. Classes
		/// whose name ends in "BusinessSupport" return exactly the services listed on them, and all
		/// others return services where the reference is the Provider or the Object.
		/// </summary>
		public static AlfaDataSet GetObjectProvidedServices(IAlfaContext aCntx, AlfaReference aRef)
		{
			if (aRef.IsEmpty)
			{
				return aCntx.CreateDataSet();
			}

			string serviceClassName = "BusinessService";
			string className = aCntx.GetClassName(aRef);
			switch (className)
			{
				case "ComponentModule":
					// For a module, the owner's class decides the table, not the module's own
					// class.
					AlfaReference ownerRef = aCntx.GetRefValue(aRef, "Owner");
					if (aCntx.GetClassName(ownerRef).StartsWith("Solution"))
					{
						serviceClassName = "SolutionBusinessService";
					}
					break;

				case "SolutionBusinessSupport":
				case "SolutionBusinessProcess":
				case "SolutionTacticalBusinessSupport":
				case "SolutionApplication":
				case "SolutionComponent":
				case "SolutionLocalComponent":
					serviceClassName = "SolutionBusinessService";
					break;
			}
			AlfaClass cls = aCntx.FindClassByName(serviceClassName);
			AlfaStrArray columns = new AlfaStrArray("Caption,Function,Object,Provider,CostCoverage", ',');

			AlfaStrArray extraColumns = cls.PublicPropertyNames;
			if (extraColumns.Count != 0)
			{
				columns.Adjoin(extraColumns);
			}
			columns.AddPrefix(serviceClassName + ".");
			columns.Insert(0, "BusinessFunction.Name");

			AlfaDataSet ds = null;
			//Если business support — определяем конкретно возвращаемые сервисы
			if (className.EndsWith("BusinessSupport"))
			{
				// An empty list returns early, so the OR clause below is never built without
				// terms.
				AlfaRefArray businessServices = aCntx.GetRefArrayValue(aRef, "BusinessServises");
				if (businessServices.Count == 0)
				{
					return aCntx.CreateDataSet();
				}

				AlfaSql sql = new AlfaSql(serviceClassName, columns.ToCommaString(), "BusinessFunction.Name");
				sql.Join = "LEFTJOIN BusinessFunction ON " + serviceClassName + ".Function = " + "BusinessFunction.REFSTR";
				// Produces a prefix-form OR. For two listed services a and b, the clause reads
				// "(OR REFSTR='a' REFSTR='b')".
				sql.Where = "(OR";
				for (int i = 0; i < businessServices.Count; i++)
				{
					sql.Where += " REFSTR='" + businessServices[i] + "'";
				}
				sql.Where += ")";

				ds = aCntx.GetDataSet(sql);
			}
			else
			{
				AlfaSql sql = new AlfaSql(serviceClassName, columns.ToCommaString(), "BusinessFunction.Name");
				sql.Join = "LEFTJOIN BusinessFunction ON " + serviceClassName + ".Function = " + "BusinessFunction.REFSTR";
				// A service matches when aRef appears in either its Provider or its Object.
				sql.Where = "(OR " + serviceClassName + ".Provider Contains '" + aRef + "' " + serviceClassName + ".Object Contains '" + aRef + "')";
				ds = aCntx.GetDataSet(sql);
			}
			// The same renaming, prefix stripping, sorting and caption handling as in
			// GetObjectServices.
			ds.RenameColumn("BusinessFunction.Name", "Name");
			for (int i = 0; i < ds.Columns.Count; i++)
			{
				columns = new AlfaStrArray(ds.Columns[i], '.');
				if (columns.Count == 2)
				{
					ds.Columns[i] = columns[1];
				}
			}
			ds.SortColumns.Set(ds.Columns);
			ds.Sort();

			ReplaceNameWithCaption(aCntx, ds, "Name", "Caption");
			return ds;
		}

		/// <summary>
		/// Returns the services named in the object's RoutedServices, which RouteService fills. The
		/// service class is chosen by the same rules as in GetObjectProvidedServices. When nothing
		/// is routed, the method returns null rather than an empty set, so callers must check for
		/// null.
		/// </summary>
		public static AlfaDataSet GetObjectRoutedServices(IAlfaContext aCntx, AlfaReference aRef)
		{
			string serviceClassName = "BusinessService";
			string className = aCntx.GetClassName(aRef);
			switch (className)
			{
				case "ComponentModule":
					AlfaReference ownerRef = aCntx.GetRefValue(aRef, "Owner");
					if (aCntx.GetClassName(ownerRef).StartsWith("Solution"))
					{
						serviceClassName = "SolutionBusinessService";
					}
					break;

				case "SolutionBusinessSupport":
				case "SolutionBusinessProcess":
				case "SolutionTacticalBusinessSupport":
				case "SolutionApplication":
				case "SolutionComponent":
				case "SolutionLocalComponent":
					serviceClassName = "SolutionBusinessService";
					break;
			}

			AlfaClass cls = aCntx.FindClassByName(serviceClassName);
			AlfaStrArray columns = new AlfaStrArray("Caption,Function,Object,Provider,CostCoverage", ',');

			AlfaStrArray extraColumns = cls.PublicPropertyNames;
			if (extraColumns.Count != 0)
			{
				columns.Adjoin(extraColumns);
			}
			columns.AddPrefix(serviceClassName + ".");
			columns.Insert(0, "BusinessFunction.Name");

			AlfaDataSet ds = null;
			AlfaRefArray routedServices = aCntx.GetRefArrayValue(aRef, "RoutedServices");
			if (routedServices.Count > 0)
			{
				AlfaSql sql = new AlfaSql(serviceClassName, columns.ToCommaString(), "BusinessFunction.Name");
				sql.Join = "LEFTJOIN BusinessFunction ON " + serviceClassName + ".Function = " + "BusinessFunction.REFSTR";
				for (int i = 0; i < routedServices.Count; i++)
				{
					// The terms are gathered in Where first, each with a leading space, and the
					// whole string is then wrapped as "(OR ...)".
					sql.Where += " " + serviceClassName + ".REFSTR = '" + routedServices[i] + "'";
				}
				sql.Where = "(OR " + sql.Where + ")";

				ds = aCntx.GetDataSet(sql);

				ds.RenameColumn("BusinessFunction.Name", "Name");
				for (int i = 0; i < ds.Columns.Count; i++)
				{
					columns = new AlfaStrArray(ds.Columns[i], '.');
					if (columns.Count == 2)
					{
						ds.Columns[i] = columns[1];
					}
				}
				ds.SortColumns.Set(ds.Columns);
				ds.Sort();

				ReplaceNameWithCaption(aCntx, ds, "Name", "Caption");
			}
			return ds;
		}
		/// <summary>
		/// Copies the artifact properties, then Name, Caption, Category, Function, Description and
		/// Operations. bCopyAttr adds CostCoverage, ConsumedServices and ProvidedServices.
		/// bCopyEval duplicates every Indicator attached to fromInst onto toInst. Object data is
		/// copied last in every case. aCntx must be an AlfaContext; otherwise the as-cast yields
		/// null.
		/// </summary>
		public static void CopyBusinessService(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst, bool bCopyAttr, bool bCopyEval)
		{
			AlfaModelSource modelSource = (aCntx as AlfaContext).ModelSource;
			SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(fromInst, toInst, true);
			modelSource.CopyInstance(fromInst, toInst, "Name,Caption,Category,Function,Description,Operations");
			
			if (bCopyAttr)
			{
				modelSource.CopyInstance(fromInst, toInst, "CostCoverage,ConsumedServices,ProvidedServices");
				
			}
			if (bCopyEval)
			{
				// Models without an Indicator class skip the evaluation copy without any error.
				AlfaClass indicatorCls = modelSource.FindClassByName("Indicator");
				if (indicatorCls != null)
				{
					AlfaSql sql = new AlfaSql("Indicator", "");
					sql.Where = "Object Contains '" + fromInst.Reference + "'";

					AlfaRefArray indicatorsRefs = aCntx.GetDataSet(sql).GetRowsReferences();
					if (indicatorsRefs.Count > 0)
					{
						// References that no longer resolve to an instance are removed before
						// copying.
						AlfaInstRefArray infoSupportInstances = new AlfaInstRefArray(indicatorsRefs);
						modelSource.GetActualInstances(infoSupportInstances);
						infoSupportInstances.RemoveNullInstances();

						for (int i = 0; i < infoSupportInstances.Count; i++)
						{
							AlfaInstance fromIndicatorInst = infoSupportInstances[i].Instance;
							if (fromIndicatorInst != null)
							{
								// Each copy is a new Indicator linked to toInst through Object,
								// and the source indicators are left in place.
								AlfaInstance toInstanceInst = modelSource.CreateInstance(indicatorCls);
								IndicatorManager.Copy(aCntx, fromIndicatorInst, toInstanceInst);
								modelSource.AddRelation(toInstanceInst, "Object", toInst);
							}
						}
					}
				}
			}

			BusinessObjectManager.CopyObjectData(aCntx, fromInst, toInst);
		}

		/// <summary>
		/// Fills aServInst, which the caller has already created, from the function aFunRef and
		/// sets aSemRef as both Provider and Object. With the uniqueness option on, it throws when
		/// aSemRef already has a service for the same function. It then forwards canonical data
		/// usages and copies the function's dimensions.
		/// </summary>
		public static void CreateBusinessServiceFromFunction(IAlfaContext aCntx, AlfaReference aSemRef, AlfaReference aFunRef, AlfaInstance aServInst)
		{
			if (SolutionOptionsManager.GetOptions(aCntx).BusinessServiceUniqueness)
			{
				AlfaDataSet ds = GetObjectProvidedServices(aCntx, aSemRef);
				// The duplicate check goes through GetObjectProvidedServices, so it covers
				// services where aSemRef is the Provider or the Object.
				if (ds.GetColumnRefArray("Function").Contains(aFunRef))
				{
					throw new AlfaSolutionException(SolTr.Translate("Attempt to add existing business function."));
				}
			}

			AlfaReference catRef = aCntx.GetRefValue(aFunRef, "Category");
			aServInst.PutValue("Name", aCntx.GetValue(aFunRef, "Name"));
			aServInst.PutValue("Description", aCntx.GetValue(aFunRef, "Description"));
			aServInst.PutValue("Function", aFunRef);
			aServInst.PutValue("Category", catRef);
			aServInst.PutValue("Provider", aSemRef);
			aServInst.PutValue("Object", aSemRef);
			AlfaRefArray funcOperations = aCntx.GetRefArrayValue(aFunRef, "Operations");
			for (int j = 0; j < funcOperations.Count; j++)
			{
				// The operations are linked by relation; they are not copied.
				aCntx.AddRelation(aServInst.Reference, "Operations", funcOperations[j]);
			}
			ForwardCanonicalDataUsage(aCntx, aFunRef, aServInst);
			CopyDimensions(aCntx, aFunRef, aServInst.Reference);
		}

		/// <summary>
		/// Looks at each usage of the function whose Data is a BusinessObject that is the Type of a
		/// canonical BusinessData. For each one, it creates a new usage on the service that points
		/// at that BusinessData instead of the object. The inner joins give one row per pair of
		/// usage and canonical data, so an object that two canonical data records share yields two
		/// new usages.
		/// </summary>
		public static void ForwardCanonicalDataUsage(IAlfaContext aCntx, AlfaReference aFuncRef, AlfaInstance aServInst)
		{
			AlfaSql sql = new AlfaSql("BusinessDataUsage", "BusinessData.REFSTR", "");
			sql.Join = "INNERJOIN BusinessObject ON BusinessDataUsage.Data = BusinessObject.REFSTR \r\n" +
					 "INNERJOIN BusinessData ON BusinessData.Type = BusinessObject.REFSTR ";
			sql.Where = "(AND BusinessDataUsage.Object Contains" + aFuncRef.ToSqlString() + " BusinessData.IsCanonical = 1)";
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			if (AlfaDataSet.IsNullOrEmpty(ds))
			{
				return;
			}

			for (int i = 0; i < ds.Count; i++)
			{
				// The row reference is that of the BusinessDataUsage, which is the query's main
				// class, and rows whose usage no longer loads are skipped.
				AlfaInstance inst = aCntx.GetInstance(ds[i].Reference);
				if (inst != null)
				{
					AlfaReference typeRef = ds.GetReference(i, "BusinessData.REFSTR");
					AlfaInstance ndInst = aCntx.CreateInstance("BusinessDataUsage");
					aCntx.ModelSource.CopyInstance(inst, ndInst, "");
					// Data and Object are written after the copy, so they replace whatever the
					// copy brought over.
					ndInst.PutValue("Data", typeRef);
					ndInst.PutValue("Object", aServInst.Reference);
				}
			}
		}

		/// <summary>
		/// Deletes every BusinessService and every SolutionBusinessService whose Function contains
		/// aBfRef.
		/// </summary>
		public static void DeleteBusinessFunction(IAlfaContext aCntx, AlfaReference aBfRef)
		{
			AlfaSql sql = new AlfaSql("BusinessService", "");
			sql.Where = "Function Contains '" + aBfRef + "'";
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			for (int i = 0; i < ds.Count; i++)
			{
				aCntx.DeleteInstance(ds[i].Reference);
			}

			sql = new AlfaSql("SolutionBusinessService", "");
			sql.Where = "Function Contains '" + aBfRef + "'";
			ds = aCntx.GetDataSet(sql);
			for (int i = 0; i < ds.Count; i++)
			{
				aCntx.DeleteInstance(ds[i].Reference);
			}
		}

		
		/// <summary>
		/// Splits aFunRef into funRefs. First, every data usage of aFunRef is copied to every new
		/// function that lacks a usage of the same data, and the dimensions are copied. Then, for
		/// each object that holds a BusinessService for aFunRef, a service is created for every new
		/// function the object lacks. That service carries over the old service's provider,
		/// indicators, object data and support links. The old services are deleted at the end.
		/// </summary>
		public static void SplitBusinessFunction(IAlfaContext aCntx, AlfaReference aFunRef, AlfaRefArray funRefs)
		{
			AlfaModelSource modelSource = (aCntx as AlfaContext).ModelSource;

			string sqlStr = String.Format("SELECT REFSTR, OBJECT, DATA FROM BUSINESSDATAUSAGE WHERE OBJECT IN {0}", funRefs.ToString_NativeSql());
			AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sqlStr);
			System.Collections.Hashtable objDataHashTable = new System.Collections.Hashtable();
			for (int i = 0; i < ds.Count; i++)
			{
				string objRef = ds.GetString(i, "OBJECT");
				string dataRef = ds.GetString(i, "DATA");
				// The key joins function and data, as in "F_D", so the later lookup tests for an
				// existing pair; only the presence of the key matters.
				objDataHashTable[objRef + "_" + dataRef] = i;
			}

			sqlStr = String.Format("SELECT REFSTR, OBJECT, DATA FROM BUSINESSDATAUSAGE WHERE OBJECT = '{0}'", aFunRef);
			AlfaDataSet ds1 = aCntx.ModelSource.GetDataSetSql(sqlStr);
			for (int i = 0; i < ds1.Count; i++)
			{
				AlfaReference refstr = ds1.GetReference(i, "REFSTR");
				string dataRef = ds1.GetString(i, "DATA");
				for (int j = 0; j < funRefs.Count; j++)
				{
					string keyStr = funRefs[j] + "_" + dataRef;
					if (!objDataHashTable.ContainsKey(keyStr))
					{
						AlfaInstance inst = aCntx.GetInstance(refstr);
						if (inst != null)
						{
							AlfaInstance ndInst = aCntx.CreateInstance("BusinessDataUsage");
							aCntx.ModelSource.CopyInstance(inst, ndInst, "");
							ndInst.PutValue("Object", funRefs[j]);
							// Recording the new pair stops a second usage of aFunRef for the same
							// data from being copied twice.
							objDataHashTable[keyStr] = i;
						}
					}
				}
			}

			foreach (AlfaReference funRef in funRefs)
			{
				CopyDimensions(aCntx, aFunRef, funRef);
			}
			
			// Name, Description and Category of the new functions, looked up by row index when the
			// services are built.
			ds = aCntx.GetDataSet(funRefs, "Name,Description,Category", "");

			AlfaSql sql = new AlfaSql("BusinessService", "Name");
			sql.Where = "Function Contains '" + aFunRef + "'";
			// With no old services the method ends here, but the usages and dimensions have
			// already been copied.
			AlfaRefArray bsInstRefs = aCntx.GetDataSet(sql).GetRowsReferences();
			if (bsInstRefs.Count == 0)
			{
				return;
			}

			AlfaDataSet bsDs = aCntx.GetDataSet(bsInstRefs, "Object,Provider", "");
			AlfaRefArray bsObjRefs = bsDs.GetColumnRefArray("Object");
			// An object with several services for aFunRef is processed only once.
			bsObjRefs.RemoveDuplications();

			for (int i = 0; i < bsObjRefs.Count; i++)
			{
				AlfaReference objRef = bsObjRefs[i];
				AlfaDataSet objSvcDs = GetObjectServices(aCntx, objRef);
				AlfaRefArray functionRefs = objSvcDs.GetColumnRefArray("Function");
				for (int j = 0; j < funRefs.Count; j++)
				{
					if (functionRefs.IndexOf(funRefs[j]) == -1)
					{
						// idx is the row of the new function in ds, used to read its Category.
						int idx = ds.Rows.IndexOf(funRefs[j]);

						AlfaInstance svcInst = aCntx.CreateInstance("BusinessService");
						svcInst.PutValue("Name", aCntx.GetValue(funRefs[j], "Name"));
						svcInst.PutValue("Description", aCntx.GetValue(funRefs[j], "Description"));
						svcInst.PutValue("Category", ds.GetReference(idx, "Category"));
						svcInst.PutValue("Function", funRefs[j]);
						svcInst.PutValue("Object", objRef);
						svcInst.PutValue("Provider", objRef);

						// Finds the object's old service for aFunRef. When it is absent, the new
						// service keeps objRef as provider and inherits nothing else.
						AlfaDataSetRow row = objSvcDs.FindRowByValue("Function", new AlfaRefValue(aFunRef));
						if (row != null)
						{
							AlfaReference provRef = row.GetReference(objSvcDs.Columns.IndexOf("Provider"));
							// An empty provider on the old service leaves objRef as the provider.
							if (!provRef.IsEmpty)
							{
								svcInst.PutValue("Provider", provRef);
							}

							AlfaSql indicatorSql = new AlfaSql("Indicator", "");
							indicatorSql.Where = "Object Contains '" + row.Reference + "'";
							AlfaRefArray evRefs = aCntx.GetDataSet(indicatorSql).GetRowsReferences();
							for (int k = 0; k < evRefs.Count; k++)
							{
								AlfaInstance evInst = aCntx.CreateInstance("Indicator");
								modelSource.AddRelation(evInst, "Object", svcInst);
								// Each source indicator is copied onto the new service, and a scan
								// instance is created for the copy.
								IndicatorManager.Copy(aCntx, evRefs[k], evInst.Reference);
								EvaluationManager.CreateIndicatorScanInstance(aCntx, evInst.Reference);
							}

							AlfaInstance objSvcInst = aCntx.GetInstance(row.Reference);
							if (objSvcInst != null)
							{
								BusinessObjectManager.CopyObjectData(aCntx, objSvcInst, svcInst);
							}
							
							AlfaSql supportSql = new AlfaSql("BusinessSupport", "");
							supportSql.Join = "INNERJOIN BusinessService ON BusinessSupport.BusinessServices = BusinessService.REFSTR";
							// Selects the BusinessSupport records linked to a service that objRef
							// provides for aFunRef and whose function is not one of funRefs. Each
							// of these records is then linked to the new service.
							supportSql.Where = "(AND BusinessService.Provider CONTAINS '" + objRef + "' BusinessService.Function CONTAINS '"
								  + aFunRef + "' BusinessService.Function NOT CONTAINSOR '" + funRefs.ToCommaString() + "')";
							AlfaRefArray suppRefs = aCntx.GetDataSet(supportSql).GetRowsReferences();
							suppRefs.RemoveDuplications();
							for (int k = 0; k < suppRefs.Count; k++)
							{
								aCntx.AddRelation(suppRefs[k], "BusinessServices", svcInst.Reference);
							}
						}
					}
				}
			}

			// The old services are deleted only after their indicators, data and support links
			// have been read above.
			for (int i = 0; i < bsInstRefs.Count; i++)
			{
				aCntx.DeleteInstance(bsInstRefs[i]);
			}
		}

		/// <summary>
		/// Folds funRefs into aFunRef. Each data usage of a merged function is either moved to
		/// aFunRef with a direct DBMS UPDATE or, when aFunRef already uses the same data, deleted.
		/// Every object that had a service for a merged function but none for aFunRef gets a new
		/// one, and the old services are then removed. Project, demand and dimension links are
		/// merged last.
		/// </summary>
		public static void MergeBusinessFunctions(IAlfaContext aCntx, AlfaReference aFunRef, AlfaRefArray funRefs)
		{
			AlfaModelSource modelSource = (aCntx as AlfaContext).ModelSource;

			string sqlStr = String.Format("SELECT OBJECT, DATA FROM BUSINESSDATAUSAGE WHERE OBJECT = '{0}'", aFunRef);
			// The table is keyed by the data values aFunRef already uses.
			System.Collections.Hashtable objDataHashTable = aCntx.ModelSource.GetDataSetSql(sqlStr).CreateHashTableForColumn("DATA");

			sqlStr = String.Format("SELECT REFSTR, DATA FROM BUSINESSDATAUSAGE WHERE OBJECT IN {0}", funRefs.ToString_NativeSql());
			AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sqlStr);
			for (int i = 0; i < ds.Count; i++)
			{
				string dataId = ds.GetString(i, "DATA");
				if (objDataHashTable.ContainsKey(dataId))
				{
					// Duplicate data for aFunRef, so the usage row is deleted instead of being
					// moved.
					sqlStr = "DELETE FROM BUSINESSDATAUSAGE WHERE REFSTR = '{0}'";
					sqlStr = String.Format(sqlStr, ds.GetString(i, "REFSTR"));
				}
				else
				{
					sqlStr = "UPDATE BUSINESSDATAUSAGE SET OBJECT = '{0}' WHERE REFSTR = '{1}'";
					sqlStr = String.Format(sqlStr, aFunRef, ds.GetString(i, "REFSTR"));
					// Once a data value has been moved, a later usage of the same data from
					// another merged function is deleted rather than moved too.
					objDataHashTable[dataId] = i;
				}

				AlfaNativeSql sql = new AlfaNativeSql(sqlStr);
				// The command runs on the DBMS as native SQL, once for each usage row.
				sql.ExecutionType = AQLExecutionType.DBMS;
				aCntx.ModelSource.ExecuteCommandSql(sql);
			}

			// ds now holds aFunRef's own values, and the new services take Category from row 0.
			ds = aCntx.GetDataSet(aFunRef, "Name,Description,Category", "");
			AlfaRefArray objRefs = new AlfaRefArray();
			AlfaRefArray oldSvcRefs = new AlfaRefArray();
			for (int i = 0; i < funRefs.Count; i++)
			{
				AlfaSql sql = new AlfaSql("BusinessService", "Name");
				sql.Where = "Function Contains '" + funRefs[i] + "'";
				AlfaRefArray bsInstRefs = aCntx.GetDataSet(sql).GetRowsReferences();
				if (bsInstRefs.Count != 0)
				{
					AlfaRefArray bsObjRefs = aCntx.GetDataSet(bsInstRefs, "Object", "").GetColumnRefArray("Object");
					bsObjRefs.RemoveDuplications();
					// Objects of every old service are gathered first; the services themselves
					// are deleted once the new services and their support links are built.
					objRefs.Adjoin(bsObjRefs);
					oldSvcRefs.Adjoin(bsInstRefs);
				}
			}

			AlfaSql sql1 = new AlfaSql("BusinessService", "Function");
			sql1.Where = "Function Contains '" + aFunRef + "'";
			AlfaRefArray bsInstRefs1 = aCntx.GetDataSet(sql1).GetRowsReferences();
			// The array of service references is replaced by the objects of those services.
			bsInstRefs1 = aCntx.GetDataSet(bsInstRefs1, "Object", "").GetColumnRefArray("Object");
			bsInstRefs1.RemoveDuplications();
			// Objects that already hold a service for aFunRef are dropped, so none of them gets a
			// second one.
			objRefs = objRefs.Difference(bsInstRefs1);

			for (int i = 0; i < objRefs.Count; i++)
			{
				AlfaReference objRef = objRefs[i];
				AlfaInstance svcInst = aCntx.CreateInstance("BusinessService");
				svcInst.PutValue("Name", aCntx.GetValue(aFunRef, "Name"));
				svcInst.PutValue("Description", aCntx.GetValue(aFunRef, "Description"));
				svcInst.PutValue("Object", objRef);
				svcInst.PutValue("Provider", objRef);
				svcInst.PutValue("Category", ds.GetReference(0, "Category"));
				svcInst.PutValue("Function", aFunRef);

				AlfaSql sql = new AlfaSql("BusinessSupport", "");
				sql.Join = "INNERJOIN BusinessService ON BusinessSupport.BusinessServices = BusinessService.REFSTR";
				// Finds the BusinessSupport records linked to a service that objRef provides for
				// any merged function other than aFunRef, and links each of them to the new
				// service.
				sql.Where = "(AND BusinessService.Provider CONTAINS '" + objRef + "' BusinessService.Function CONTAINSOR '" + funRefs.ToCommaString()
							+ "' BusinessService.Function NOT CONTAINS '" + aFunRef + "')";
				AlfaRefArray suppRefs = aCntx.GetDataSet(sql).GetRowsReferences();
				suppRefs.RemoveDuplications();
				for (int j = 0; j < suppRefs.Count; j++)
				{
					aCntx.AddRelation(suppRefs[j], "BusinessServices", svcInst.Reference);
				}
			}

			for (int i = 0; i < oldSvcRefs.Count; i++)
			{
				aCntx.DeleteInstance(oldSvcRefs[i]);
			}
			
			// The project, demand and dimension merges run after the services have been rebuilt.
			ProjectManager.MergeProjectArch(aCntx, aFunRef, funRefs);
			DemandManager.MergeDemandArch(aCntx, aFunRef, funRefs);
			MergeDimensions(aCntx, aFunRef, funRefs);
		}

		/// <summary>
		/// Renames services with a direct native UPDATE that bypasses instances. The UPDATE sets
		/// Name on every BusinessService and BusinessModuleService row whose Function column equals
		/// aRef. A class is skipped when it is missing, when it lacks a Name or a Function
		/// property, or when SqlUtil returns an empty update item.
		/// </summary>
		public static void ChangeFunctionName(IAlfaContext aCntx, AlfaReference aRef, AlfaValue newName)
		{
			AlfaClass cls = aCntx.ModelSource.FindClassByName("BusinessService");
			if (cls != null)
			{
				int nameIdx = cls.GetPropertyIndex("Name");
				if (cls.GetPropertyIndex("Function") >= 0 && nameIdx >= 0)
				{
					string item = SqlUtil.CreateUpdateItem(aCntx, cls, "Name", newName);
					if (!string.IsNullOrEmpty(item))
					{
						string nativeSql = "UPDATE " + cls.DBTableName + " SET " + item + " WHERE " + cls.DBFieldName("Function") + " = '" + aRef + "'";
						aCntx.ModelSource.ExecuteNativeSqlDirect(nativeSql);
					}
				}
			}

			cls = aCntx.ModelSource.FindClassByName("BusinessModuleService");
			if (cls != null)
			{
				int nameIdx = cls.GetPropertyIndex("Name");
				if (cls.GetPropertyIndex("Function") >= 0 && nameIdx >= 0)
				{
					string item = SqlUtil.CreateUpdateItem(aCntx, cls, "Name", newName);
					if (!string.IsNullOrEmpty(item))
					{
						string nativeSql = "UPDATE " + cls.DBTableName + " SET " + item + " WHERE " + cls.DBFieldName("Function") + " = '" + aRef + "'";
						aCntx.ModelSource.ExecuteNativeSqlDirect(nativeSql);
					}
				}
			}
		}

		/// <summary>
		/// If the service's Object equals anObjRef, the service is deleted. Otherwise the service's
		/// own Object value is added as a Provider relation.
		/// </summary>
		public static void DeleteComponentBusinessService(IAlfaContext aCntx, AlfaReference anObjRef, AlfaReference aServRef)
		{
			AlfaReference provRef = aCntx.GetRefValue(aServRef, "Object");
			if (provRef.Equals(anObjRef))
			{
				aCntx.DeleteInstance(aServRef);
			}
			else
			{
				aCntx.AddRelation(aServRef, "Provider", provRef);
			}
		}

		
		/// <summary>
		/// Returns true only when objRef has no service for aFun in the chosen class; the four
		/// listed solution classes read SolutionBusinessService.
		/// </summary>
		public static bool ValidateBusinessFunction(IAlfaContext aCntx, AlfaReference objRef, AlfaReference aFun)
		{
			string serviceClassName = "BusinessService";

			string className = aCntx.GetClassName(objRef);
			if (className == "SolutionBusinessProcess" || 
				className == "SolutionApplication" || 
				className == "SolutionComponent" || 
				className == "SolutionLocalComponent")
			{
				serviceClassName = "SolutionBusinessService";
			}

			AlfaSql sql = new AlfaSql(serviceClassName, "");
			sql.Where = "(AND Object Contains '" + objRef + "' Function Contains '" + aFun + "')";
			AlfaDataSet services = aCntx.GetDataSet(sql);
			if (services.Count == 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds aServRef to anObjRef's RoutedServices, which GetObjectRoutedServices later reads.
		/// It throws when the service does not exist, or when anObjRef is already its Object or its
		/// Provider. Routing the same service twice is not checked here.
		/// </summary>
		public static void RouteService(IAlfaContext aCntx, AlfaReference anObjRef, AlfaReference aServRef)
		{
			AlfaDataSet ds = aCntx.GetDataSet(aServRef, "Object,Provider", "");
			if (ds.Count == 0)
			{
				throw new AlfaSolutionException(SolTr.Translate("The business service does not exist."));
			} 
			if (ds.GetReference(0, "Object").Equals(anObjRef) || ds.GetReference(0, "Provider").Equals(anObjRef))
			{
				throw new AlfaSolutionException(SolTr.Translate("The application's own business services cannot be exposed."));
			}

			aCntx.AddRelation(anObjRef, "RoutedServices", aServRef);
		}

		/// <summary>
		/// Creates one BFDimension from aBaseRef to each entry in refs that is not linked yet,
		/// giving every new link the stereotype passed in. Adding each new entry to inDimsRefs also
		/// skips repeats within refs. A model without a BFDimension class makes this a no-op.
		/// </summary>
		public static void AssignDimensions(IAlfaContext aCntx, AlfaReference aBaseRef, AlfaRefArray refs, string connectionStereotype = "")
		{
			if (aCntx.FindClassByName("BFDimension") == null)
			{
				return;
			}

			AlfaSql sql = new AlfaSql("BFDimension", "Dimension");
			sql.Where = "Owner CONTAINS " + aBaseRef.ToSqlString();
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			AlfaRefArray inDimsRefs = ds.GetColumnRefArray("Dimension");
			for (int i = 0; i < refs.Count; i++)
			{
				if (!inDimsRefs.Contains(refs[i]))
				{
					var binInst = aCntx.CreateInstance("BFDimension");
					binInst.PutValue("Owner", aBaseRef);
					binInst.PutValue("Dimension", refs[i]);
					binInst.PutValue("Stereotype", connectionStereotype);
					inDimsRefs.Add(refs[i]);
				}
			}
		}
		/// <summary>
		/// Deletes every BFDimension owned by aBaseRef with one delete command; a model without the
		/// class makes this a no-op.
		/// </summary>
		public static void RemoveDimensions(IAlfaContext aCntx, AlfaReference aBaseRef)
		{
			if (aCntx.FindClassByName("BFDimension") == null)
			{
				return;
			}

			AlfaDeleteSql sql = new AlfaDeleteSql("BFDimension");
			sql.Where = "Owner CONTAINS " + aBaseRef.ToSqlString();
			aCntx.ModelSource.ExecuteCommandSql(sql);
		}

		/// <summary>
		/// Copies each of the source's BFDimension links to the target unless the target already
		/// has that Dimension. A copy takes Dimension, Stereotype and the public properties, then
		/// gets the target as Owner. For example, with source dimensions A and B and target
		/// dimension A, only B is created.
		/// </summary>
		public static void CopyDimensions(IAlfaContext aCntx, AlfaReference aSrcRef, AlfaReference aTargetRef)
		{
			AlfaSql sql = new AlfaSql("BFDimension", "Dimension");
			sql.Where = "Owner CONTAINS " + aSrcRef.ToSqlString();
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			if (AlfaDataSet.IsNullOrEmpty(ds))
			{
				return;
			}
			AlfaInstRefArray srcDimRefs = new AlfaInstRefArray(ds.GetRowsReferences());
			aCntx.ModelSource.GetInstances(srcDimRefs);

			sql = new AlfaSql("BFDimension", "Dimension");
			sql.Where = "Owner CONTAINS " + aTargetRef.ToSqlString();
			ds = aCntx.GetDataSet(sql);
			AlfaRefArray dstDimsRefs = ds.GetColumnRefArray("Dimension");

			for (int i = 0; i < srcDimRefs.Count; i++)
			{
				var srcDimInst = srcDimRefs[i].Instance;
				if (srcDimInst != null)
				{
					var rel = aCntx.GetRefValue((IAlfaInstance)srcDimInst, "Dimension");
					if (!dstDimsRefs.Contains(rel))
					{
						var binInst = aCntx.CreateInstance("BFDimension");
						aCntx.ModelSource.CopyInstance(srcDimInst, binInst, "Dimension,Stereotype");
						aCntx.ModelSource.CopyInstancePublicProperties(srcDimInst, binInst);
						binInst.PutValue("Owner", aTargetRef);
						// Adding the dimension here also stops two source links with the same
						// Dimension from producing two copies.
						dstDimsRefs.Add(rel);

					}
				}
			}
		}

		/// <summary>
		/// Moves the BFDimension links of otherRefs to aBaseRef by rewriting their Owner, and
		/// deletes the links whose Dimension aBaseRef already has. The dictionary works as a set
		/// that grows as links are moved. For example, if the base has A and the others have A, B
		/// and B, A is deleted, the first B is moved and the second B is deleted.
		/// </summary>
		public static void MergeDimensions(IAlfaContext aCntx, AlfaReference aBaseRef, AlfaRefArray otherRefs)
		{
			AlfaSql sql = new AlfaSql("BFDimension", "Dimension");
			sql.Where = "Owner CONTAINS " + aBaseRef.ToSqlString();
			AlfaDataSet ds = aCntx.GetDataSet(sql);

			var e = new System.Collections.Generic.Dictionary<AlfaReference, AlfaReference>();
			foreach (AlfaReference r in ds.GetColumnRefArray("Dimension"))
			{
				e[r] = r;
			}

			sql = new AlfaSql("BFDimension", "Dimension");
			sql.Where = "Owner IN " + otherRefs.ToString_AQL();
			ds = aCntx.GetDataSet(sql);

			var updRefs = new AlfaRefArray();
			var removeRefs = new AlfaRefArray();
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference r = ds.GetReference(i, "Dimension");
				if (e.ContainsKey(r))
				{
					removeRefs.Add(ds[i].Reference);
				}
				else
				{
					updRefs.Add(ds[i].Reference);
					e[r] = r;
				}
			}

			if (updRefs.Count > 0)
			{
				AlfaUpdateSql usql = new AlfaUpdateSql("BFDimension");
				usql.Where = "REFSTR IN " + updRefs.ToString_AQL();
				usql.Update = "Owner = " + aBaseRef.ToSqlString();
				aCntx.ModelSource.ExecuteCommandSql(usql);
				usql.ExecutionType = AQLExecutionType.DBMS;
			}

			if (removeRefs.Count > 0)
			{
				aCntx.ModelSource.DeleteInstances(removeRefs);
			}
		}
	}
}
