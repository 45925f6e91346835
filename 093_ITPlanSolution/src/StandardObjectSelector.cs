/*
 * Implements a view handler for an object selector that offers three ways to find objects of one
 * class: a property search over the class, a list of the user's recent and clipboard objects, and
 * a full-text search over search groups, plus an explorer tree. OnEnterView must run first. It
 * builds settingMngr, resolves the class name (optionally given as "Class:Stereotype"), the class
 * entry with its dataset definition and explorers, and restores saved search settings. Later
 * handlers read these fields and the context instance values ClassName, SearchString,
 * SearchProperties, SearchGroup and Fuzziness. OnSearchFullText stores its outcome in result,
 * which OnGetFullTextData filters and shows and OnGetDetailsHtml reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	#region StandardObjectSelector
	/// <summary>
	/// Handler methods carry an AlfaMethod attribute naming the view event they answer, such as
	/// OnEnterView, OnGetControlData or OnGetPresentationData.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class StandardObjectSelector : AlfaExecutable
	{
      #region Fields
		/// <summary>
		/// Context instance of the view; holds the search values that handlers read and write, and
		/// its reference is passed into parametrized queries.
		/// </summary>
		protected AlfaInstance cntxInst;
		protected AlfaSelectorInfo selInfo;
		protected AlfaView view;
		/// <summary>
		/// Dataset definition of the matched class entry; stays null when no entry matched, and the
		/// data handlers then return without output.
		/// </summary>
		protected DataSetDef dsDef;
      /// <summary>
      /// Created in OnEnterView; every save or restore of per-class search settings goes through
      /// it.
      /// </summary>
      protected SolutionSearchManager settingMngr;
		
      protected AlfaSelectorClassEntry classEntry;
		/// <summary>
		/// Maps a translated search group name to its native name; rebuilt by GetSearchGroups and
		/// read by GetNativeSearchGroupName.
		/// </summary>
		private Dictionary<string, string> groupNames = new Dictionary<string, string>();
		
		/// <summary>
		/// Search groups for the current class and profile, with Name values already translated.
		/// </summary>
		protected AlfaDataSet dsGroups;
		protected AlfaDataSet dsGroupInstances;
		/// <summary>
		/// Last full-text search result; null before the first search and while or after a search
		/// that threw.
		/// </summary>
		protected AlfaSearchResult result;
		
		/// <summary>
		/// Refilled on each GetSearchProperties call; holds only properties that passed all of its
		/// filters.
		/// </summary>
		protected AlfaPropertyArray searchProps = new AlfaPropertyArray();
		/// <summary>
		/// After OnEnterView this holds the class name without any ":Stereotype" suffix.
		/// </summary>
		protected string className = "";
		/// <summary>
		/// Stereotype part taken from a "Class:Stereotype" start class; empty when none was given.
		/// </summary>
		protected string stereotype = "";
		protected ExplorerBaseDefArray explorers = new ExplorerBaseDefArray();
      #endregion

      public StandardObjectSelector()
		{
		}

		/// <summary>
		/// Sets up all shared state; any exception is put into the view's error state instead of
		/// propagating.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try
			{
            settingMngr = new SolutionSearchManager(Cntx);

				cntxInst = Cntx.GetInstance(aView.ContextReference);
				view = (AlfaView)aView;
				selInfo = aView.SelectorInfo;
				
				IAlfaControl page = aView.FindControl("SolutionPage");
				
				if (page != null)
				{
					// The SolutionPage is only visible when the selector supplies a prepared
					// dataset, and takes that dataset's caption when it is not empty.
					if (selInfo.DataSet == null)
						page.Visible = false;
					else
					{
						page.Visible = true;
						if (selInfo.DataSet.Caption != "")
							page.Caption = selInfo.DataSet.Caption;
					}
				}
				
				// Class choice order: the selector's StartClass, then the ClassName stored in the
				// context if the selector lists it, then the selector's first class; with none,
				// the method returns and dsDef and classEntry stay null.
				className = aView.SelectorInfo.StartClass;
				
				if (string.IsNullOrEmpty(className))
				{
					string name = Cntx.GetStrValue(cntxInst, "ClassName");
					if (selInfo.SelectorDef.ClassNames.Contains(name))
						className = name;
					else if (selInfo.SelectorDef.ClassNames.Count > 0)
						className = selInfo.SelectorDef.ClassNames[0];
				}
				
				if (string.IsNullOrEmpty(className))
					return;

				// Writes the chosen name back so the context and the selector agree on it for the
				// next entry.
				cntxInst.PutValue("ClassName", className);
				aView.SelectorInfo.StartClass = className;

			   // The lookup uses the full name, suffix included, before GetRealClassName splits
			   // it; e.g. "Server:Virtual" is looked up as is, then className becomes "Server" and
			   // stereotype "Virtual".
			   classEntry = selInfo.SelectorDef.ClassEntries.FindByClassName(className);
			
				if (classEntry != null)
				{
					dsDef = classEntry.DataSetDef;
               if(classEntry.Explorers != null)
               {
				      explorers.Set(classEntry.Explorers);
               }
			   }
			
				className = GetRealClassName(className, ref stereotype);

				CreateStaticText(aView);
				
				OnEnterViewForFullText(aView);
				
				// Only the property search values are restored here; SearchGroup and Fuzziness are
				// restored inside OnEnterViewForFullText.
				settingMngr.RestoreClassSearchSettings(cntxInst, "Name,SearchString,SearchProperties");		
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

      /// <summary>
      /// Writes a hint into the AutoWildCard control whose second sentence depends on the search
      /// manager's AutoWildCard setting; exceptions are swallowed so the hint never blocks view
      /// entry.
      /// </summary>
      private void CreateStaticText(IAlfaView aView)
      {
         try
         {
            IAlfaControl ctrl = aView.FindControl("AutoWildCard");
		      
            if (ctrl != null)
            {
               string msg = SolTr.Translate("Logical operators like AND may be used to define the search pattern.");
		         if (Cntx.ModelSource.SearchManager.AutoWildCard)
               {
                  msg += " " + SolTr.Translate("A wildcard is not required for the search");
               }
               else
               {
                  msg += " " + SolTr.Translate("You may enter the wildcard character *.");
               }
               ctrl.Data = msg;
            }
         }
         catch
         {
         }
      }

		/// <summary>
		/// Collects the searchable properties: the comma list from dsDef.SearchProperties, plus the
		/// class's public and protected scalar properties unless bOnlyFromDef, minus the solution's
		/// excluded properties; a name survives only if the property exists, is sortable, not
		/// private and searchable.
		/// </summary>
		protected void GetSearchProperties(IAlfaView aView, bool bOnlyFromDef = false)
		{
			searchProps.Clear();
			if (dsDef == null)
				return;
			
			string tmp = "";
			
			// The second output of ParseClassName is not used here; only the parsed class name is
			// looked up.
			string clName = AlfaClass.ParseClassName(dsDef.ClassName, ref tmp);
			AlfaClass cl = Cntx.ModelSource.FindClassByName(clName);
			
			if (cl == null)
				return;
			
			AlfaStrArray searchPropsArr = new AlfaStrArray(dsDef.SearchProperties, ',');
			
			if (!bOnlyFromDef)
				searchPropsArr.Adjoin(cl.PublicProtectedScalarPropertyNames);
			

			AlfaStrArray exclProps = Cntx.ModelSource.Solution.GetClassExcludedProperties(cl.Name);
			
			// Exclusion is applied after the class properties are added, so an excluded property
			// cannot come back through either source.
			searchPropsArr = searchPropsArr.Difference(exclProps);
			
			for(int i = 0; i < searchPropsArr.Count; ++i)
			{
				AlfaProperty pr = cl.GetProperty(searchPropsArr[i]);
				
				if (pr != null && pr.IsSortable && !pr.IsPrivate)
				{
               if(pr.Searchable)
					   searchProps.Add(pr);
            }
			}
		}
		
		
		/// <summary>
		/// Turns on the preview popup for each control of the view that has a presentation object.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnInitComplete")]
		public virtual void OnInitComplete(IAlfaView aView)
		{
			try
			{
				AlfaControlArray subCtrls = ((AlfaView)aView).GetAllControls();
				
				for (int i = 0; i < subCtrls.Count; ++i)
				{
					AlfaControl ctrl = subCtrls[i];
					
					if (ctrl.PresentationObject != null)
					{
						ctrl.PresentationObject.ShowPreviewPopup = true;
					}
				}
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
		
		/// <summary>
		/// Fills the control with the context value named by the control's own property name.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public virtual void OnGetSearchPattern(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.Data = Cntx.GetStrValue(cntxInst, aCtrl.PropertyName);
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
		
		/// <summary>
		/// Saves both the property search and the full-text values for the class before pushing the
		/// view's data into the context instance.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public virtual void OnSearch(AlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
            settingMngr.SaveClassSearchSettings(cntxInst, className, "Name,SearchString,SearchProperties,SearchGroup,Fuzziness");
				aView.UpdateContextInstance();
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
		
		/// <summary>
		/// Builds the one-column list of searchable properties, with the property name as value and
		/// its caption as display text; a disabled control limits the list to the names configured
		/// in the definition.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public virtual void OnGetSearchProperties(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				if (dsDef == null)
					return;
				
				GetSearchProperties(aView, !aCtrl.Enabled);
				
				// With no candidates the stored selection is cleared so stale names do not reach
				// GetSimpleSql.
				if (searchProps.Count == 0)
				{
					cntxInst.ClearValue("SearchProperties", false);
					return;
				}
				
				AlfaDataSet ds = Cntx.CreateDataSet();

				ds.AddColumn("Name", AlfaValueType.String, false);

				for (int i = 0; i < searchProps.Count; ++i)
				{
					AlfaProperty pr = searchProps[i];
					
					AlfaStrValue val = new AlfaStrValue(pr.Name, Cntx.GetPropertyCaption(dsDef.ClassName, pr, true));
					ds.AddEmptyRow();
					ds[ds.Count - 1][0].Set(val);
				}
				
				AlfaStrArray props = Cntx.GetStrArrayValue(cntxInst, "SearchProperties");
				
				// With no stored selection the first rows are preselected; the count check runs
				// after each add, so it stops once there are more than three, e.g. six candidates
				// give a selection of the first four.
				if (props.Count == 0)
				{
					AlfaStrArray selection = new AlfaStrArray();
					for (int i = 0; i < ds.Count; ++i)
					{
						AlfaValue val = ds[i][0];
						
						if (val.Defined())
						{
							selection.Add(val.Datum.ToString());
							ds[i].IsSelected = true;
							
							if (selection.Count > 3)
								break;
						}
					}

					cntxInst.PutValue("SearchProperties", selection);
				}
				else
				{
					// Runs backwards so RemoveAt does not skip an entry; stored names that are no
					// longer searchable are dropped, the rest are selected, and the pruned list is
					// stored back.
					for (int i = props.Count - 1; i >= 0; --i)
					{
						if (searchProps.Find(props[i]) == null)
							props.RemoveAt(i);
						else
							ds.Select(props[i], true);
					}
					
					cntxInst.PutValue("SearchProperties", props);
				}
				
				// Sorting happens after the preselection, so the chosen rows are the first in
				// searchProps order, not in alphabetical order.
				ds.SortColumns.Set(ds.Columns);
				
				ds.Sort();
				
				aCtrl.DataSet = ds;
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Chooses the data source from dsDef.Query: an AQL query goes to GetExtendedQueryDataSet,
		/// a native SELECT to GetNativeQueryDataSet, and any other text, empty included, leads to
		/// the generated search below, where non-empty text becomes a base filter.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public virtual void OnGetSimpleDataSet(AlfaPresentationDataSet anObject)
		{
			try
			{
				if (dsDef == null)
					return;
				
				AlfaClass cl = Cntx.ModelSource.FindClassByName(className);
								
				if (cl == null)
					return;
				
				if (AlfaSqlParser.IsAQL(dsDef.Query))
				{
					GetExtendedQueryDataSet(anObject, dsDef.Query);
				}
				else if (NativeSqlParser.IsSelectStatement(dsDef.Query, Cntx.ModelSource, null))
				{
					GetNativeQueryDataSet(anObject, dsDef.Query);
				}
				else
				{
					// Shown columns are the configured ShowProperties plus, in class order, the
					// public properties the user chose as search properties.
					AlfaStrArray selectedProps = Cntx.GetStrArrayValue(cntxInst, "SearchProperties");

					AlfaStrArray showProps = new AlfaStrArray(dsDef.ShowProperties, ",");
					AlfaStrArray clProps = cl.PublicPropertyNames;

					for (int i = 0; i < clProps.Count; ++i)
					{
						if (selectedProps.Contains(clProps[i]))
						   showProps.Add(clProps[i]);
					}

					// Runs backwards so RemoveAt is safe; each entry may carry ":"-separated
					// extras, only the name before the first ':' is kept, and unknown, reference,
					// static or non-persistent properties are removed.
					for (int i = showProps.Count - 1; i >= 0; --i)
					{
						AlfaStrArray par = new AlfaStrArray(showProps[i], ':');
						AlfaProperty prop = cl.GetProperty(par[0]);

						if (prop == null || prop.IsReference() || prop.IsStatic || !prop.IsPersistent)
							showProps.RemoveAt(i);
						else
							showProps[i] = par[0];
					}

					AlfaStrArray exclProps = Cntx.ModelSource.Solution.GetClassExcludedProperties(cl.Name);
					
					showProps = showProps.Difference(exclProps);



					AlfaSql sql = GetSimpleSql(anObject, showProps.ToCommaString());
					// The user's mandate mask is set on the query before the solution-wide query
					// update is applied.
					sql.Mandates = Cntx.UserMandateMask;
					
					CommonUtil.UpdateSolutionQuery(Cntx, sql);
					
					AlfaDataSet ds = Cntx.GetDataSet(sql);
					
					CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");
					
					// LevelIDNum is dropped from the result so it gets no display column.
					ds.RemoveColumn("LevelIDNum");
					ds.Info = new AlfaDataSetInfo();
					
					// Each remaining column gets the class's default width and a translated
					// property caption.
					for (int i = 0; i < ds.Columns.Count; ++i)
					{
						int w = AlfaDataSet.GetDataSetColDefaultWidth(cl, ds.Columns[i]);
						

						string propCaption = CommonUtil.GetPropTrCaption(Cntx, cl, ds.Columns[i]);
                  ds.Info.CreateColInfo(propCaption,  i, w,  true);

					}
		
					ds.SortColumns.Set(ds.Columns);

					anObject.DataSet = ds;

					// Multi-selection needs the selector to allow it and the class not to be
					// listed as single-selection.
					anObject.MultiSelect = selInfo.MultiSelect && !selInfo.SingleSelectionClasses.Contains(cl.Name);
					anObject.SelectorClass = cl.Name;
					// The previous selection is restored when there is one; otherwise the
					// selection is an empty array.
					anObject.DataSet.Selection = selInfo.Selection.Any() ? selInfo.Selection : new AlfaRefArray();
					anObject.ClearRuntimeSettings = true;

					anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), ds.Count);
					anObject.CaptionBarType = CaptionBarType.Info;
					// A row count equal to the query's MaxRecCount is taken as a cut-off result,
					// e.g. 500 rows with a limit of 500 adds "The first 500 results are
					// displayed." and a warning bar.
					if (ds.Count > 0 && ds.Count == sql.MaxRecCount)
					{
						anObject.CaptionBarString += " " + string.Format(SolTr.Translate("The first {0} results are displayed."), sql.MaxRecCount);
						anObject.CaptionBarType = CaptionBarType.Warning;
					}
				}
			}
			catch(Exception e)
			{
				// Failures, including the class-not-found exception from GetExtendedQueryDataSet,
				// end up in the caption bar.
				anObject.CaptionBarException = e;
			}
		}

		/// <summary>
		/// Runs a native SELECT through CustomReportExecutor with the search manager's wildcard
		/// setting and the class entry's record limit, passing the base and context references;
		/// without a class entry nothing is set.
		/// </summary>
		protected virtual void GetNativeQueryDataSet(AlfaPresentationDataSet anObject, string aQueryStr)
		{
			if (classEntry == null)
				return;
         

			var rep = new CustomReportExecutor(Cntx.ModelSource)
			{
				AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard,
				MaxRecCount = classEntry.MaxRecCount
			};
			AlfaDataSet ds = rep.ExecuteQuery(anObject, aQueryStr, "", anObject.BaseReference, anObject.ContextReference);
			
			anObject.DataSet = ds;

			anObject.MultiSelect = selInfo.MultiSelect && !selInfo.SingleSelectionClasses.Contains(classEntry.ClassName);
			anObject.SelectorClass = classEntry.ClassName;

			anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), ds.Count);
			anObject.CaptionBarType = CaptionBarType.Info;
			if (ds.Count > 0 && ds.Count == classEntry.MaxRecCount)
			{
				anObject.CaptionBarString += " " + string.Format(SolTr.Translate("The first {0} results are displayed."), classEntry.MaxRecCount);
				anObject.CaptionBarType = CaptionBarType.Warning;
			}
		}
		
		/// <summary>
		/// Parses the AQL query, limits it to the class entry's MaxRecCount and the user's
		/// mandates, makes matching case-insensitive and turns sorting off.
		/// </summary>
		protected virtual void GetExtendedQueryDataSet(AlfaPresentationDataSet anObject, string aQueryStr)
		{
			if (classEntry == null)
				return;
			
			AlfaSqlQuery qr = AlfaSqlParser.GetParser(aQueryStr, Cntx.ModelSource).CreateQuery(aQueryStr);
			qr.MaxRecCount = classEntry.MaxRecCount;
			qr.Mandates = Cntx.UserMandateMask;
			qr.SearchRoot.SetMatchCase(false);
			qr.SortOrder = SqlSortOrder.None;
			
			AlfaClass cl = null;
			
			// A standard query names its class directly in the search root; otherwise the root
			// name is an alias resolved through ClassAliasList.
			if (qr.IsStandardQuery)
			{
				cl = Cntx.ModelSource.FindClassByName(qr.SearchRoot.Name);
			}
			else
			{
				cl = Cntx.ModelSource.FindClassByName((string)qr.ClassAliasList[qr.SearchRoot.Name]);
			}

			if (cl == null)
				throw new AlfaSolutionException(SolTr.Translate("Class") + ": \"" + qr.SearchRoot.Name + "\" " + SolTr.Translate("not found."));

			qr.PrepareSearchRoot(cl);
			
			AlfaStrArray parameterNames = new AlfaStrArray();
			
			qr.GetParameterNames(parameterNames);
			
			// Built-in parameters are added first; a selector SqlParams entry is added only when
			// its key is not already present, so the built-ins win on a clash.
			NameValueCollection sqlParams = new NameValueCollection();
			sqlParams.Add(":BASE", anObject.BaseReference.ToString());
			sqlParams.Add(":CONTEXT", anObject.ContextReference.ToString());
			sqlParams.Add(":CURRENT_USER", Cntx.GetCurrentUser().Reference.ToString());
			sqlParams.Add(":CURRENT_PROFILE", Cntx.GetCurrentUserProfile().ToString());
			
			for (int i = 0; i < selInfo.SqlParams.Count; ++i)
			{
				string key = selInfo.SqlParams.GetKey(i);

				if (sqlParams[key] == null)
				{
					string val = selInfo.SqlParams.Get(i);
					sqlParams.Add(key, val);
				}
			}
			
			// For each query parameter the first character is cut to get the context value name,
			// e.g. ":SearchString" reads "SearchString"; an undefined value removes the query
			// items using that parameter instead of binding an empty value.
			for (int i = 0; i < parameterNames.Count; ++i)
			{
				string key = parameterNames[i];
				
				if (key.Length > 1)
					key = key.Substring(1);

				AlfaValue val = cntxInst.GetValue(key);
				
				if (val == null || !val.Defined())
				{
					qr.RemoveItemsByParameter(parameterNames[i]);
				}
				else
				{
					string keyVal = val.ToString();
					sqlParams.Add(parameterNames[i], keyVal);
				}
			}
				
			qr.SetParameters(sqlParams, true);
			
			CommonUtil.UpdateSolutionQuery(Cntx, qr);
			AlfaDataSet ds = Cntx.ModelSource.GetDataSet(qr);

			anObject.DataSet = ds;

			anObject.MultiSelect = selInfo.MultiSelect && !selInfo.SingleSelectionClasses.Contains(classEntry.ClassName);
			anObject.SelectorClass = classEntry.ClassName;

			anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), ds.Count);
			anObject.CaptionBarType = CaptionBarType.Info;
			if (ds.Count > 0 && ds.Count == qr.MaxRecCount)
			{
				anObject.CaptionBarString += " " + string.Format(SolTr.Translate("The first {0} results are displayed."), qr.MaxRecCount);
				anObject.CaptionBarType = CaptionBarType.Warning;
			}
		}
		
		
		/// <summary>
		/// Builds the generated search query in prefix form, e.g. "(AND a b)" and "(OR a b)",
		/// combining the user's search text, the stereotype, the selector's class filter and an
		/// optional base query.
		/// </summary>
		protected virtual AlfaSql GetSimpleSql(AlfaPresentationObject anObject, string aShowProps)
		{
			AlfaClass cl = Cntx.ModelSource.FindClassByName(className);
			AlfaSql sql = null;
			string baseSql = "";
			
			// A non-empty dsDef.Query is expanded into a base filter using the view's base
			// reference, the context instance reference and the selector's SqlParams.
			if (dsDef.Query != "")
			{
				ObjectDataSetDef objDef = new ObjectDataSetDef(Cntx);

				AlfaReference curRef = anObject.View.BaseReference;
				
				baseSql = AlfaSql.GetParametrizedSql(Cntx.ModelSource, dsDef.Query, new AlfaRefArray { curRef }, cntxInst.Reference, selInfo.SqlParams, false);
			}
	
			string searchStr = Cntx.GetStrValue(cntxInst, "SearchString");
			
			searchStr = searchStr.Trim();
			
			sql = new AlfaSql(className, aShowProps, dsDef.SortProperties);
			
			if (searchStr != "")
			{
				AlfaStrArray searchColumns = Cntx.GetStrArrayValue(cntxInst, "SearchProperties");

				// The text is split on the literal " AND "; each term is tried against every
				// selected search column, columns are OR'd per term and terms are AND'd, e.g. "db
				// AND prod" on Name and Description gives "(AND (OR n1 d1) (OR n2 d2))".
				AlfaStrArray searchItems = new AlfaStrArray(searchStr, " AND ");
				
				string masterItem = "";
				int masterCount = 0;
				
				for (int i = 0; i < searchItems.Count; ++i)
				{
					string itemStr = "";
					int itemCount = 0;

					for (int j = 0; j < searchColumns.Count; ++j)
					{
						AlfaProperty pr = cl.GetProperty(searchColumns[j]);
						
						if (pr != null)
						{
							string searchIt = searchItems[i].Trim();
                     
                     if(!String.IsNullOrEmpty(searchIt))
                     {
					         // With AutoWildCard on and no '*' in the term, string properties get
					         // wildcards on both sides, e.g. "db" becomes "*db*".
					         if (Cntx.ModelSource.SearchManager.AutoWildCard && searchIt.IndexOf("*") == -1)
                        {
						         if (pr.Type == AlfaValueType.String || pr.Type == AlfaValueType.String)
						         {
							         searchIt = "*" + searchIt + "*";
						         }
					         }
                     }
                     searchIt = SqlUtil.CreateSearchItem(cl, searchColumns[j], searchIt);
				
							// A column whose search item comes back empty adds nothing and is not
							// counted.
							if (searchIt != "")
							{
								itemStr = itemStr + searchIt;
								++itemCount;
							}
						}
					}
					
					// The OR and AND wrappers are only added for more than one part, so a single
					// term on a single column stays bare.
					if (itemCount > 1)
						itemStr = "(OR " + itemStr + ") ";
					
					if (itemStr != "")
					{
						masterItem = masterItem + itemStr;
						++masterCount;
					}
				}
				
				if (masterCount > 1)
					masterItem = "(AND " + masterItem + ")";
				
				sql.Where = masterItem;
			}
			
			// The stereotype value is escaped with GetSqlString before it is quoted into the
			// filter.
			if (!string.IsNullOrEmpty(stereotype))
			{
				string stereotypeSql = AlfaSql.GetSqlString(stereotype);
				if (sql.Where != "")
				{
					sql.Where = "(AND Stereotype = '" + stereotypeSql + "' " + sql.Where + ")";
				}
				else
				{
					sql.Where = "Stereotype = '" + stereotypeSql + "'";
				}
			}
			
			// The selector's class filter is first AND'd with the base query, then with the search
			// filter; with no class filter the base query alone is AND'd in.
			string classSql = selInfo.GetClassSql(className);
			
			if (classSql != "")
			{
				if (!string.IsNullOrEmpty(baseSql))
					classSql = "(AND " + baseSql + " " + classSql + ")";
				
				if (sql.Where != "")
					sql.Where = "(AND " + sql.Where + " " + classSql + ")";
				else
					sql.Where = classSql;
			}
			else if (!string.IsNullOrEmpty(baseSql))
			{
				if (sql.Where != "")
					sql.Where = "(AND " + sql.Where + " " +  baseSql + ")";
				else sql.Where = baseSql;
			}
	
			// The class entry's record limit is applied only when neither a base query nor a class
			// filter is present.
			if (classEntry != null && baseSql == "" && classSql == "")
			{
				sql.MaxRecCount = classEntry.MaxRecCount;
			}
			
			return sql;
		}

		/// <summary>
		/// At level 0 one root node is made per explorer definition whose base classes are not
		/// excluded, keyed by a reference with class id 999 and the definition's 1-based position,
		/// with the definition kept in Tag; deeper nodes are filled by ExplorerManager using the
		/// definition found above them.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetExplorerNodes")]
		public virtual void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				if (aNode.Level == 0)
				{
               for (int i = 0; i < explorers.Count; ++i)
               {
                  ExplorerBaseDef def = explorers[i];

                  if (!Cntx.ModelSource.Solution.IsAnyClassExcluded(def.BaseClasses))
                  {
                     AlfaRefImage rImg = new AlfaRefImage(new AlfaReference(999, i + 1, 0), def.TranslatedName);

                     IAlfaExplNode newNode = aNode.CreateNode(rImg);
                     newNode.Picture = "Explorer";
                     newNode.Tag = def;
                  }
               }
				}
				else
				{
					ExplorerBaseDef explDef = GetExplorerDef(aNode);
					
					if (explDef == null)
						return;
					
					if (explDef is GroupExplorerDef)
					{
						ExplorerManager.GetExplorerNodes(Cntx, anExplorer, aNode, cntxInst.Reference, (GroupExplorerDef)explDef, selInfo.SqlParams, 1);
					}
					else
					{
						ExplorerManager.GetExplorerNodes(Cntx, anExplorer, aNode, cntxInst.Reference, (ExplorerDef)explDef, selInfo.SqlParams, 1);
					}
					
					AlfaClass cl = Cntx.FindClassByName(className);
						
					// When a stereotype is set, children below non-root nodes that belong to the
					// selector class but carry another stereotype index are removed, walking
					// backwards so RemoveAt is safe.
					if (cl != null && stereotype != "" && aNode.Parent != null)
					{
						AlfaExplNode node = (AlfaExplNode)aNode;
						
						int clId = cl.Id;
						int indx = cl.GetStereotypeIndex(stereotype);
						
						for (int i = node.Nodes.Count - 1; i >= 0; --i)
						{
							int id = node.Nodes[i].Reference.ClassId;
							int st = node.Nodes[i].Stereotype;

							if (id == clId && st != indx)
								node.Nodes.RemoveAt(i);
						}
					}
				}
			}
			catch(Exception e)
			{
				((AlfaExplorer)anExplorer).PresentationObject.CaptionBarException = e;
			}
		}
		
		/// <summary>
		/// Returns the definition from the nearest node, itself included, whose Tag holds one, or
		/// null when none does up to the root.
		/// </summary>
		protected ExplorerBaseDef GetExplorerDef(IAlfaExplNode aNode)
		{
			while(aNode != null)
			{
				if (aNode.Tag is ExplorerBaseDef)
					return ((ExplorerBaseDef)aNode.Tag);
				
				aNode = aNode.Parent;
			}
			
			return null;
		}
	
		/// <summary>
		/// Recent objects are built by OnGetMyObjectsDataSet; exceptions go to the caption bar.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public virtual void OnGetRecentObjectsDataSet(AlfaPresentationDataSet anObject)
		{
			try
			{
				OnGetMyObjectsDataSet(anObject);
			}
			catch(Exception e)
			{
				anObject.CaptionBarException = e;
			}
		}
		
		/// <summary>
		/// The dataset is cleared first so nothing is shown when the selector supplies no dataset.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public virtual void OnGetSolutionObjectsDataSet(AlfaPresentationDataSet anObject)
		{
			try
			{
				anObject.DataSet = null;
				if (selInfo.DataSet == null)
					return;
				
				anObject.DataSet = selInfo.DataSet;
				anObject.MultiSelect = selInfo.MultiSelect;
				anObject.CaptionBarType = CaptionBarType.Info;
				anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), selInfo.DataSet.Count);
			}
			catch(Exception e)
			{
				anObject.CaptionBarException = e;
			}
		}
		
		/// <summary>
		/// Splits "Class:Stereotype" only when there are exactly two parts; e.g. "A:B:C" is
		/// returned as is and aStereotype is left untouched.
		/// </summary>
		protected string GetRealClassName(string aClassName, ref string aStereotype)
		{
			AlfaStrArray tmp = new AlfaStrArray(aClassName, ':');
			
			if (tmp.Count == 2)
			{
				aStereotype = tmp[1];
				return tmp[0];
			}
			
			return aClassName;
		}

      [AlfaMethod("ViewHandler", "OnExitView")]
      public virtual void OnExitView(IAlfaView aView, bool bRes)
      {
      }

      /// <summary>
      /// The create-index button is hidden with no base reference unless the current function is
      /// ADMIN_FullTextSearch, and in read-only views.
      /// </summary>
      protected void OnEnterViewForFullText(IAlfaView aView)
      {
         IAlfaControl ctrl = aView.FindControl("btnCreateIndex");
         if (ctrl != null)
         {

            if (aView.BaseReference.IsEmpty)
            {
               AlfaBFunction func =  Cntx.ModelSource.Solution.CurrentFunction;
               if(func == null || func.Name != "ADMIN_FullTextSearch")
               {
                  ctrl.Visible = false;
               }
            }
            else if (((AlfaView)aView).ViewMode == AppViewMode.ReadOnly)
            {
               ctrl.Visible = false;
            }
         }

         settingMngr.RestoreClassSearchSettings(cntxInst, "SearchGroup,Fuzziness");

         String name = Cntx.GetStrValue(aView.ContextReference, "SearchGroup");
         // The stored name is mapped to its native form before GetSearchGroups rebuilds the map in
         // this call, so a name not yet in the map passes through unchanged.
         name = GetNativeSearchGroupName(name);
         Cntx.PutValue(aView.ContextReference, "SearchGroup", name);
         
         cntxInst.PutValue("ShowAsDataSet", true);
         // Defaults are filled before the group list is built, so GetSearchGroups checks a default
         // group against the list before SetSearchGroupInfo looks up its index.
         SetDefaultFullTextValues(aView);
         GetSearchGroups(aView);
         SetSearchGroupInfo(aView);

         // The full-text page is hidden when no search group is available.
         ctrl = aView.FindControl("FullTextPage");
         if (ctrl != null)
         {
            if (AlfaDataSet.IsNullOrEmpty(dsGroups))
            {
               ctrl.Visible = false;
            }
         }
      }

      /// <summary>
      /// Works on a copy of dsGroups so the row selection does not change the shared list; the
      /// stored native name is translated to find its row, and with no match the first group is
      /// selected and stored.
      /// </summary>
      [AlfaMethod("ViewHandler", "OnGetControlData")]
      public virtual void OnGetSearchGroups(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            aCtrl.DataSet = null;
            if (dsGroups != null)
            {
               AlfaDataSet ds = Cntx.CreateDataSet();
               ds.CopyFrom(dsGroups);
               
               String name = Cntx.GetStrValue(aView.ContextReference, "SearchGroup");
               AlfaDataSetRow row = ds.FindRowByValue("Name", AlfaCore.Tr.TranslateMM(name));

               if (row != null)
               {
                  int idx = ArrayExtensions.IndexOfObject(ds.Rows, row);
                  ds.Select(idx, true);
               }
               else if (ds.Count > 0)
               {
                  ds.Select(0, true);
                  name = ds.GetString(0, "Name");
                  name = GetNativeSearchGroupName(name);
                  Cntx.PutValue(aView.ContextReference, "SearchGroup", name);
               }
               
               aCtrl.DataSet = ds;
            }
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }
      }
      
      /// <summary>
      /// The control returns the translated name, which is mapped back to the native name before
      /// storing, then the index info is refreshed.
      /// </summary>
      [AlfaMethod("ViewHandler", "OnPutControlData")]
      public virtual void OnSelectSearchGroups(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            String name = GetNativeSearchGroupName(aCtrl.Data);
            Cntx.PutValue(aView.ContextReference, "SearchGroup", name);
            SetSearchGroupInfo(aView);
         }
         catch(Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }
      }
      
      /// <summary>
      /// Returns the native name for a translated one, or the input itself when the map has no
      /// non-empty entry for it.
      /// </summary>
      private string GetNativeSearchGroupName(String nameTr)
      {
         string name = "";
         groupNames.TryGetValue(nameTr, out name);
         if(string.IsNullOrEmpty(name))
         {
            name = nameTr;
         }
         return name;
      }
      
		/// <summary>
		/// Saves the settings, then searches the stored group with the trimmed pattern;
		/// Int32.MinValue fuzziness counts as unset and becomes 0.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public void OnSearchFullText(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
            settingMngr.SaveClassSearchSettings(cntxInst, className, "Name,SearchString,SearchProperties,SearchGroup,Fuzziness");

            String groupName = Cntx.GetStrValue(aView.ContextReference, "SearchGroup");
            String searchPattern = Cntx.GetStrValue(aView.ContextReference, "SearchString");
				searchPattern = searchPattern.Trim();
				int fuzzBoost = Cntx.GetIntValue(aView.ContextReference, "Fuzziness");
				if (fuzzBoost == Int32.MinValue) fuzzBoost = 0;
				
				// An empty pattern or an unknown group returns before result is touched, so the
				// previous result stays shown.
				if (searchPattern == "")
					return;
				
				var searchManager = Cntx.ModelSource.SearchManager;
				
				if (searchManager.GetSearchGroup(groupName) == null)
					return;
				
				// Cleared before searching so a search that throws leaves no earlier result
				// behind.
				result = null;
				
				int mandateMask = Cntx.UserMandateMask;
				AlfaReference viewCtxRef = AlfaReference.Empty;
				AlfaSearchResult res = searchManager.SearchGroup(Cntx.ModelSource, groupName, searchPattern, viewCtxRef, mandateMask, fuzzBoost);
				
				result = res;
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetFullTextData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Filtering runs before display so only rows of the selector's class are shown.
				FilterSearchResultDataSet();
				
				if (result != null)
					anObject.DataSet = result.DataSet;
				else
					anObject.DataSet = null;
				
				CreateCaption(anObject);
			}
			catch(Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Removes result rows whose class id differs from className (stereotypes are not checked)
		/// and, the first time, adds a translated CLASS_NAME column.
		/// </summary>
		protected void FilterSearchResultDataSet()
		{
			if (result != null && result.DataSet != null)
			{
				AlfaDataSet ds = result.DataSet;
				
				if (className != "")
				{
					int clId = Cntx.GetClassId(className);
					
					for (int i = ds.Count - 1; i >= 0; --i)
					{
						if (ds[i].Reference.ClassId != clId)
							ds.Rows.RemoveAt(i);
					}
				}
				
				// A null Info marks a result not yet prepared; Info is set at the end, so later
				// calls do not add CLASS_NAME twice.
				if (ds.Info == null)
				{
					ds.AddColumn("CLASS_NAME", AlfaValueType.String, true);

					int clNameIdx = ds.Columns.IndexOf("CLASS_NAME");

					for (int i = 0; i < ds.Count; ++i)
					{
						string clName = Cntx.GetClassName(ds[i].Reference);

						String tClName = CommonUtil.GetClassTrCaption(Cntx, clName);

						AlfaStrValue val = (AlfaStrValue)ds[i][clNameIdx];
						val.Datum = clName;
						val.TranslatedDatum = tClName;
					}

                    ds.Info = new AlfaDataSetInfo();

                    // Class column width 10 and object column width 40; the object column uses
                    // IMAGE_NATIVE when present, else IMAGE.
                    ds.Info.CreateColInfo(SolTr.Translate("Class"), ds.Columns.IndexOf("CLASS_NAME"), 10);

					if (ds.Columns.IndexOf("IMAGE_NATIVE") > -1)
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
		
		/// <summary>
		/// Empty caption without a result, a "none found" text for zero hits, otherwise the hit
		/// count.
		/// </summary>
		protected virtual void CreateCaption(AlfaPresentationObject anObject)
		{
			if (result == null)
			{
				anObject.CaptionBarString = "";
				return;
			}
			
			if (result.Count == 0)
			{
				anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
				return;
			}
			
			anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), result.Count);
		}

		[AlfaMethod("ViewHandler", "OnGetDetailsHtml")]
		public String OnGetDetailsHtml(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Details are only given when the shown dataset is the current full-text result
				// itself; the row index of the chosen reference is passed to the search manager.
				if (result != null && anObject.DataSet == result.DataSet)
				{
					int idx = anObject.DataSet.Rows.IndexOf(anInfo.Reference);
					
					if (idx != -1)
						return Cntx.ModelSource.SearchManager.GetDocumentHtml(Cntx.ModelSource, result, idx);
					else
						return "";
				}
				else
					return "";
			}
			catch(Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
				return "";
			}
		}
		
		/// <summary>
		/// Lists the SQL search groups for the class and the user's profile, with the profile name
		/// "Admin" replaced by an empty string before the lookup.
		/// </summary>
		protected void GetSearchGroups(IAlfaView aView)
		{
			var sm = Cntx.ModelSource.SearchManager;
			
			String myGroup = Cntx.GetCurrentUserProfileName();
			
			if (myGroup == "Admin")
				myGroup = "";

			AlfaStrArray names = new AlfaStrArray();
			names = sm.GetSqlSearchGroupNames(className, myGroup);
			AlfaDataSet ds = Cntx.CreateStringDataSet(names, true, false, false);
			
			String name = Cntx.GetStrValue(aView.ContextReference, "SearchGroup");
			// The stored name is compared while Name still holds native names; if it is not
			// listed, the first group becomes the stored one.
			if (ds.FindRowByValue("Name", name) == null)
			{
				if (ds.Count > 0)
				{
					name = ds.GetString(0, "Name");
					name = GetNativeSearchGroupName(name);
					Cntx.PutValue(aView.ContextReference, "SearchGroup", name);
				}
			}

			// Names are then translated in place and the map rebuilt; for duplicate translations
			// the first native name wins.
			groupNames.Clear();
			for (int i=0; i<ds.Count; ++i)
			{
				string nname = ds.GetString(i, "Name");
				string nameTr = AlfaCore.Tr.TranslateMM(nname);
				if (!groupNames.ContainsKey(nameTr))
				{
					groupNames.Add(nameTr, nname);
				}
				ds.PutValue(i, "Name", nameTr);
			}

         dsGroups = ds;
		}
		
		/// <summary>
		/// Re-enables the full-text search button, then disables it again when no index instance
		/// exists for the stored group; otherwise the group's LAST_UPDATE is shown.
		/// </summary>
		private void SetSearchGroupInfo(IAlfaView aView)
		{
			IAlfaControl ctrl = aView.FindControl("btnSearchFullText");
			if (ctrl != null)
				ctrl.Enabled = true;
			
			var sm = Cntx.ModelSource.SearchManager;
			AlfaReference curCtxRef = AlfaReference.Empty;
			dsGroupInstances = sm.GetQueryInstances(Cntx.ModelSource, curCtxRef);
			
			IAlfaControl grInfo = aView.FindControl("groupInfo");
			if (grInfo == null)
				return;
			
			grInfo.Data = "";
			
			if (AlfaDataSet.IsNullOrEmpty(dsGroups))
				return;
			
			if (AlfaDataSet.IsNullOrEmpty(dsGroupInstances))
			{
				grInfo.Data = SolTr.Translate("The index does not exist.");
				if (ctrl != null)
					ctrl.Enabled = false;
				return;
			}
			
			String name = Cntx.GetStrValue(aView.ContextReference, "SearchGroup");
			// Index instances are matched on NAME with the native group name stored in the
			// context.
			var grInstRow = dsGroupInstances.FindRowByValue("NAME", name);
			
			if (grInstRow == null)
			{
				grInfo.Data = SolTr.Translate("The index does not exist.");
				if (ctrl != null)
				{
					ctrl.Enabled = false;
					return;
				}
			}
			else
			{
				int rowIdx = ArrayExtensions.IndexOfObject(dsGroupInstances.Rows, grInstRow);
				
				AlfaValue lastUpd = dsGroupInstances.GetValue(rowIdx, "LAST_UPDATE");
				
				grInfo.Data = string.Format(SolTr.Translate("Last Index Update {0}"), lastUpd.ToString());
			}
		}
		
		/// <summary>
		/// Class entry defaults only fill values that are still undefined; a Fuzziness of
		/// Int32.MinValue in the definition means no default.
		/// </summary>
		protected void SetDefaultFullTextValues(IAlfaView aView)
		{
			if (classEntry == null)
				return;
			
			if (classEntry.FullTextSearchDef.SearchGroup != "")
			{
				AlfaValue value = Cntx.GetValue(aView.ContextReference, "SearchGroup");
				
				if (value == null || !value.Defined())
				{
					Cntx.PutValue(aView.ContextReference, "SearchGroup", classEntry.FullTextSearchDef.SearchGroup);
				}
			}
			
			if (classEntry.FullTextSearchDef.Fuzziness != Int32.MinValue)
			{
				AlfaValue value = Cntx.GetValue(aView.ContextReference, "Fuzziness");
				
				if (value == null || !value.Defined())
				{
					Cntx.PutValue(aView.ContextReference, "Fuzziness", classEntry.FullTextSearchDef.Fuzziness);
				}
			}
		}

		/// <summary>
		/// Merges the user's recent objects of this class with the clipboard objects into one
		/// dataset, grouped under bold header rows when both parts have rows.
		/// </summary>
		protected virtual void OnGetMyObjectsDataSet(AlfaPresentationDataSet anObject)
		{
			if (dsDef == null)
				return;
			
			AlfaStrArray showProps = new AlfaStrArray(dsDef.ShowProperties, ',');
			String clProps = "";
			
			// Only the part before the first ':' of each show property goes into the column list.
			for (int i = 0; i < showProps.Count; ++i)
			{
				AlfaStrArray tmp = new AlfaStrArray(showProps[i], ':');
				
				if (clProps != "")
					clProps += ",";
				
				clProps += tmp[0];
			}
			
			string configSql = ObjectSelectorDef.GetShowProperties(clProps, dsDef.SortProperties);
			
			// The user name is escaped with GetSqlString and written as an N'' literal.
			string recentSql = "SELECT * FROM ALFA_RECENTOBJECTS WHERE USER_NAME = N'" + AlfaSql.GetSqlString(Cntx.GetCurrentUserName()) + "' AND CLASSID = " + Cntx.GetClassId(className);
			
			var idDs = Cntx.ModelSource.GetDataSetSql(recentSql);
			
			AlfaRefArray refs = new AlfaRefArray(200);
			
			for (int i = 0; i < idDs.Count; ++i)
			{
				int clId = idDs.GetInt(i, "CLASSID");
				int instId = idDs.GetInt(i, "INSTID");
				
				refs.Add(new AlfaReference(clId, instId));
			}
			
			Font fnt = null;
			int cnt = 0;
			var recDs = Cntx.GetDataSet(refs, configSql, dsDef.SortProperties);
			
			refs = new AlfaRefArray(Cntx.ModelSource.Solution.ObjectClipboard);
			refs.RemoveIfClass(Cntx.GetClassId(className), false);
			
			var clipDs = Cntx.GetDataSet(refs, configSql, dsDef.SortProperties);
			// Header rows are added only when both the recent and clipboard lists have rows.
			bool bMulti = (!AlfaDataSet.IsNullOrEmpty(clipDs) && clipDs.Count > 0) && (!AlfaDataSet.IsNullOrEmpty(recDs) && recDs.Count > 0);
			
			if (!AlfaDataSet.IsNullOrEmpty(recDs))
			{
				cnt += recDs.Count;

				if (bMulti)
				{
					fnt = recDs.GetFont(Cntx.ModelSource.GuiScheme.DSFont.Name, Cntx.ModelSource.GuiScheme.DSFont.Size, FontStyle.Bold);
					// The header goes to index 0, so the copy loop starts at 1 to make all
					// original rows its children.
					AlfaDataSetRow mr = recDs.InsertRow(0);
					mr.RowInfo = new AlfaDataSetRowInfo(fnt);
				
					for (int i = 1; i < recDs.Count; ++i)
					{
						mr.AddRow(recDs[i]);
					}
				
					mr.IsExpanded = true;
				
					// The label goes into the first string column and spans to the last column,
					// e.g. five columns with the first string at index 1 give ColSpan 4.
					for (int i = 0; i < recDs.ValueTypes.Length; ++i)
					{
						if (recDs.ValueTypes[i] == AlfaValueType.String || recDs.ValueTypes[i] == AlfaValueType.String)
						{
							mr[i].Set(SolTr.Translate("Recent"));
							AlfaDataSetCellInfo ci = mr.CreateCellInfo(i);
						
							ci.ColSpan = recDs.ValueTypes.Length - i;
						
							break;
						}
					}
				}
			}
			
			if (!AlfaDataSet.IsNullOrEmpty(clipDs))
			{
				cnt += clipDs.Count;

				if (bMulti)
				{
					fnt = clipDs.GetFont(Cntx.ModelSource.GuiScheme.DSFont.Name, Cntx.ModelSource.GuiScheme.DSFont.Size, FontStyle.Bold);
					AlfaDataSetRow mr = clipDs.InsertRow(0);
					mr.RowInfo = new AlfaDataSetRowInfo(fnt);

					for (int i = 1; i < clipDs.Count; ++i)
					{
						mr.AddRow(clipDs[i]);
					}

					mr.IsExpanded = true;
				
					for (int i = 0; i < clipDs.ValueTypes.Length; ++i)
					{
						if (clipDs.ValueTypes[i] == AlfaValueType.String || clipDs.ValueTypes[i] == AlfaValueType.String)
						{
							mr[i].Set(SolTr.Translate("Clipboard"));
							AlfaDataSetCellInfo ci = mr.CreateCellInfo(i);
						
							ci.ColSpan = clipDs.ValueTypes.Length - i;
							break;
						}
					}
				}
			}
			
			AlfaDataSet ds = null;
			
			if (!AlfaDataSet.IsNullOrEmpty(recDs))
				ds = recDs;
			
			// Recent rows come first and clipboard rows are appended after them; either part alone
			// is used as is.
			if (!AlfaDataSet.IsNullOrEmpty(clipDs))
			{
				if (ds == null)
					ds = clipDs;
				else
				{
					ds.AddDataSet(clipDs, false);
					ds.MoveDisposableFonts(clipDs);
				}
			}
			
			if (ds != null)
			{
				ds.Info = new AlfaDataSetInfo();
				
				ds.IsTree = true;
				ds.Info.TreeLevel = 2;
				
				// Each show property reads as "name:caption:width"; the caption defaults to the
				// name and the width to 50 when missing or not a number, e.g. "Name:Title:30"
				// gives "Title" and 30, "Name:Title:x" gives width 50.
				for (int i = 0; i < showProps.Count; ++i)
				{
					AlfaStrArray tmp = new AlfaStrArray(showProps[i], ':');
					string name = tmp[0];
					
					if (tmp.Count > 1)
						name = tmp[1];

					int width = 50;
					if (tmp.Count > 2)
					{
						try
						{
							width = int.Parse(tmp[2]);
						}
						catch
						{
						}
					}
					
					
               ds.Info.CreateColInfo(AlfaCore.Tr.TranslateMM(name), i, width, true);
				}
			}

			anObject.DataSet = ds;
			anObject.MultiSelect = selInfo.MultiSelect;
			anObject.CaptionBarType = CaptionBarType.Info;
			// cnt was summed before the header rows were inserted, so headers are not counted as
			// found objects.
			anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), cnt);
		}
	}
	#endregion StandardObjectSelector
}
