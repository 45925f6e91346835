/*
 * Loads, edits and maintains business-support records as seen from one base object. OnGetData
 * calls GetBusinessSupportDataSet, which queries the support rows whose link columns (Object,
 * XObject, YObject) point at the base reference. It then adds display columns from the linked
 * provider, process or domain, and organisation-unit or product objects. It also marks support
 * dates that fall outside the provider's own date range and appends the names of related aspects.
 * OnCreateInstance links a new support to the base object, OnAddInstance extends the selected
 * supports, OnBeforeEdit picks an editor view from the classes found at the three link ends, and
 * OnExecuteAction's AlignDates moves out-of-range dates back inside the provider's range. The
 * bsClassName field is set while data is loaded and read again by AlignDates, so AlignDates works
 * on whichever support class was loaded last.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary> 
	/// Default BusinessSupport Handler.
	/// </summary>
	
	[AlfaClass("PresentationObjectHandler")]
	public class ObjectBusinessSupport : ObjectRelationDataSet
	{
		/// <summary>
		/// Created on the first OnGetData call and kept for the life of the handler;
		/// GetBusinessSupportDataSet reads its AspectClasses, so OnGetData must have set it before
		/// that method runs.
		/// </summary>
		protected ITMapDef mapDef;
		/// <summary>
		/// Overwritten from vx.ClassName on every GetBusinessSupportDataSet call; AlignDates builds
		/// its column names from it, so it must name the class whose rows are currently in the
		/// grid.
		/// </summary>
		protected string bsClassName="BusinessSupport"; 

		public ObjectBusinessSupport()
		{			
		}

		/// <summary>
		/// Runs in a fixed order: button visibility, the lazily created map definition, the read of
		/// the object definition, then the data query. Any exception is stored in the object's
		/// ErrorState instead of being thrown.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				this.EnableButtons(anObject);
				if (mapDef == null)
					mapDef = ITMapDef.CreateMapDef(Cntx);
				anObject.ObjectDef.AllowWizardOverload = false;
				ReadDefinition(anObject);
				// The data set is cleared before the query, so a query that throws leaves the grid
				// empty rather than showing the previous rows.
				anObject.DataSet = null;
				AlfaDataSet ds = GetBusinessSupportDataSet(anObject.BaseReference);
				anObject.DataSet = ds;
			}
			catch (Exception Exp)
			{
				anObject.ErrorState.Set(Exp, AppError.Error);
			}
		}

		/// <summary>
		/// Builds the grid for one base reference. The main query selects support rows whose link
		/// column contains the base reference. Four or five lookup sets are then read for the
		/// distinct referenced objects and copied into extra columns row by row. Date cells outside
		/// the provider's range are marked, aspect names are added, and the result is sorted on all
		/// columns. The base object's class decides which link column is filtered on and which
		/// extra columns are left out, because they would only repeat the base object.
		/// </summary>
		protected AlfaDataSet GetBusinessSupportDataSet(AlfaReference aBaseReference)
		{
			// Any base class that is not one of the switch cases below ends in the exception in
			// the default branch, which OnGetData turns into an error state.
			string baseClassName = Cntx.GetClassName(aBaseReference);
			bsClassName = vx.ClassName;
			string bsShowProps = vx.GetClassShowProps(bsClassName);

			AlfaStrArray bsPropNames = new AlfaStrArray(bsShowProps, ',');
			// For the tactical and strategic classes, ObjectState is removed from the class
			// entry's ShowProps itself, not from a local copy. The re-read just below, and the
			// caption pass near the end, therefore no longer see it.
			if (bsClassName.Equals("TacticalBusinessSupport") || bsClassName.Equals("StrategicBusinessSupport"))
			{
				AlfaClassEntry entry = vx.Entries.Find(bsClassName);
				bsPropNames.Remove("ObjectState");
				entry.ShowProps = bsPropNames.ToCommaString();
			}
			
			bsShowProps = vx.GetClassShowProps(bsClassName);
			// Non-strategic supports need StartDate and EndDate in the result, because the per-row
			// date check reads both columns. They are appended only when the comma list does not
			// already contain the text.
			if (!bsClassName.Equals("StrategicBusinessSupport"))
			{
				if (bsShowProps.IndexOf("StartDate") == -1)
					bsShowProps = bsShowProps + ",StartDate";
				if (bsShowProps.IndexOf("EndDate") == -1)
					bsShowProps = bsShowProps + ",EndDate";
			}
			// The three link columns are always selected: the WHERE clause tests them, and the
			// lookup sets are built from their values.
			bsShowProps = bsShowProps+",Object,XObject,YObject";
			
			bsPropNames = new AlfaStrArray(bsShowProps, ',');
			// Every property becomes a qualified column name. For example, "Name,Object" for
			// TacticalBusinessSupport becomes
			// "TacticalBusinessSupport.Name,TacticalBusinessSupport.Object", and ITMasterPlan.Name
			// is then added, supplied by the join set below.
			bsPropNames.AddPrefix(bsClassName+ ".");
			if (bsClassName.Equals("TacticalBusinessSupport"))
			  bsPropNames.Add("ITMasterPlan.Name");
			if (bsClassName.Equals("StrategicBusinessSupport"))
			  bsPropNames.Add("ITStrategy.Name");

			AlfaSql sql = new AlfaSql(bsClassName, bsPropNames.ToCommaString());
			sql.SetVersion5();
			if (bsClassName.Equals("TacticalBusinessSupport"))
			{
				sql.Join = "INNERJOIN ITMasterPlan ON TacticalBusinessSupport.ITMasterPlan = ITMasterPlan.REFSTR";
			}
			if (bsClassName.Equals("StrategicBusinessSupport"))
			{
				sql.Join = "INNERJOIN ITStrategy ON StrategicBusinessSupport.ITStrategy = ITStrategy.REFSTR";
			}
			// The base reference must appear in the link column that corresponds to its class, and
			// the other link columns must be filled. For example, an OrgaUnit base R with class
			// BusinessSupport gives "(AND BusinessSupport.YObject Contains 'R'
			// BusinessSupport.XObject IS NOT NULL BusinessSupport.Object IS NOT NULL)".
			switch (baseClassName)
			{
				case "Application":
				case "ICTObject":
				case "SystemBuildingBlock":
					sql.Where = string.Format("(AND {0}.Object Contains '{1}' {0}.XObject IS NOT NULL {0}.YObject IS NOT NULL)", bsClassName, aBaseReference);
					break;
				case "OrgaUnit":
					sql.Where = string.Format("(AND {0}.YObject Contains '{1}' {0}.XObject IS NOT NULL {0}.Object IS NOT NULL)", bsClassName, aBaseReference);
					break;
				case "MarketProduct":
					sql.Where = string.Format("(AND {0}.YObject Contains '{1}' {0}.XObject IS NOT NULL {0}.Object IS NOT NULL)", bsClassName, aBaseReference);
					break;
				case "BusinessProcess":
					sql.Where = string.Format("(AND {0}.XObject Contains '{1}' {0}.YObject IS NOT NULL {0}.Object IS NOT NULL)", bsClassName, aBaseReference);
					break;
				case "Domain":
					sql.Where = string.Format("(AND {0}.XObject Contains '{1}' {0}.YObject IS NOT NULL {0}.Object IS NOT NULL)", bsClassName, aBaseReference);
					break;
				// A process-version base is matched through BPVersion, so all three link columns
				// must be non-null.
				case "BusinessProcessVersion":
					sql.Where = string.Format("(AND {0}.BPVersion Contains '{1}' {0}.XObject IS NOT NULL {0}.YObject IS NOT NULL {0}.Object IS NOT NULL)", bsClassName, aBaseReference);
					break;
				default:
                    throw new AlfaSolutionException(SolTr.Translate("The presentation object's base class is not known."));
			}
			AlfaDataSet mainDs = Cntx.GetDataSet(sql);

			// Distinct provider references are read once. They serve both the provider lookup set
			// and the MetaInfo date set read later.
			AlfaRefArray attrRefArray = mainDs.GetColumnRefArray(bsClassName + ".Object");
			attrRefArray.RemoveDuplications();
			AlfaDataSet attrDs;
			string showProps;
			AlfaClass att;
			
			// att is the class used for the provider column captions: Application by default, or
			// ICTObject for strategic supports.
			att = Cntx.FindClassByName("Application");
			showProps = vx.GetClassShowProps("Application");
			if (bsClassName.Equals("StrategicBusinessSupport"))
			{
				att = Cntx.FindClassByName("ICTObject");
				showProps = vx.GetClassShowProps("ICTObject");
			}
			// An empty show-property list falls back to Name and Version.
			if (showProps == "") showProps = "Name,Version";
			attrDs = Cntx.GetDataSet(attrRefArray, showProps, "");
			// Name and Version are combined only when both columns are present; otherwise attrDs
			// keeps its columns as read.
			if (attrDs.Columns.Contains("Name") && attrDs.Columns.Contains("Version"))
				attrDs.JoinColumns("Name,Version", "Name", " v.");
            // XObject may hold either a process or a domain; the row loop tells them apart by
            // ClassId. The same distinct list is therefore built twice and narrowed by
            // RemoveIfClass, once with the BusinessProcess id here and once with the Domain id
            // below.
            AlfaRefArray procRefArray = mainDs.GetColumnRefArray(bsClassName+".XObject");
			procRefArray.RemoveDuplications();
			AlfaClass procClass = Cntx.FindClassByName("BusinessProcess");
			procRefArray.RemoveIfClass(procClass.Id, false);
			showProps = vx.GetClassShowProps("BusinessProcess");
			if (showProps == "") showProps = "LevelID,Name";
			AlfaDataSet procSet = Cntx.GetDataSet(procRefArray, showProps, "");
			procSet.JoinColumns("LevelID,Name", "Name", " ");
			// The lookup set is re-sorted by Name. Rows are later found with Rows.IndexOf on the
			// reference, so this order does not affect matching.
			procSet.SortColumns.Clear();
            procSet.SortColumns.Add("Name");

            AlfaRefArray domainRefArray = mainDs.GetColumnRefArray(bsClassName + ".XObject");
            domainRefArray.RemoveDuplications();
			AlfaClass domainClass = Cntx.FindClassByName("Domain");
            domainRefArray.RemoveIfClass(domainClass.Id, false);
			showProps = vx.GetClassShowProps("Domain");
			if (showProps == "") showProps = "LevelID,Name";
            AlfaDataSet domainSet = Cntx.GetDataSet(domainRefArray, showProps, "");
            domainSet.JoinColumns("LevelID,Name", "Name", " ");
            domainSet.SortColumns.Clear();
            domainSet.SortColumns.Add("Name");

            // YObject likewise holds either an organisation unit or a market product, so it is
            // split by class in the same way as XObject.
            AlfaRefArray orgaRefArray = mainDs.GetColumnRefArray(bsClassName+".YObject");
			orgaRefArray.RemoveDuplications();
			AlfaClass orgaClass = Cntx.FindClassByName("OrgaUnit");
			orgaRefArray.RemoveIfClass(orgaClass.Id, false);
			showProps = vx.GetClassShowProps("OrgaUnit");
			if (showProps == "") showProps = "Name";
			AlfaDataSet orgaSet = Cntx.GetDataSet(orgaRefArray, showProps, "");

			AlfaRefArray productRefArray = mainDs.GetColumnRefArray(bsClassName + ".YObject");
			productRefArray.RemoveDuplications();
			AlfaClass productClass = Cntx.FindClassByName("MarketProduct");
			productRefArray.RemoveIfClass(productClass.Id, false);
			showProps = vx.GetClassShowProps("MarketProduct");
			if (showProps == "") showProps = "Name";
			AlfaDataSet productSet = Cntx.GetDataSet(productRefArray, showProps, "");

			// The main set gets fresh layout info. The fixed column count comes from
			// vx.NumberOfFixedColumns, and the captions below are attached by column index.
			mainDs.SortColumns.Clear();
			mainDs.Info = new AlfaDataSetInfo();
			mainDs.Info.FixedColCount = vx.NumberOfFixedColumns;
			mainDs.Info.Layout = AlfaDataSetLayout.Resizable;
			
			// Provider columns are added only when the base object is not a provider itself, and
			// only if attrDs has at least one row, because each new column takes its type from
			// attrDs[0]. Each column is named "Object.<property>".
			if (baseClassName != "Application" && baseClassName != "ICTObject" && baseClassName != "SystemBuildingBlock" && attrDs.Count!=0)
			{
				for( int i=0; i<attrDs.Columns.Count; i++)
				{
					string colName="Object."+attrDs.Columns[i];
					mainDs.AddColumn(colName, attrDs[0][i].Type, false);
					AlfaProperty p = att.GetProperty(attrDs.Columns[i]);
					string propertyCaption = Cntx.GetPropertyCaption(att.Name, p, true);
					string caption = Tr.TranslateMM(att.Caption) + " "+propertyCaption;
					caption = SolTr.Translate("Business Support Provider")+ " "+propertyCaption;
					// Columns.Count-1 is the index of the column just added, so each caption lands
					// on its own new column.
					mainDs.Info.CreateColInfo(caption, mainDs.Columns.Count-1);
				}
			}
			// Process columns ("Proc.<property>") are omitted when the base is a process. As
			// above, the type comes from the first lookup row, which is why an empty set adds
			// nothing.
			if (baseClassName != "BusinessProcess" && procSet.Count != 0)
			{
				for(int i=0; i<procSet.Columns.Count; i++)
				{
					string colName = "Proc."+procSet.Columns[i];
					mainDs.AddColumn(colName, procSet[0][i].Type, false);
					AlfaProperty p = procClass.GetProperty(procSet.Columns[i]);
					string caption = Tr.TranslateMM(procClass.Caption) + " "+Cntx.GetPropertyCaption(procClass, p, true);
					mainDs.Info.CreateColInfo(caption, mainDs.Columns.Count-1);
				}
			}
            // Domain columns ("Domain.<property>") are omitted when the base is a domain.
            if (baseClassName != "Domain" && domainSet.Count != 0)
            {
                for (int i = 0; i < domainSet.Columns.Count; i++)
                {
                    string colName = "Domain." + domainSet.Columns[i];
                    mainDs.AddColumn(colName, domainSet[0][i].Type, false);
                    AlfaProperty p = domainClass.GetProperty(domainSet.Columns[i]);
					string caption = Tr.TranslateMM(domainClass.Caption) + " "+Cntx.GetPropertyCaption(domainClass, p, true);
                    mainDs.Info.CreateColInfo(caption, mainDs.Columns.Count-1);
                }
            }
			// Organisation columns ("Org.<property>") are omitted when the base is an organisation
			// unit.
			if (baseClassName != "OrgaUnit" && orgaSet.Count != 0)
			{
				for(int i=0; i<orgaSet.Columns.Count; i++)
				{
					string colName = "Org."+orgaSet.Columns[i];
					mainDs.AddColumn(colName, orgaSet[0][i].Type, false);
					AlfaProperty p = orgaClass.GetProperty(orgaSet.Columns[i]);
					// The property caption is taken from orgaClass.
					string caption = Tr.TranslateMM(orgaClass.Caption) +" "+Cntx.GetPropertyCaption(orgaClass, p, true);
					mainDs.Info.CreateColInfo(caption, mainDs.Columns.Count-1);
				}
			}
			// Product columns ("Prod.<property>") are omitted when the base is a market product.
			if (baseClassName != "MarketProduct" && productSet.Count != 0)
			{
				for (int i = 0; i < productSet.Columns.Count; i++)
				{
					string colName = "Prod." + productSet.Columns[i];
					mainDs.AddColumn(colName, productSet[0][i].Type, false);
					AlfaProperty p = productClass.GetProperty(productSet.Columns[i]);
					string caption = Tr.TranslateMM(productClass.Caption) +" "+Cntx.GetPropertyCaption(productClass, p, true);
					mainDs.Info.CreateColInfo(caption, mainDs.Columns.Count-1);
				}
			}

            // The provider's own StartDate, EndDate and ObjectState, keyed by provider reference,
            // used for the range check in the row loop.
            AlfaDataSet MetaInfo = Cntx.GetDataSet(attrRefArray, "StartDate,EndDate,ObjectState", "");

			// Each support row is filled from the lookup sets by matching its link references. A
			// row whose reference is not found, or whose columns were never added, is left empty
			// in those cells.
			for ( int rowIndex=0; rowIndex<mainDs.Count; rowIndex++)
			{
				AlfaReference refAttribute = AlfaReference.Empty;
				int index = -1;
				
				if (baseClassName != "Application" && baseClassName != "ICTObject" && baseClassName != "SystemBuildingBlock")
				{
					refAttribute = mainDs.GetReference(rowIndex, bsClassName+".Object");
					index = attrDs.Rows.IndexOf(refAttribute);
					if (index != -1)
					{
						for( int ci=0; ci<attrDs.Columns.Count; ci++)
						{
							mainDs.PutValue(rowIndex, "Object."+attrDs.Columns[ci], attrDs[index][ci]);
						}
					}
				}
				// This step is skipped when the base is a process or a domain, because XObject is
				// then the base itself. Otherwise the reference's ClassId selects the process set,
				// and any other class is looked up in the domain set.
				if (baseClassName != "BusinessProcess" && baseClassName != "Domain")
				{
					refAttribute = mainDs.GetReference(rowIndex, bsClassName+".XObject");
					if (refAttribute.ClassId == procClass.Id)
					{
						index = procSet.Rows.IndexOf(refAttribute);
						if (index != -1)
						{
							for( int ci=0; ci<procSet.Columns.Count; ci++)
							{
								mainDs.PutValue(rowIndex, "Proc."+procSet.Columns[ci], procSet[index][ci]);
							}
						}
					}
					else
					{
						index = domainSet.Rows.IndexOf(refAttribute);
						if (index != -1)
						{
							for( int ci=0; ci<domainSet.Columns.Count; ci++)
							{
								mainDs.PutValue(rowIndex, "Domain."+domainSet.Columns[ci], domainSet[index][ci]);
							}
						}
					}

				}
				// The YObject reference is handled the same way: the organisation set for OrgaUnit
				// ids, the product set otherwise.
				if (baseClassName != "OrgaUnit" && baseClassName != "MarketProduct")
				{
					refAttribute = mainDs.GetReference(rowIndex, bsClassName+".YObject");
					if (refAttribute.ClassId == orgaClass.Id)
					{
						index = orgaSet.Rows.IndexOf(refAttribute);
						if (index != -1)
						{
							for( int ci=0; ci<orgaSet.Columns.Count; ci++)
							{
								mainDs.PutValue(rowIndex, "Org."+orgaSet.Columns[ci], orgaSet[index][ci]);
							}
						}
					}
					else
					{
						index = productSet.Rows.IndexOf(refAttribute);
						if (index != -1)
						{
							for (int ci = 0; ci < productSet.Columns.Count; ci++)
							{
								mainDs.PutValue(rowIndex, "Prod." + productSet.Columns[ci], productSet[index][ci]);
							}
						}
					}
				}
				
				// The range check runs only where the date columns were added, so strategic
				// supports are excluded; it is also skipped for a SystemBuildingBlock base.
				// Example: a provider range of 10 to 20 marks a start of 20 (start must be below
				// the end) and an end of 10 (end must be above the start), while a start of 10 and
				// an end of 20 pass.
				if (!bsClassName.Equals("StrategicBusinessSupport") && !baseClassName.Equals("SystemBuildingBlock"))
				{
					AlfaReference r = mainDs.GetReference(rowIndex, bsClassName + ".Object");
					index = MetaInfo.Rows.IndexOf(r);
					if (index != -1)
					{
						DateTime startDate = MetaInfo.GetDate(index, "StartDate");
						DateTime endDate = MetaInfo.GetDate(index, "EndDate");
						DateTime start2Date = mainDs.GetDate(rowIndex, bsClassName + ".StartDate");
						DateTime end2Date = mainDs.GetDate(rowIndex, bsClassName + ".EndDate");
						if (start2Date < startDate || start2Date >= endDate)
						{
							// The marked cell is drawn in yellow on red. Nothing in the stored
							// data changes; AlignDates applies the same bounds when it corrects
							// values.
							AlfaDataSetCellInfo info = mainDs.CreateCellInfo(rowIndex, mainDs.Columns.IndexOf(bsClassName + ".StartDate"), true);
							info.FgColor = Color.Yellow;
							info.BgColor = Color.Red;
						}
						if (end2Date <= startDate || end2Date > endDate)
						{
							AlfaDataSetCellInfo info = mainDs.CreateCellInfo(rowIndex, mainDs.Columns.IndexOf(bsClassName + ".EndDate"), true);
							info.FgColor = Color.Yellow;
							info.BgColor = Color.Red;
						}
					}
				}				
			}

			// Captions for the support's own columns come from the current show-property list.
			// Columns appended earlier in this method, such as the link columns or added dates,
			// are not in this list and get no caption here. Properties not found on the class are
			// skipped.
			bsPropNames = new AlfaStrArray(vx.GetClassShowProps(bsClassName), ',');
			AlfaClass bsClass = Cntx.FindClassByName(bsClassName);
			for (int i=0; i<bsPropNames.Count; i++)
			{
				AlfaProperty p = bsClass.GetProperty(bsPropNames[i]);
				if (p != null)
				{
					string caption = Cntx.GetPropertyCaption(bsClass, p, true);
					mainDs.Info.CreateColInfo(caption, mainDs.Columns.IndexOf(bsClass.Name+"."+bsPropNames[i]));
				}
			}
			// The joined plan or strategy name column is captioned with that class's caption.
			if (bsClassName.Equals("TacticalBusinessSupport"))
			{
				bsClass = Cntx.FindClassByName("ITMasterPlan");
				mainDs.Info.CreateColInfo(Tr.TranslateMM(bsClass.Caption), mainDs.Columns.IndexOf("ITMasterPlan.Name"));
			}
			if (bsClassName.Equals("StrategicBusinessSupport"))
			{
				bsClass = Cntx.FindClassByName("ITStrategy");
				mainDs.Info.CreateColInfo(Tr.TranslateMM(bsClass.Caption), mainDs.Columns.IndexOf("ITStrategy.Name"));
			}
			// The aspect column is added only when the map definition has aspect classes.
			// RELATIONS is then queried for Aspects links from each support row.
			if (mapDef.AspectClasses.Count > 0)
			{
				mainDs.AddColumn("Aspects", AlfaValueType.String, false);
				mainDs.Info.CreateColInfo(SolTr.Translate("Aspects"), mainDs.GetColIndex("Aspects"), 10);
				AlfaRefArray refs = mainDs.GetRowsReferences();
				if (refs.Count > 0)
				{
					AlfaDataSet ds = null;
					AlfaRefArray temp = new AlfaRefArray(500);
					for (int i = 0; i < refs.Count; i++)
					{
						temp.Add(refs[i]);
						// References are sent in IN lists of at most 500. For example, 1200 rows
						// give batches of 500, 500 and 200. Because refs is non-empty, at least
						// one batch runs and ds is set before it is read.
						if (i == refs.Count - 1 || temp.Count >= 500)
						{
							string sqlText = "SELECT FROMREF, TOREF FROM RELATIONS WHERE FROMREF IN ";
							sqlText = sqlText + temp.ToString_NativeSql() + " AND PROPERTY = N'Aspects'";
							AlfaDataSet d = Cntx.ModelSource.GetDataSetSql(sqlText);
							temp.Clear();
							if (ds == null)
								ds = d;
							else
								ds.AddDataSet(d, false);
						}
					}
					// Maps each support reference to the short names of its aspects; references
					// whose aspect name is empty are left out.
					Hashtable aspectTable = new Hashtable();
					for (int i = 0; i < ds.Count; i++)
					{
						AlfaReference fromRef = ds.GetReference(i, "FROMREF");
						AlfaReference toRef = ds.GetReference(i, "TOREF");
						string aName = ITMap.GetAspectShortName(Cntx, toRef);
						if (!string.IsNullOrEmpty(aName))
						{
							AlfaStrArray ar = (AlfaStrArray)aspectTable[fromRef];
							if (ar == null)
							{
								ar = new AlfaStrArray();
								aspectTable[fromRef] = ar;
							}
							ar.Adjoin(aName);
						}
					}
					// Rows without an entry in the table keep an empty Aspects cell.
					for (int i = 0; i < mainDs.Count; i++)
					{
						AlfaStrArray ar = (AlfaStrArray)aspectTable[mainDs[i].Reference];
						if (ar != null)
							mainDs.PutValue(i, "Aspects", ar.ToCommaString());
					}
				}
			}
			mainDs.TranslateEnumValues("TacticalBusinessSupport.Relevance");
			// Sorts on every column, in the order the columns appear.
			mainDs.SortColumns.Set(mainDs.Columns);
			mainDs.Sort();
			return mainDs;
		}

		/// <summary>
		/// Links a newly created support to the base object. The relation property follows the base
		/// class: Object for providers, YObject for organisation units and products, XObject for
		/// processes and domains. Other base classes add no relation. The base class name is stored
		/// as the ViewPoint global.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string cname = Cntx.GetClassName(anObject.BaseReference);
				anObject.Globals["ViewPoint"] = cname;
				switch (cname)
				{
					case "Application":
					case "ICTObject":
					case "SystemBuildingBlock":
						Cntx.AddRelation(anInfo.Reference, "Object", anObject.BaseReference);
						break;
					case "OrgaUnit":
					case "MarketProduct":
						Cntx.AddRelation(anInfo.Reference, "YObject", anObject.BaseReference);
						break;
					case "BusinessProcess":
						Cntx.AddRelation(anInfo.Reference, "XObject", anObject.BaseReference);
						break;
					case "Domain":
						Cntx.AddRelation(anInfo.Reference, "XObject", anObject.BaseReference);
						break;
				}
			}
			catch (Exception Exp)
			{
				anObject.ErrorState.Set(Exp, AppError.Error);
			}
		}

		/// <summary>
		/// The action name chooses the extension routine. Process and domain actions both use
		/// ExtendBusinessSupportToProcess, and organisation and product actions use
		/// ExtendBusinessSupportToOrganization. Each selected reference is passed together with
		/// anInfo.Reference.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string ActName=anInfo.Name;
				switch (ActName)
				{
					case "ExtendProcess":
					case "ExtendDomain":
						AlfaRefArray selectedProc = anObject.GetSelection();
						// An empty selection returns quietly; an unknown action name throws, and
						// the exception becomes an error state.
						if (selectedProc.Count == 0)
							return;
                        for (int i = 0; i < selectedProc.Count; i++)
                        {
                            BusinessSupportManager.ExtendBusinessSupportToProcess(Cntx, selectedProc[i], anInfo.Reference);
                        }
						return;
					case "ExtendOrga":
					case "ExtendProduct":
						AlfaRefArray selectedOrga = anObject.GetSelection();
						if (selectedOrga.Count == 0)
							return;
                        for (int i = 0; i < selectedOrga.Count; i++)
                        {
                            BusinessSupportManager.ExtendBusinessSupportToOrganization(Cntx, selectedOrga[i], anInfo.Reference);
                        }
						return;
					default:
                        throw new AlfaSolutionException(SolTr.Translate("Invalid operation."));
				}
			}
			catch (Exception Exp)
			{
				anObject.ErrorState.Set(Exp, AppError.Error);
			}
		}

		/// <summary>
		/// Chooses the editor view before base editing runs. For multi-edit, a temporary instance
		/// is prepared. Otherwise the view is picked from the selected support's class, the base
		/// class, and the classes at the link ends.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			AlfaClass cls;
			AlfaInstance inst;
			AlfaInstance orig;
			string cname1;
			string cname2;
			string cname3;

			try
			{
				// Multi-edit copies dates, state and relevance from the first selected support into a
				// temporary CntxBusinessSupport instance. The selection is passed on through
				// Globals.
				if (anInfo.Name == "BS_MultiEdit")
				{
					// Returning here also skips base.OnBeforeEdit, so no edit takes place when
					// there is no data.
					if (anObject.DataSet == null)
						return;
					if (anObject.DataSet.Selection.Count == 0)
                        throw new AlfaSolutionException(SolTr.Translate("No business supports have been selected."));
					anObject.Globals["BSP_References"] = anObject.DataSet.Selection;
					
					cls = Cntx.ModelSource.FindClassByName("CntxBusinessSupport");
					inst = Cntx.ModelSource.CreateTmpInstance(cls); 
					// The values come from the first selected row.
					orig = Cntx.GetInstance(anObject.GetSelection()[0]);
					Cntx.ModelSource.CopyInstance(orig, inst, "StartDate,EndDate,ObjectState,Relevance");
					
					anInfo.Instance = inst;
					// An explicitly requested view is kept; the multi-editor is only the default.
					if (anInfo.View == "") anInfo.View = "BSP_MultiEditor";
				}
				else
				{
					// cname1, cname2 and cname3 are the classes at XObject, YObject and Object.
					// The checks use the two ends other than the base. For example, a tactical
					// support opened from an ICTObject, with a Domain at XObject and a
					// MarketProduct at YObject, gets BSP_ICTO_DOM_PROD_Editor_Tactical. When no
					// pair matches, anInfo.View stays as it was.
					string baseCName = Cntx.GetClassName(anObject.BaseReference);
					string selectedCName = Cntx.GetClassName(anInfo.Reference);
					anObject.Globals["ViewPoint"] = baseCName;
					AlfaReference XRef = Cntx.GetRefValue(anInfo.Reference, "XObject");
					cname1 = Cntx.GetClassName(XRef);
					AlfaReference YRef = Cntx.GetRefValue(anInfo.Reference, "YObject");
					cname2 = Cntx.GetClassName(YRef);
					AlfaReference ORef = Cntx.GetRefValue(anInfo.Reference, "Object");
					cname3 = Cntx.GetClassName(ORef);
					// For plain supports, an ICTObject base shares the Application views, and
					// providers are matched only as Application or OrgaUnit.
					if (selectedCName.Equals("BusinessSupport"))
					{
						switch (baseCName)
						{
							case "Application":
                            case "ICTObject":
								if (cname1.Equals("BusinessProcess") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_APP_PROC_ORG_Editor";
								if (cname1.Equals("BusinessProcess") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_APP_PROC_PROD_Editor";
								if (cname1.Equals("Domain") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_APP_DOM_ORG_Editor";
								if (cname1.Equals("Domain") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_APP_DOM_PROD_Editor";
								break;
							case "BusinessProcess":
								if (cname3.Equals("Application") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_APP_PROC_ORG_Editor";
								if (cname3.Equals("Application") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_APP_PROC_PROD_Editor";
								if (cname3.Equals("OrgaUnit") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_ORG_PROC_ORG_Editor";
								if (cname3.Equals("OrgaUnit") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_ORG_PROC_PROD_Editor";
								break;
							case "Domain":
								if (cname3.Equals("Application") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_APP_DOM_ORG_Editor";
								if (cname3.Equals("Application") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_APP_DOM_PROD_Editor";
								if (cname3.Equals("OrgaUnit") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_ORG_DOM_ORG_Editor";
								if (cname3.Equals("OrgaUnit") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_ORG_DOM_PROD_Editor";
								break;
							case "MarketProduct":
								if (cname3.Equals("Application") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_APP_PROC_PROD_Editor";
								if (cname3.Equals("Application") && cname1.Equals("Domain"))
									anInfo.View = "BSP_APP_DOM_PROD_Editor";
								if (cname3.Equals("OrgaUnit") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_ORG_PROC_PROD_Editor";
								if (cname3.Equals("OrgaUnit") && cname1.Equals("Domain"))
									anInfo.View = "BSP_ORG_DOM_PROD_Editor";
								break;
							case "OrgaUnit":
								if (cname3.Equals("Application") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_APP_PROC_ORG_Editor";
								if (cname3.Equals("Application") && cname1.Equals("Domain"))
									anInfo.View = "BSP_APP_DOM_ORG_Editor";
								if (cname3.Equals("OrgaUnit") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_ORG_PROC_ORG_Editor";
								if (cname3.Equals("OrgaUnit") && cname1.Equals("Domain"))
									anInfo.View = "BSP_ORG_DOM_ORG_Editor";
								break;
						}
					}
					// Tactical supports have separate view families for Application, ICTObject and
					// SystemBuildingBlock providers.
					if (selectedCName.Equals("TacticalBusinessSupport"))
					{
						switch (baseCName)
						{
							case "Application":
								if (cname1.Equals("BusinessProcess") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_APP_PROC_ORG_Editor_Tactical";
								if (cname1.Equals("BusinessProcess") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_APP_PROC_PROD_Editor_Tactical";
								if (cname1.Equals("Domain") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_APP_DOM_ORG_Editor_Tactical";
								if (cname1.Equals("Domain") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_APP_DOM_PROD_Editor_Tactical";
									break;
							case "ICTObject":
								if (cname1.Equals("BusinessProcess") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_ICTO_PROC_ORG_Editor_Tactical";
								if (cname1.Equals("BusinessProcess") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_ICTO_PROC_PROD_Editor_Tactical";
								if (cname1.Equals("Domain") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_ICTO_DOM_ORG_Editor_Tactical";
								if (cname1.Equals("Domain") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_ICTO_DOM_PROD_Editor_Tactical";
								break;
							case "SystemBuildingBlock":
								if (cname1.Equals("BusinessProcess") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_SBB_PROC_ORG_Editor_Tactical";
								if (cname1.Equals("BusinessProcess") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_SBB_PROC_PROD_Editor_Tactical";
								if (cname1.Equals("Domain") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_SBB_DOM_ORG_Editor_Tactical";
								if (cname1.Equals("Domain") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_SBB_DOM_PROD_Editor_Tactical";
								break;
							case "BusinessProcess":
								if (cname3.Equals("Application") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_APP_PROC_ORG_Editor_Tactical";
								if (cname3.Equals("Application") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_APP_PROC_PROD_Editor_Tactical";
								if (cname3.Equals("ICTObject") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_ICTO_PROC_ORG_Editor_Tactical";
								if (cname3.Equals("ICTObject") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_ICTO_PROC_PROD_Editor_Tactical";
								if (cname3.Equals("SystemBuildingBlock") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_SBB_PROC_ORG_Editor_Tactical";
								if (cname3.Equals("SystemBuildingBlock") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_SBB_PROC_PROD_Editor_Tactical";
								if (cname3.Equals("OrgaUnit") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_ORG_PROC_ORG_Editor_Tactical";
								if (cname3.Equals("OrgaUnit") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_ORG_PROC_PROD_Editor_Tactical";
								break;
							case "Domain":
								if (cname3.Equals("Application") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_APP_DOM_ORG_Editor_Tactical";
								if (cname3.Equals("Application") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_APP_DOM_PROD_Editor_Tactical";
								if (cname3.Equals("ICTObject") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_ICTO_DOM_ORG_Editor_Tactical";
								if (cname3.Equals("ICTObject") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_ICTO_DOM_PROD_Editor_Tactical";
								if (cname3.Equals("SystemBuildingBlock") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_SBB_DOM_ORG_Editor_Tactical";
								if (cname3.Equals("SystemBuildingBlock") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_SBB_DOM_PROD_Editor_Tactical";
								if (cname3.Equals("OrgaUnit") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_ORG_DOM_ORG_Editor_Tactical";
								if (cname3.Equals("OrgaUnit") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_ORG_DOM_PROD_Editor_Tactical";
								break;
							case "MarketProduct":
								if (cname3.Equals("ICTObject") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_ICTO_PROC_PROD_Editor_Tactical";
								if (cname3.Equals("ICTObject") && cname1.Equals("Domain"))
									anInfo.View = "BSP_ICTO_DOM_PROD_Editor_Tactical";
								if (cname3.Equals("Application") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_APP_PROC_PROD_Editor_Tactical";
								if (cname3.Equals("Application") && cname1.Equals("Domain"))
									anInfo.View = "BSP_APP_DOM_PROD_Editor_Tactical";
								if (cname3.Equals("SystemBuildingBlock") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_SBB_PROC_PROD_Editor_Tactical";
								if (cname3.Equals("SystemBuildingBlock") && cname1.Equals("Domain"))
									anInfo.View = "BSP_SBB_DOM_PROD_Editor_Tactical";
								if (cname3.Equals("OrgaUnit") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_ORG_PROC_PROD_Editor_Tactical";
								if (cname3.Equals("OrgaUnit") && cname1.Equals("Domain"))
									anInfo.View = "BSP_ORG_DOM_PROD_Editor_Tactical";
								break;
							case "OrgaUnit":
								if (cname3.Equals("ICTObject") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_ICTO_PROC_ORG_Editor_Tactical";
								if (cname3.Equals("ICTObject") && cname1.Equals("Domain"))
									anInfo.View = "BSP_ICTO_DOM_ORG_Editor_Tactical";
								if (cname3.Equals("Application") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_APP_PROC_ORG_Editor_Tactical";
								if (cname3.Equals("Application") && cname1.Equals("Domain"))
									anInfo.View = "BSP_APP_DOM_ORG_Editor_Tactical";
								if (cname3.Equals("SystemBuildingBlock") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_SBB_PROC_ORG_Editor_Tactical";
								if (cname3.Equals("SystemBuildingBlock") && cname1.Equals("Domain"))
									anInfo.View = "BSP_SBB_DOM_ORG_Editor_Tactical";
								if (cname3.Equals("OrgaUnit") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_ORG_PROC_ORG_Editor_Tactical";
								if (cname3.Equals("OrgaUnit") && cname1.Equals("Domain"))
									anInfo.View = "BSP_ORG_DOM_ORG_Editor_Tactical";
								break;
						}
					}
					// Strategic supports have no Application case, so an Application base leaves
					// the view unchanged.
					if (selectedCName.Equals("StrategicBusinessSupport"))
					{
						switch (baseCName)
						{
							case "ICTObject":
								if (cname1.Equals("BusinessProcess") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_ICTO_PROC_ORG_Editor_Strategic";
								if (cname1.Equals("BusinessProcess") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_ICTO_PROC_PROD_Editor_Strategic";
								if (cname1.Equals("Domain") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_ICTO_DOM_ORG_Editor_Strategic";
								if (cname1.Equals("Domain") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_ICTO_DOM_PROD_Editor_Strategic";
								break;
							case "SystemBuildingBlock":
								if (cname1.Equals("BusinessProcess") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_SBB_PROC_ORG_Editor_Strategic";
								if (cname1.Equals("BusinessProcess") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_SBB_PROC_PROD_Editor_Strategic";
								if (cname1.Equals("Domain") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_SBB_DOM_ORG_Editor_Strategic";
								if (cname1.Equals("Domain") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_SBB_DOM_PROD_Editor_Strategic";
								break;
							case "BusinessProcess":
								if (cname3.Equals("ICTObject") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_ICTO_PROC_ORG_Editor_Strategic";
								if (cname3.Equals("ICTObject") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_ICTO_PROC_PROD_Editor_Strategic";
								if (cname3.Equals("SystemBuildingBlock") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_SBB_PROC_ORG_Editor_Strategic";
								if (cname3.Equals("SystemBuildingBlock") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_SBB_PROC_PROD_Editor_Strategic";
								if (cname3.Equals("OrgaUnit") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_ORG_PROC_ORG_Editor_Strategic";
								if (cname3.Equals("OrgaUnit") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_ORG_PROC_PROD_Editor_Strategic";
								break;
							case "Domain":
								if (cname3.Equals("ICTObject") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_ICTO_DOM_ORG_Editor_Strategic";
								if (cname3.Equals("ICTObject") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_ICTO_DOM_PROD_Editor_Strategic";
								if (cname3.Equals("SystemBuildingBlock") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_SBB_DOM_ORG_Editor_Strategic";
								if (cname3.Equals("SystemBuildingBlock") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_SBB_DOM_PROD_Editor_Strategic";
								if (cname3.Equals("OrgaUnit") && cname2.Equals("OrgaUnit"))
									anInfo.View = "BSP_ORG_DOM_ORG_Editor_Strategic";
								if (cname3.Equals("OrgaUnit") && cname2.Equals("MarketProduct"))
									anInfo.View = "BSP_ORG_DOM_PROD_Editor_Strategic";
								break;
							case "MarketProduct":
								if (cname3.Equals("ICTObject") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_ICTO_PROC_PROD_Editor_Strategic";
								if (cname3.Equals("ICTObject") && cname1.Equals("Domain"))
									anInfo.View = "BSP_ICTO_DOM_PROD_Editor_Strategic";
								if (cname3.Equals("SystemBuildingBlock") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_SBB_PROC_PROD_Editor_Strategic";
								if (cname3.Equals("SystemBuildingBlock") && cname1.Equals("Domain"))
									anInfo.View = "BSP_SBB_DOM_PROD_Editor_Strategic";
								if (cname3.Equals("OrgaUnit") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_ORG_PROC_PROD_Editor_Strategic";
								if (cname3.Equals("OrgaUnit") && cname1.Equals("Domain"))
									anInfo.View = "BSP_ORG_DOM_PROD_Editor_Strategic";
								break;
							case "OrgaUnit":
								if (cname3.Equals("ICTObject") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_ICTO_PROC_ORG_Editor_Strategic";
								if (cname3.Equals("ICTObject") && cname1.Equals("Domain"))
									anInfo.View = "BSP_ICTO_DOM_ORG_Editor_Strategic";
								if (cname3.Equals("SystemBuildingBlock") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_SBB_PROC_ORG_Editor_Strategic";
								if (cname3.Equals("SystemBuildingBlock") && cname1.Equals("Domain"))
									anInfo.View = "BSP_SBB_DOM_ORG_Editor_Strategic";
								if (cname3.Equals("OrgaUnit") && cname1.Equals("BusinessProcess"))
									anInfo.View = "BSP_ORG_PROC_ORG_Editor_Strategic";
								if (cname3.Equals("OrgaUnit") && cname1.Equals("Domain"))
									anInfo.View = "BSP_ORG_DOM_ORG_Editor_Strategic";
								break;
						}
					}
				}
				// Reached in both branches once the view is set, unless the multi-edit branch
				// returned early.
				base.OnBeforeEdit(anObject, anInfo);
			}
			catch (Exception Exp)
			{
				anObject.ErrorState.Set(Exp, AppError.Error);
			}
		}
		
		/// <summary>
		/// The base action runs first for every action. AlignDates then corrects the selected rows,
		/// casting the object to a presentation data set; a failed cast ends up in ErrorState like
		/// any other exception.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.OnExecuteAction(anObject, anInfo);
				if (anInfo.Name == "AlignDates")
				{
					AlfaDataSet mainDs = ((AlfaPresentationDataSet)anObject).DataSet;
					if ((mainDs == null) || (mainDs.Count == 0))
						return;
					if (anObject.GetSelection().Count == 0)
						return;
					// Column names use bsClassName from the last data load, so they match the
					// columns currently in the grid.
					AlfaRefArray refAttribute = mainDs.GetColumnRefArray(bsClassName + ".Object");
					refAttribute.RemoveDuplications();
					AlfaDataSet metaInfo = Cntx.GetDataSet(refAttribute, "StartDate,EndDate", "");
					// Supports in the retired state are left unchanged.
					string retiredState = ObjectStateManager.GetRetiredStateName(Cntx);
					
					for( int rowIndex=0; rowIndex<mainDs.Count; rowIndex++)
					{
						if (mainDs[rowIndex].IsSelected)
						{
							int index = metaInfo.Rows.IndexOf(mainDs.GetReference(rowIndex, bsClassName+".Object"));
							if (index != -1)
							{
								DateTime startDate = metaInfo.GetDate(index, "StartDate");
								DateTime endDate = metaInfo.GetDate(index, "EndDate");
								// A provider with an unset start or end date (MinValue) gives no
								// range, so its supports are left alone.
								if ((startDate != System.DateTime.MinValue) &&
								(endDate != System.DateTime.MinValue))
								{
									AlfaInstance inst= Cntx.GetInstanceForUpdate(mainDs[rowIndex].Reference);
									if (inst != null)
									{
										string state = Cntx.GetStrValue(inst, "ObjectState", false);
										if (state == retiredState)
											continue;
										DateTime start = Cntx.GetDateTimeValue (inst, "StartDate");
										// Uses the same bounds as the red-cell check. Example:
										// with a provider range of 10 to 20, an unset start, or a
										// start of 5 or 20, becomes 10; an unset end, or an end of
										// 10 or 25, becomes 20. Each date is checked and replaced
										// on its own.
										if (( start== System.DateTime.MinValue) || (start < startDate) || (start >= endDate))
										{
											inst.PutValue("StartDate", startDate);
										}
										DateTime end = Cntx.GetDateTimeValue (inst, "EndDate");
										if ((end == System.DateTime.MinValue) || (end <= startDate) || (end > endDate))
										{
											inst.PutValue("EndDate", endDate);
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception Exp)
			{
				anObject.ErrorState.Set(Exp, AppError.Error);
			}
		}

		/// <summary>
		/// Hides creation buttons for provider classes that the map definition does not list. The
		/// prefixes SBS, TBS and OBS are checked against SBSProviders, TBSProviders and
		/// OBSProviders, and each provider has four buttons for the PROC or DOM and ORG or PROD
		/// combinations. Buttons are only hidden, never shown again, and a button name that cannot
		/// be found is ignored. A fresh map definition is created on each call, separate from the
		/// mapDef field.
		/// </summary>
		protected virtual void EnableButtons(AlfaPresentationObject anObject)
		{
			ITMapDef mapDef = ITMapDef.CreateMapDef(Cntx);
			AlfaButton button = null;
			if (!mapDef.SBSProviders.Contains("SystemBuildingBlock"))
			{
				button = anObject.FindButtonByName("SBS_SBB_PROC_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("SBS_SBB_DOM_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("SBS_SBB_PROC_PROD");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("SBS_SBB_DOM_PROD");
				if (button != null) button.Visible = false;
			}
			if (!mapDef.SBSProviders.Contains("ICTObject"))
			{
				button = anObject.FindButtonByName("SBS_ICTO_PROC_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("SBS_ICTO_DOM_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("SBS_ICTO_PROC_PROD");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("SBS_ICTO_DOM_PROD");
				if (button != null) button.Visible = false;
			}
			if (!mapDef.SBSProviders.Contains("OrgaUnit"))
			{
				button = anObject.FindButtonByName("SBS_ORG_PROC_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("SBS_ORG_DOM_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("SBS_ORG_PROC_PROD");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("SBS_ORG_DOM_PROD");
				if (button != null) button.Visible = false;
			}
			// Same pattern for the TBS buttons, driven by TBSProviders.
			if (!mapDef.TBSProviders.Contains("SystemBuildingBlock"))
			{
				button = anObject.FindButtonByName("TBS_SBB_PROC_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("TBS_SBB_DOM_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("TBS_SBB_PROC_PROD");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("TBS_SBB_DOM_PROD");
				if (button != null) button.Visible = false;
			}
			if (!mapDef.TBSProviders.Contains("ICTObject"))
			{
				button = anObject.FindButtonByName("TBS_ICTO_PROC_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("TBS_ICTO_DOM_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("TBS_ICTO_PROC_PROD");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("TBS_ICTO_DOM_PROD");
				if (button != null) button.Visible = false;
			}
			if (!mapDef.TBSProviders.Contains("OrgaUnit"))
			{
				button = anObject.FindButtonByName("TBS_ORG_PROC_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("TBS_ORG_DOM_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("TBS_ORG_PROC_PROD");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("TBS_ORG_DOM_PROD");
				if (button != null) button.Visible = false;
			}
			// The OBS group checks Application and OrgaUnit, where the other groups check
			// SystemBuildingBlock, ICTObject and OrgaUnit.
			if (!mapDef.OBSProviders.Contains("Application"))
			{
				button = anObject.FindButtonByName("OBS_APP_PROC_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("OBS_APP_DOM_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("OBS_APP_PROC_PROD");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("OBS_APP_DOM_PROD");
				if (button != null) button.Visible = false;
			}
			if (!mapDef.OBSProviders.Contains("OrgaUnit"))
			{
				button = anObject.FindButtonByName("OBS_ORG_PROC_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("OBS_ORG_DOM_ORG");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("OBS_ORG_PROC_PROD");
				if (button != null) button.Visible = false;
				button = anObject.FindButtonByName("OBS_ORG_DOM_PROD");
				if (button != null) button.Visible = false;
			}
		}
	}
}
