/*
 * Serves a class search view that offers a property-based search and a full-text search over
 * search groups. OnEnterView must run first: it sets up the shared fields (view, context instance,
 * class name and stereotype, class entry, search groups) that later callbacks read, and it stops
 * early when the selector has no start class. Property search flows from OnGetSearchProperties,
 * which picks the searchable properties and the selection, through OnSearch, which saves the
 * settings, to OnGetSimpleDataSet, which builds and runs a query and fills the grid. Full-text
 * search loads group names with a translated-to-native map, runs the search into result, and
 * filters and shows it in OnGetFullTextData, keeping it across restores. Explorer nodes and column
 * configuration actions reuse the class entry and a configuration instance created on first use.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using PrideRen;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
	/// <summary>
	/// Some common methods for search related view handlers.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class SRCH_GenericSearch_ViewHandler: AlfaExecutable
	{
		/// <summary>
		/// Set after the first OnGetSimpleDataSet call, so InitPresentationObject runs once per
		/// handler instance.
		/// </summary>
		protected bool			  bInitialized = false;
		protected AlfaView		  view;        
		/// <summary>
		/// Context instance of the view; holds ClassName, SearchString, SearchProperties,
		/// SearchGroup and Fuzziness, which the handlers read and write.
		/// </summary>
		protected AlfaInstance	  cntxInst;       
		protected AlfaSelectorClassEntry classEntry;
		/// <summary>
		/// The selector's StartClass; className and stereotype are the two parts ParseClassName
		/// returns. An empty stereotype means no stereotype filter in queries or explorer nodes.
		/// </summary>
		protected string		  fullClassName = "";
		protected string		  className = "";		
		protected string		  stereotype = "";		        
		/// <summary>
		/// Temporary configuration instance, created by PrepareReorderColumns on first use and
		/// reused afterwards.
		/// </summary>
		protected AlfaInstance    configInst;
		protected SolutionSearchManager     settingMngr;		
		/// <summary>
		/// Search group names with translated Name values, built by GetSearchGroups; the next field
		/// holds the index instances reloaded by SetSearchGroupInfo.
		/// </summary>
		protected AlfaDataSet     dsGroups;
		protected AlfaDataSet     dsGroupInstances;
		/// <summary>
		/// Last full-text result, set by OnSearchFullText or restored from run-time settings in
		/// OnGetFullTextData.
		/// </summary>
		protected AlfaSearchResult result;
		protected AlfaPropertyArray searchProps = new AlfaPropertyArray();

		public SRCH_GenericSearch_ViewHandler()
		{			
		}

		[AlfaMethod("ViewHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try
			{
				// Created before the start-class check, so the settings manager exists even when
				// the view has no class.
				settingMngr = new SolutionSearchManager(Cntx);

				view = (AlfaView)aView;				
				cntxInst = Cntx.GetInstance(aView.ContextReference);

				fullClassName = aView.SelectorInfo.StartClass;
				// Without a start class, nothing further is set up: classEntry stays null, and
				// later handlers that check it return without data.
				if(String.IsNullOrEmpty(fullClassName))
				{
					return;
				}
				cntxInst.PutValue("ClassName", fullClassName);
				// Splits the full name; the stereotype part is written through the ref argument.
				className = AlfaClass.ParseClassName(fullClassName, ref stereotype);

				classEntry = aView.SelectorInfo.SelectorDef.ClassEntries.FindByClassName(fullClassName);

				// Full-text defaults from the class entry are written before the saved settings
				// are restored, so any restored values are written after them.
				OnEnterViewForFullText(aView);
				settingMngr.RestoreClassSearchSettings(cntxInst, "Name,SearchString,SearchProperties,SearchGroup,Fuzziness");

				// The restored group may be a translated display name; it is mapped back to the
				// native name using groupNames, filled during OnEnterViewForFullText.
				string searchGroup = Cntx.GetStrValue(aView.ContextReference, "SearchGroup");
				searchGroup = GetNativeSearchGroupName(searchGroup);
				Cntx.PutValue(aView.ContextReference, "SearchGroup", searchGroup);

			}
			catch(Exception ex)
			{
				// Errors go to the view's error state instead of propagating to the caller.
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnInitComplete")]
		public virtual void OnInitComplete(IAlfaView aView)
		{
			try
			{
				// Only in selector views is the preview popup turned on, for every control that
				// has a presentation object.
				if(aView.SelectorInfo.SelectorDef.IsSelector)
				{
					AlfaControlArray ctrlArr = ((AlfaView)aView).GetAllControls();
					for(int i = 0; i < ctrlArr.Count; i++)
					{
						AlfaControl ctrl = ctrlArr[i];
						if(ctrl.PresentationObject != null)
						{
							ctrl.PresentationObject.ShowPreviewPopup = true;
						}
					}
				}				
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public virtual void OnGetSearchPattern(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.Data = Cntx.GetStrValue(cntxInst, "SearchString");
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		/// <summary>
		/// Builds the summary of the selected search properties from the selected rows of
		/// cmbSearchProps. Example: with selected rows A, B, C, D, E, the count reaches 4 after D,
		/// "..." is appended and the loop stops, giving "A, B, C, D...".
		/// </summary>
		private void CreateStaticText(IAlfaView aView)
		{
			try
			{
				IAlfaControl aCtrl = aView.FindControl("staticSearchAttributes");
				if(aCtrl != null)
				{
					AlfaDataSet ds = aView.GetControlDataSet("cmbSearchProps");
					if(AlfaDataSet.IsNullOrEmpty(ds))
					{
						aCtrl.Data = SolTr.Translate("No search criteria has been defined.");
						return;
					}
					string text = SolTr.Translate("You have searched in:") + " ";
					int selCount = 0;
					for(int i = 0; i < ds.Count; i++)
					{
						AlfaDataSetRow row = ds[i];
						if(row.IsSelected)
						{
							if(selCount > 0)
							{
								text += ", ";
							}
							AlfaStrValue val = (AlfaStrValue)ds.GetValue(i, "Name");
							if(val.Defined() && val.TranslationDefined())
							{
								text += val.TranslatedDatum;
								selCount++;
							}
							if(selCount > 3)
							{
								text += "...";
								break;
							}						
						}
					}
					aCtrl.Data = text;
				}
				// The hint follows the search manager's AutoWildCard flag, the same flag
				// GetSimpleSql uses to wrap terms in *.
				aCtrl = aView.FindControl("AutoWildCard");
				if(aCtrl != null)
				{
					string text = SolTr.Translate("Logical operators like AND may be used to define the search pattern.");
					if(Cntx.ModelSource.SearchManager.AutoWildCard)
					{
						text = text + " " + SolTr.Translate("A wildcard is not required for the search");
					}
					else
					{
						text = text + " " + SolTr.Translate("You may enter the wildcard character *.");
					}
					aCtrl.Data = text;
				}
			}
			catch{}
		}
		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public virtual void OnSearch(PrideRen.AlfaView aView, IAlfaControl aCtrl)
		{
			try
			{ 
				// Saves the same field list that OnEnterView restores and OnSearchFullText saves,
				// keyed by the full class name, then refreshes the summary text.
				settingMngr.SaveClassSearchSettings(cntxInst, fullClassName, "Name,SearchString,SearchProperties,SearchGroup,Fuzziness");
				CreateStaticText(aView);
				aView.UpdateContextInstance();
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		/// <summary>
		/// Candidates are the data set definition's comma-separated SearchProperties plus the
		/// class's public and protected scalar property names, minus the properties excluded for
		/// fullClassName. Only existing, sortable, non-private, searchable properties are kept,
		/// then sorted. The list is cleared first, so an early return leaves it empty.
		/// </summary>
		protected void GetSearchProperties(IAlfaView aView)
		{
			searchProps.Clear();
			if(classEntry == null || classEntry.DataSetDef == null)
			{
				return;
			}

			AlfaClass cl = Cntx.ModelSource.FindClassByName(className);
			if(cl == null)
			{
				return;
			}
			AlfaStrArray names = new AlfaStrArray(classEntry.DataSetDef.SearchProperties, ',');
			names.Adjoin(cl.PublicProtectedScalarPropertyNames);
			AlfaStrArray excl = Cntx.ModelSource.Solution.GetClassExcludedProperties(fullClassName);
			names = names.Difference(excl);
			excl = Cntx.ModelSource.Solution.GetClassExcludedProperties(fullClassName);
			names = names.Difference(excl);
			for(int n = 0; n < names.Count; n++)
			{
				AlfaProperty p = cl.GetProperty(names[n]);
				if(p != null && p.IsSortable && !p.IsPrivate && p.Searchable)
				{
					searchProps.Add(p);
				} 
			}
			searchProps.Sort();
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public virtual void OnGetSearchProperties(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				GetSearchProperties(aView);
				// With no searchable properties, the stored selection is cleared and the control's
				// data set is left as it was.
				if(searchProps.Count == 0)
				{
					cntxInst.ClearValue("SearchProperties", false);
					return;
				}
				AlfaDataSet ds = Cntx.CreateDataSet();
				ds.AddColumn("Name", AlfaValueType.String, false);
				for(int n = 0; n < searchProps.Count; n++)
				{
					AlfaProperty p = searchProps[n];
					// Each row holds the property name together with its caption; CreateStaticText
					// shows the translated part.
					AlfaStrValue val = new AlfaStrValue(p.Name, Cntx.GetPropertyCaption(className, p, true));
					ds.AddEmptyRow();
					ds[ds.Count - 1][0].Set(val);
				}
				AlfaStrArray names = Cntx.GetStrArrayValue(cntxInst, "SearchProperties");
				// With no saved selection, the default is every searchable property that is not
				// public. The list is stored only when at least one was picked, so if all are
				// public, nothing is selected and SearchProperties stays empty.
				if(names.Count == 0)
				{
					if(ds.Count > 0)
					{
						AlfaStrArray searchNames = new AlfaStrArray();
						for(int i = 0; i < searchProps.Count; i++)
						{
							if(!searchProps[i].IsPublic)
							{
								searchNames.Add(searchProps[i].Name);
								ds.Select(searchProps[i].Name, true);
							}
						}
						if(searchNames.Count > 0)
						{
							cntxInst.PutValue("SearchProperties", searchNames);
						}
					}
				}
				else
				{
					// could be a non sortable property or an excluded one
					for(int n = names.Count - 1; n >= 0; n--)
					{
						if(searchProps.Find(names[n]) == null)
						{
							names.RemoveAt(n);
							continue;
						}
						ds.Select(names[n], true);
					}
					cntxInst.PutValue("SearchProperties", names);
				}
			
				// Sorts by every column, which here is only Name.
				ds.SortColumns.Set(ds.Columns);
				ds.Sort();
				aCtrl.DataSet = ds;
				// Refreshes the summary after the selection has been settled.
				CreateStaticText(aView);
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public virtual void OnGetSimpleDataSet(PrideRen.AlfaPresentationDataSet anObject)
		{
			try
			{
				if(classEntry == null || classEntry.DataSetDef == null)
				{
					return;
				}
				// Hides admin-only buttons once, on the first data request.
				if(!bInitialized)
				{
					InitPresentationObject(Cntx, anObject);
					bInitialized = true;
				}
				// Cleared first, so an early return or an exception leaves the grid empty.
				anObject.DataSet = null;
				AlfaClass cl = Cntx.ModelSource.FindClassByName(className);
				if(cl == null)
				{					
					return;
				}
				// Query precedence: an AQL query goes to GetExtendedQueryDataSet and a native
				// SELECT to GetNativeQueryDataSet. Any other non-empty Query is used by
				// GetSimpleSql as a restriction.
				if(AlfaSqlParser.IsAQL(classEntry.DataSetDef.Query))
				{
					GetExtendedQueryDataSet(anObject, classEntry.DataSetDef.Query);
					return;
				}
				if(NativeSqlParser.IsSelectStatement(classEntry.DataSetDef.Query, Cntx.ModelSource, null))
				{
					GetNativeQueryDataSet(anObject, classEntry.DataSetDef.Query);
					return;
				}                		
				// The selected search properties are the default columns. For a configurable
				// object, the class's non-empty ShowProps from the definition (possibly
				// user-adjusted) replace them, and the fixed column count is taken from there.
				AlfaStrArray showProps = new AlfaStrArray(Cntx.GetStrArrayValue(cntxInst, "SearchProperties"));
				int fixedColCount = 0;
				if(anObject.IsConfigurable)
				{
					ObjectDataSetDef dsDef = ReadObjectDataSetDefinition(anObject);
					AlfaClassEntry clEntry = dsDef.Entries.Find(className);
					if(clEntry != null && clEntry.ShowProps != "")
					{
						showProps = new AlfaStrArray(clEntry.ShowProps, ',');
					}
					fixedColCount = dsDef.NumberOfFixedColumns;
				}
				AlfaSql sql = GetSimpleSql(anObject, classEntry.DataSetDef, showProps.ToCommaString());
				sql.Mandates = Cntx.UserMandateMask;
				sql.MaxRecCount = classEntry.MaxRecCount;
				CommonUtil.UpdateSolutionQuery(Cntx, sql);
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");
				// Drops the LevelIDNum column before the column infos are built.
				ds.RemoveColumn("LevelIDNum");
				ds.Info = new AlfaDataSetInfo();
				// Row numbers are shown only when the view is not embedded in a content area.
				ds.Info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == PrideRen.AlfaView.HostingContentAreaItemTypes.NotEmbedded;
				ds.Info.FixedColCount = fixedColCount;
				// Gives every returned column a default width and a translated caption, in column
				// order.
				for(int i = 0; i < ds.Columns.Count; i++)
				{
					int w = AlfaDataSet.GetDataSetColDefaultWidth(cl, ds.Columns[i]);
					string caption = CommonUtil.GetPropTrCaption(Cntx, cl, ds.Columns[i]);
					ds.Info.CreateColInfo(caption, i, w, true);
				}
				ds.SortColumns.Set(showProps);
				ds.Sort();							
				anObject.DataSet = ds;
				anObject.MultiSelect = true;
				anObject.CaptionBarString = string.Format(SolTr.Translate("Found: {0}"), ds.Count.ToString());
				// A count equal to the limit may mean truncation: with MaxRecCount 500 and 500
				// rows, the caption reads "Found: 500" plus the warning. The Count > 0 test keeps
				// a limit of 0 from warning on an empty result.
				if(ds.Count > 0 && ds.Count == sql.MaxRecCount)
				{
					anObject.CaptionBarType = CaptionBarType.Warning;
					anObject.CaptionBarString = anObject.CaptionBarString + " " + string.Format(SolTr.Translate("The first {0} results are displayed."), sql.MaxRecCount);
				}	
			}
			catch(Exception ex)
			{
				// Failures are shown in the caption bar instead of the view's error state.
				anObject.CaptionBarException = ex;
			}
		}

		/// <summary>
		/// Builds the simple query. The data set query, parametrized with the BASE reference and
		/// the context reference, becomes a restriction. Show properties are passed whole and also
		/// filtered down to persistent, non-static, non-reference, sortable ones. The search
		/// pattern becomes a prefix-notation where clause.
		/// </summary>
		protected virtual AlfaSql GetSimpleSql(AlfaPresentationObject anObject, QuanoLix.DataSetDef  dsDef, string aShowProps)
		{
			AlfaSql sql = null;
			AlfaClass cl = Cntx.ModelSource.FindClassByName(className);
			string restriction = "";
			if(!string.IsNullOrEmpty(dsDef.Query))
			{
				ObjectDataSetDef def = new ObjectDataSetDef(Cntx);		
				AlfaReference baseRef = Cntx.GetRefValue(cntxInst, "BASE");
				restriction = AlfaSql.GetParametrizedSql(Cntx, dsDef.Query, baseRef, cntxInst.Reference);
			}
			string searchPattern = Cntx.GetStrValue(cntxInst, "SearchString");
			searchPattern = searchPattern.Trim();
			// remove unsortable properties from showProps
			AlfaStrArray showList = new AlfaStrArray(aShowProps, ',');
			// Walked backwards so removals do not skip entries.
			for(int i = showList.Count - 1; i >= 0; i--)
			{
				AlfaProperty p = cl.GetProperty(showList[i]);
				if(p == null || 
				    !p.IsPersistent ||
					p.IsStatic ||
					p.IsReference() ||
					!p.IsSortable)
				{
					showList.RemoveAt(i);
				}
			}
			sql = new AlfaSql(className, aShowProps, showList.ToCommaString());
			if(searchPattern != "")
			{		
				AlfaStrArray names = Cntx.GetStrArrayValue(cntxInst, "SearchProperties");
				// Splits the pattern on the literal " AND ". Example: "foo AND bar" over string
				// properties Name and Descr, with auto wildcard, gives "(AND (OR n1 d1) (OR n2 d2)
				// )" with "*foo*" and "*bar*" items. One term over one property gets no wrapper.
				AlfaStrArray patternItems = new AlfaStrArray(searchPattern, " AND ");
				string whereCl = "";
				int andCount  = 0;
				for(int n = 0; n < patternItems.Count; n++)
				{
					string orCl = "";
					int orCount = 0;
					for(int i = 0; i < names.Count; i++)
					{
						AlfaProperty p = cl.GetProperty(names[i]);
						if(p != null)
						{
							string text = patternItems[n].Trim();
							// Auto wildcard applies only to string and string-array properties,
							// and only when the term has no * of its own.
							if(!string.IsNullOrEmpty(text) && Cntx.ModelSource.SearchManager.AutoWildCard && text.IndexOf("*") == -1)
							{
								if(p.Type == AlfaValueType.String || p.Type == AlfaValueType.StringArray)
								{
									text = "*" + text + "*";
								}
							}
							
							text = SqlUtil.CreateSearchItem(cl, p.Name, text);							
							// Items for which CreateSearchItem returns "" are skipped; a term with
							// no items adds nothing and does not count toward the AND.
							if(text != "")
							{
								orCl += text;
								orCount++;
							}
						}
					}
					if(orCount > 1)
					{
						orCl = "(OR " + orCl + ") ";
					}
					if(orCl != "")
					{
						whereCl += orCl;
						andCount++;
					}

				}
				if(andCount > 1)
				{
					whereCl = "(AND " + whereCl + ")";
				}
				sql.Where = whereCl;
				
			}
			
			// The restriction is ANDed with the search clause, or used alone when there is no
			// pattern.
			if(restriction != "")
			{
				if(sql.Where != "")
				{
					sql.Where = "(AND " + sql.Where + " " + restriction + ")";
				}
				else
				{
					sql.Where = restriction;
				}
			}	
			if(stereotype != "")
			{
				// Single quotes are doubled for the SQL literal, so O'Neil becomes 'O''Neil'.
				string stereotypeLiteral = stereotype.Replace("'", "''");
				if(sql.Where != "")
				{
					sql.Where = "(AND Stereotype = '" + stereotypeLiteral + "' " + sql.Where + " " + restriction + ")";
				}
				else
				{
					sql.Where = "Stereotype = '" + stereotypeLiteral + "' ";
				}
			}
			return sql;
		}

		[AlfaMethod("ViewHandler", "OnGetExplorerNodes")]
		public virtual void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{			
			try
			{
				// No class entry or no explorer definitions means no nodes at any level.
				if(classEntry == null || classEntry.Explorers == null || classEntry.Explorers.Count == 0)				
				{
					return;
				}
				// At the root, one node is created per explorer definition whose base classes are
				// all not excluded. The reference is built from 999 and the 1-based definition
				// index, and the definition is kept in Tag for GetExplorerDef.
				if(aNode.Level == 0)
				{
					for(int i = 0; i < classEntry.Explorers.Count; i++)
					{
						ExplorerBaseDef ed = (ExplorerBaseDef)(classEntry.Explorers[i]);
						if(Cntx.ModelSource.Solution.IsAnyClassExcluded(ed.BaseClasses))
						{
							continue;
						}
						AlfaRefImage refImage = new AlfaRefImage(new AlfaReference(999, i + 1, 0), ed.TranslatedName);					
					
						IAlfaExplNode node = aNode.CreateNode(refImage);
						node.Picture = "Explorer";
						node.Tag = ed;
					}
				}
				else
				{
					// Deeper nodes use the nearest ancestor's definition; group and plain explorer
					// definitions are passed to the matching ExplorerManager overload.
					ExplorerBaseDef ed = GetExplorerDef(aNode);
					if(ed == null)
					{
						return;
					}
					if(ed is GroupExplorerDef)
					{
						ExplorerManager.GetExplorerNodes(Cntx, anExplorer, aNode, cntxInst.Reference, (GroupExplorerDef)ed, view.SelectorInfo.SqlParams, 1);
					}
					else
					{
						ExplorerManager.GetExplorerNodes(Cntx, anExplorer, aNode, cntxInst.Reference, (ExplorerDef)ed, view.SelectorInfo.SqlParams, 1);
					}
					AlfaClass cl = Cntx.FindClassByName(className);
					// For a stereotyped class and a node with no parent, child nodes of the same
					// class with a different stereotype index are removed, walking backwards so
					// indexes stay valid.
					if(cl != null && stereotype != "" && aNode.Parent == null)
					{
						AlfaExplNode node = (AlfaExplNode)aNode;
						int classId = cl.Id;
						int stereoIdx = cl.GetStereotypeIndex(stereotype);
						for(int i = node.Nodes.Count - 1; i >= 0; i--)
						{
							int nodeClassId = node.Nodes[i].Reference.ClassId;
							int nodeStereo = node.Nodes[i].Stereotype;
							if(nodeClassId == classId && nodeStereo != stereoIdx)
							{
								node.Nodes.RemoveAt(i);
							}
						}
					}
					
				}
			}
			catch(Exception ex)
			{
				((AlfaExplorer)anExplorer).PresentationObject.CaptionBarException = ex;
			}					
		}		

		/// <summary>
		/// Walks up from the node through its parents and returns the first Tag that is an explorer
		/// definition, or null if none is found.
		/// </summary>
		private ExplorerBaseDef GetExplorerDef(IAlfaExplNode aNode)
		{			
			while(aNode != null)
			{
				if(aNode.Tag is ExplorerBaseDef)
				{
					return (ExplorerBaseDef)aNode.Tag;
				}
				aNode = aNode.Parent;
			}
			return null;
		}

		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public virtual void OnExecuteAction(PrideRen.AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string aOper = anInfo.Name;
				// Configure opens PO_Configurator_Editor on the configuration instance. It returns
				// silently without a class and throws when the object is not configurable.
				if(aOper == "Configure")
				{
					if(String.IsNullOrEmpty(className))
					{
						return;
					}
					if(!anObject.IsConfigurable)
					{
						throw new AlfaSolutionException(SolTr.Translate("The object cannot be configured."));
					}
					PrepareReorderColumns(anObject, anObject.Globals, anInfo);
					anInfo.Instance = configInst;
					anInfo.NextOperation = ButtonOperation.Action;
					anInfo.View = "PO_Configurator_Editor";					
					return;
				}
				// Same checks as Configure, but hands the configuration instance and operation to
				// the object's globals and asks for no next operation.
				if(aOper == "StructureColumns")
				{
					if(String.IsNullOrEmpty(className))
					{
						return;
					}
					if(!anObject.IsConfigurable)
					{
						throw new AlfaSolutionException(SolTr.Translate("The object cannot be configured."));
					}
					PrepareReorderColumns(anObject, anObject.Globals, anInfo);
					anObject.Globals["ObjConfInst"] = configInst;
					anObject.Globals["StructureOperation"] = "PresentationObject";
					anInfo.Instance = configInst;
					anInfo.NextOperation = ButtonOperation.None;									
					return;

				}
				if(aOper == "DsReorderCols")
				{
					// Uses throwaway globals so the reorder flags do not land in the object's
					// globals. With no class or a non-configurable object, it falls through and
					// does nothing.
					if(!String.IsNullOrEmpty(className) && anObject.IsConfigurable)
					{
						AlfaGlobalVars globals = new AlfaGlobalVars("dummy");
						PrepareReorderColumns(anObject, globals, anInfo);
						AlfaSolutionPresentationObject.ReorderCols(Cntx, configInst.Reference, globals, anInfo);
						return;
					}
				}
				if(aOper == "ArchiveObject")
				{
					AlfaArchiveManager archiveMngr = new AlfaArchiveManager(Cntx.ModelSource);
					// Archives the instance referenced by the action.
					archiveMngr.ArchiveInstance(anInfo.Reference, true, null);
				}	
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		/// <summary>
		/// Creates the temporary configuration instance once, with user and object name.
		/// CONF_CLASSES is refreshed on every call, and the flags are set in whichever globals are
		/// passed.
		/// </summary>
		private void PrepareReorderColumns(PrideRen.AlfaPresentationObject anObject, AlfaGlobalVars globals, AlfaActionInfo anInfo)
		{			
			if(configInst == null)
			{
				configInst = Cntx.CreateTmpInstance("CntxObjUsrConf");
				configInst.PutValue("USERNAME", Cntx.ModelSource.User.Name);
				configInst.PutValue("OBJECTNAME", anObject.Name);
			}
			configInst.PutValue("CONF_CLASSES", className);
			globals["IgnoreRefProperties"] = "true";
			globals["UserSpecific"] = "true";
		}
		

		protected virtual void InitPresentationObject(IAlfaContext aCntx, AlfaPresentationObject anObject)
		{
			if(classEntry == null)
			{
				return;
			}
			
			AlfaButton b;
			b = anObject.FindButtonByName("ArchiveObject");
			// Only the exact profile name "Admin" keeps the archive button visible.
			if(b != null && Cntx.GetCurrentUserProfileName() != "Admin")
			{
				b.Visible = false;		
			}

		}				
		protected ObjectDataSetDef ReadObjectDataSetDefinition(AlfaPresentationDataSet anObject)
		{
			string xmlDef = Cntx.ModelSource.ViewManager.GetPresentationObjectXmlDef(anObject.ObjectDef);
			ObjectDataSetDef dsDef = new ObjectDataSetDef(Cntx);
			// IgnoreRefProperties is set from the view name before ReadXml; other views keep the
			// definition's default.
			if(anObject.View.ViewDef.Name == "SRCH_SimpleReporting")
			{
				dsDef.IgnoreRefProperties = false;
			}
			if(anObject.View.ViewDef.Name == "SRCH_SimpleSearch")
			{
				dsDef.IgnoreRefProperties = true;
			}
			dsDef.ReadXml(xmlDef);
			try
			{
				// User configuration is applied only when a view scheme is current; a failure
				// there returns the definition read from XML.
				if(Cntx.ModelSource.Solution.CurrentViewScheme != null)
				{
					dsDef = new AlfaDataSetConfigManager(Cntx).ReadUserConfiguration(dsDef, anObject.Name);
				}
			}
			catch{}
			return dsDef;
		}
		
		protected virtual void GetExtendedQueryDataSet(AlfaPresentationDataSet anObject, string aQueryStr)
		{
			// Runs a configured AQL query: case-insensitive, no sort order, root class resolved by
			// name or through the alias list. It shows the results without multi-select.
			AlfaSqlQuery sql = AlfaSqlParser.GetParser(aQueryStr, Cntx.ModelSource).CreateQuery(aQueryStr);
			sql.Mandates = Cntx.UserMandateMask;
			sql.SearchRoot.SetMatchCase(false);
			sql.SortOrder = SqlSortOrder.None;
			AlfaClass cl = null;
			if(sql.IsStandardQuery)
			{
				cl = Cntx.ModelSource.FindClassByName(sql.SearchRoot.Name);
			}
			else
			{
				cl = Cntx.ModelSource.FindClassByName((string)sql.ClassAliasList[sql.SearchRoot.Name]);
			}
			if(cl == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("Class") + ": \"" + sql.SearchRoot.Name + "\" " + SolTr.Translate("not found."));
			}
			sql.PrepareSearchRoot(cl);
			AlfaStrArray names = new AlfaStrArray();
			sql.GetParameterNames(names);
			NameValueCollection dict = new NameValueCollection();
			dict.Add(":BASE", anObject.BaseReference.ToString());
			dict.Add(":CONTEXT", anObject.ContextReference.ToString());
			dict.Add(":CURRENT_USER", Cntx.GetCurrentUser().Reference.ToString());
			dict.Add(":CURRENT_PROFILE", Cntx.GetCurrentUserProfile().ToString());
			// Four built-in parameters are preset. Others are read from the context by name
			// without the first character (":Foo" reads "Foo"). Undefined values remove the query
			// items that use them; defined values are passed as text.
			for(int n = 0; n < names.Count; n++)
			{
				if(dict[names[n]] != null)
				{
					continue;
				}
				string name = names[n];
				if(name.Length > 1)
				{
					name = name.Substring(1);
				}
				AlfaValue val = Cntx.GetValue(cntxInst, name);
				if(val == null || !val.Defined())
				{
					sql.RemoveItemsByParameter(names[n]);					
				}
				else
				{
					string text = val.ToString();
					dict.Add(names[n], text);
				}
			}
			sql.SetParameters(dict, true);
			CommonUtil.UpdateSolutionQuery(Cntx, sql);
			AlfaDataSet ds = Cntx.ModelSource.GetDataSet(sql);	
			CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");
			
			anObject.DataSet = ds;
			anObject.MultiSelect = false;
			anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), ds.Count);
			anObject.CaptionBarType = CaptionBarType.Info;	        		
		}

		protected virtual void GetNativeQueryDataSet(AlfaPresentationDataSet anObject, string aQueryStr)
		{
			return;
		}

		protected void OnEnterViewForFullText(IAlfaView aView)
		{
			// The index button is hidden when there is no base reference, unless
			// ADMIN_FullTextSearch is the current function, and also for a read-only view that has
			// a base reference.
			IAlfaControl ctrl = aView.FindControl("btnCreateIndex");
			if(ctrl != null)
			{
				if(aView.BaseReference.IsEmpty)
				{
					AlfaBFunction act = Cntx.ModelSource.Solution.CurrentFunction;
					if(act == null || act.Name != "ADMIN_FullTextSearch")
					{
						ctrl.Visible = false;		
					}
				}
				else if(((AlfaView)aView).ViewMode == AppViewMode.ReadOnly)
				{
					ctrl.Visible = false;			
				}
			}

			// Order matters: defaults are set before the groups are loaded, so a default group is
			// checked against the available ones; the info runs after dsGroups is built.
			SetDefaultFullTextValues(aView);
			GetSearchGroups(aView);
			SetSearchGroupInfo(aView);
			
			ctrl = aView.FindControl("FullTextPage");
			if(ctrl != null)
			{
				// The full-text page is hidden when no search group is available.
				if(AlfaDataSet.IsNullOrEmpty(dsGroups)	)
				{
					ctrl.Visible = false;
				}
			}
			

		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public virtual void OnGetSearchGroups(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.DataSet = null;
				if(dsGroups != null)
				{
					// Works on a copy so selecting rows does not change the shared dsGroups.
					AlfaDataSet ds = Cntx.CreateDataSet();
					ds.CopyFrom(dsGroups);

					// The context holds the native name, so it is translated to match the display
					// Name. If nothing matches, the first row is selected and its native name
					// stored.
					string searchGroup = Cntx.GetStrValue(aView.ContextReference, "SearchGroup");
					AlfaDataSetRow row = ds.FindRowByValue("Name", Tr.TranslateMM(searchGroup));
					if(row != null)
					{
						int n = ds.Rows.IndexOfObject(row);
						ds.Select(n, true);
					}
					else if(ds.Count > 0)
					{						
						ds.Select(0, true);
						searchGroup = ds.GetString(0, "Name");
						searchGroup = GetNativeSearchGroupName(searchGroup);
						Cntx.PutValue(aView.ContextReference, "SearchGroup", searchGroup);
					}
			        aCtrl.DataSet = ds;
				}
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnPutControlData")]
		public virtual void OnSelectSearchGroups(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// The control sends the translated name; the native name is stored.
				string val = GetNativeSearchGroupName(aCtrl.Data);
				Cntx.PutValue(aView.ContextReference, "SearchGroup", val);
				SetSearchGroupInfo(aView);
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		/// <summary>
		/// Reverse lookup in groupNames. An unknown or empty entry returns the input unchanged.
		/// </summary>
		private string GetNativeSearchGroupName(string nameTr)
		{
			string nameNative = "";
			groupNames.TryGetValue(nameTr, out nameNative);
			if(String.IsNullOrEmpty(nameNative))
			{
				nameNative = nameTr;
			}
			return nameNative;
		}

		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public void OnCreateIndex(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaSearchManager mngr = Cntx.ModelSource.SearchManager;
				string searchGroup = Cntx.GetStrValue(aView.ContextReference, "SearchGroup");
				// Builds the index for the current group under the base reference, then refreshes
				// the last-update text and button state.
				mngr.CreateGroupIndex(Cntx.ModelSource, searchGroup, aView.BaseReference);
				SetSearchGroupInfo(aView);
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public void OnSearchFullText(PrideRen.IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Settings are saved before any check, so they persist even when no search runs.
				settingMngr.SaveClassSearchSettings(cntxInst, fullClassName, "Name,SearchString,SearchProperties,SearchGroup,Fuzziness");

				string searchGroup = Cntx.GetStrValue(aView.ContextReference, "SearchGroup");			
				string text = Cntx.GetStrValue(aView.ContextReference, "SearchString");
				text = text.Trim();
				int fuzziness = Cntx.GetIntValue(aView.ContextReference, "Fuzziness");
				// int.MinValue marks an unset fuzziness and is treated as 0.
				if(fuzziness == int.MinValue)
				{
					fuzziness = 0;
				}
				if(text == "")
				{
					return;
				}
                            
				AlfaSearchManager mngr = Cntx.ModelSource.SearchManager;
				// An empty pattern or an unknown group returns, leaving the previous result in
				// place.
				if(mngr.GetSearchGroup(searchGroup) == null)
				{
					return;
				}
				// Cleared first, so a search that throws leaves no stale result.
				result = null;
				int mandates = Cntx.UserMandateMask;
				AlfaReference subSetFilter = AlfaReference.Empty;
				result = mngr.SearchGroup(Cntx.ModelSource, searchGroup, text, subSetFilter, mandates, fuzziness);
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
						
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetFullTextData(PrideRen.AlfaPresentationDataSet anObject)
		{
			try
			{
				// On restore, the result saved by OnSaveRunTimeSettings is taken back; otherwise
				// the current result is filtered.
				if(anObject.RestoreSettings)
				{
					if(anObject.RunTimeSettings.SolutionSettings != null && anObject.RunTimeSettings.SolutionSettings is AlfaSearchResult)
					{
						result = (AlfaSearchResult)anObject.RunTimeSettings.SolutionSettings;
					}
				}
				else
				{
					FilterSearchResultDataSet();
				}
				if(result != null)
				{
					anObject.DataSet = result.DataSet;
				}
				else
				{
					anObject.DataSet = null;
				}
				CreateCaption(anObject);
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnSaveRunTimeSettings")]
		public void OnSaveRunTimeSettings(AlfaPresentationObject anObject)
		{
			try
			{
				anObject.RunTimeSettings.SolutionSettings = result;
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		/// <summary>
		/// Removes, in place, result rows whose class differs from the view class. A null Info
		/// marks a data set not yet prepared: the CLASS_NAME column and column infos are added
		/// once, and the object column uses IMAGE_NATIVE when present, else IMAGE.
		/// </summary>
		protected void FilterSearchResultDataSet()
		{
			if(result != null && result.DataSet != null)
			{
				AlfaDataSet ds = result.DataSet;
				if(className != "")
				{
					int clId = Cntx.GetClassId(className);
					for(int i = ds.Count - 1; i >= 0; i--)
					{
						if(((AlfaDataSetRow)ds[i]).Reference.ClassId != clId)
						{
							ds.Rows.RemoveAt(i);
						}
					}		
				}
				if(ds.Info == null)
				{
					ds.AddColumn("CLASS_NAME", AlfaValueType.String, true);
					int clColInx = ds.Columns.IndexOf("CLASS_NAME");
					for(int i = 0; i < ds.Count; i++)
					{
						string clName = Cntx.GetClassName(ds[i].Reference);
						string clCaption = CommonUtil.GetClassTrCaption(Cntx, clName);
						AlfaStrValue v = (AlfaStrValue)ds[i][clColInx];
						v.Datum = clName;
						v.TranslatedDatum = clCaption;
					}
					ds.Info = new AlfaDataSetInfo();
					ds.Info.CreateColInfo(SolTr.Translate("Class"), ds.Columns.IndexOf("CLASS_NAME"), 10);
					if(ds.Columns.IndexOf("IMAGE_NATIVE") > -1)
					{
						ds.Info.CreateColInfo(SolTr.Translate("Object"), ds.Columns.IndexOf("IMAGE_NATIVE"), 40);
					}
					else
					{
						ds.Info.CreateColInfo(SolTr.Translate("Object"), ds.Columns.IndexOf("IMAGE"), 40);
					}
				}
			}
		}		

		protected virtual void CreateCaption(AlfaPresentationObject anObject)
		{
			// No result gives an empty caption, which differs from the text for zero hits.
			if(result == null)
			{
				anObject.CaptionBarString = "";
			}
			else if(result.Count == 0)
			{
				anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
			}
			else
			{				
				anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), result.Count);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetDetailsHtml")]
		public string OnGetDetailsHtml(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Details are given only when the grid shows the result's own data set instance;
				// the row index selects the document.
				if(result != null && anObject.DataSet == result.DataSet)
				{
					int n = anObject.DataSet.Rows.IndexOf(anInfo.Reference);
					if(n != -1)
					{
						return Cntx.ModelSource.SearchManager.GetDocumentHtml(Cntx.ModelSource, result, n);
					}
					return "";
				}
				return "";
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
				return "";
			}
		}
		
		/// <summary>
		/// Maps translated group names to native names; with duplicate translations, the first
		/// native name wins.
		/// </summary>
		Dictionary<string, string> groupNames = new Dictionary<string, string>();
		protected void GetSearchGroups(IAlfaView aView)
		{			
			AlfaSearchManager mngr = Cntx.ModelSource.SearchManager;
			string profile = Cntx.GetCurrentUserProfileName();
			// The Admin profile is passed as an empty string when asking for group names.
			if(profile == "Admin")
			{
				profile = "";
			}
			AlfaStrArray names = new AlfaStrArray();
			names = mngr.GetSqlSearchGroupNames(fullClassName, profile);			
			AlfaDataSet ds = Cntx.CreateStringDataSet(names, true, false, false);			
			
			string searchGroup = Cntx.GetStrValue(aView.ContextReference, "SearchGroup");
			// The stored group is checked against the native names before translation. If it is
			// missing, the first group is selected and stored.
			if(ds.FindRowByValue("Name", searchGroup) == null)
			{
				if(ds.Count > 0)
				{
					ds.Select(0, true);
					searchGroup = ds.GetString(0, "Name");
					searchGroup = GetNativeSearchGroupName(searchGroup);
					Cntx.PutValue(aView.ContextReference, "SearchGroup", searchGroup);
				}
			}
			groupNames.Clear();
			for(int n = 0; n < ds.Count; n++)
			{
				string name = ds.GetString(n, "Name");
				string nameTr = Tr.TranslateMM(name);
				if(!groupNames.ContainsKey(nameTr))
				{
					groupNames.Add(nameTr, name);
				}
				// Names are replaced by translations in place, after the map entry is made.
				ds.PutValue(n, "Name", nameTr);
			}
			dsGroups = ds;						
		}

		/// <summary>
		/// Enables the search button, reloads the index instances, and disables the button when
		/// there are none or none named like the current group; otherwise it shows the last update.
		/// Without a groupInfo control or any groups, the button stays enabled.
		/// </summary>
		private void SetSearchGroupInfo(IAlfaView aView)
		{
			IAlfaControl btnCtrl = aView.FindControl("btnSearchFullText");
			if(btnCtrl != null)
			{
				btnCtrl.Enabled = true;
			}
			AlfaSearchManager mngr = Cntx.ModelSource.SearchManager;
			AlfaReference filter = AlfaReference.Empty;
			dsGroupInstances = mngr.GetQueryInstances(Cntx.ModelSource, filter);
			IAlfaControl ctrl = aView.FindControl("groupInfo");
			if(ctrl == null)
			{
				return;
			}
			ctrl.Data = "";
			if(AlfaDataSet.IsNullOrEmpty(dsGroups))
			{				
				return;
			}
			if(AlfaDataSet.IsNullOrEmpty(dsGroupInstances))
			{				
				ctrl.Data = SolTr.Translate("The index does not exist.");
				if(btnCtrl != null)
				{
					btnCtrl.Enabled = false;
				}
				return;
			}
			string searchGroup = Cntx.GetStrValue(aView.ContextReference, "SearchGroup");
			AlfaDataSetRow instRow = dsGroupInstances.FindRowByValue("NAME", searchGroup);
			if(instRow == null)
			{
				ctrl.Data = SolTr.Translate("The index does not exist.");
				if(btnCtrl != null)
				{
					btnCtrl.Enabled = false;
				}			
			}
			else
			{
				int rowNo = dsGroupInstances.Rows.IndexOfObject(instRow);
				AlfaValue val = dsGroupInstances.GetValue(rowNo, "LAST_UPDATE");
				ctrl.Data  = string.Format(SolTr.Translate("Last Index Update {0}"), val.ToString());				
			}
		}


		protected void SetDefaultFullTextValues(IAlfaView aView)
		{
			if(classEntry == null)
			{
				return;
			}
			// Copies the class entry's group when non-empty, and its fuzziness unless
			// int.MinValue, into the context.
			if(classEntry.FullTextSearchDef.SearchGroup != "")
			{
				Cntx.PutValue(aView.ContextReference, "SearchGroup", classEntry.FullTextSearchDef.SearchGroup);
			}
			if(classEntry.FullTextSearchDef.Fuzziness != int.MinValue)
			{
				Cntx.PutValue(aView.ContextReference, "Fuzziness", classEntry.FullTextSearchDef.Fuzziness);
			}
		}		
	}
}
