using System;
using System.Data;
using System.Collections;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using QuanoLix;

using AlfaCore;

using PrideRen;
using QuanoLix.Cryptography;

namespace ITPlanSolution
{
	// SRCH_Simple_ViewHandler
	//
	[AlfaClass("ViewHandler")]
	public class SRCH_Simple_ViewHandler: AlfaExecutable
	{
		protected AlfaInstance cntxInst;
		protected AlfaView view;

		protected AlfaInstance configInst;

		protected SolutionSearchManager settingMngr;
		
		// Name of the selected class
		protected AlfaStrArray classNames = new AlfaStrArray();
		// Translated names
		protected AlfaStrArray trClassNames = new AlfaStrArray();
		// Selected class
		protected string curClass = "";
		// Selected stereotype
		protected string curStereotype = "";

		// Selector hash used by get sensitive property captions
		protected Hashtable selectorHash = new Hashtable();

		// Maximum number of records that can be fetched
		protected int iMaxRecCount = 300;

		// Initialization required for the presentation object
		protected bool bInit = true;

		// Results
		protected AlfaPropertyArray searchProps = new AlfaPropertyArray();

		//----------------------------------------------------------------------------
		// OnEnterView
		//----------------------------------------------------------------------------
		//
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try
			{
				settingMngr = new SolutionSearchManager(Cntx);
				view = (AlfaView)aView;
				// Get the context object
				cntxInst = Cntx.GetInstance(aView.ContextReference);
				// Create list of class names
				for (int i = 0; i < Cntx.ModelSource.Classes.Count; i++)
				{
					AlfaClass aClass = Cntx.ModelSource.Classes[i];
					if (aClass.Stereotypes.Count > 0)
					{
						// Iterate stereptypes
						for (int j = 0; j < aClass.Stereotypes.Count; j++)
						{
							// Classes with stereotypes are listed only as "Class:Stereotype"
							// entries, never by the bare class name, so exclusion and
							// searchability are checked per stereotype.
							string classAndStereo = aClass.Name + ":" + aClass.Stereotypes[j].Name;

							if (!Cntx.ModelSource.Solution.IsClassExcluded(classAndStereo)
								&& Cntx.ModelSource.Solution.IsClassSearchable(classAndStereo))
							{
								classNames.Add(classAndStereo);
							}
						}
					}
					else
					{
						if (!Cntx.ModelSource.Solution.IsClassExcluded(aClass.Name)
							&& Cntx.ModelSource.Solution.IsClassSearchable(aClass.Name))
						{
							classNames.Add(aClass.Name);
						}
					}
				}
				// Context arguments replace the model-derived list entirely, so classes named
				// there are not filtered by exclusion or searchability.
				if (aView.ContextArgs != "")
				{
					classNames.Clear();
					// Use the comma separated class names to replace the list
					classNames.Set(aView.ContextArgs, ',');
					string cls = Cntx.GetStrValue(cntxInst, "ClassName");
					// Keeps ClassName within the supplied list; an empty argument list leaves
					// classNames empty and indexing the first entry throws into the error state.
					if (!classNames.Contains(cls))
					{
						cntxInst.PutValue("ClassName", classNames[0]);
					}
				}
				trClassNames = CommonUtil.GetClassTrCaptions(Cntx, classNames);
				curClass = Cntx.GetStrValue(cntxInst, "ClassName");
				// A stored class that is no longer offered is cleared, so later handlers see ""
				// and return without querying.
				if (classNames.IndexOf(curClass) == -1)
				{
					cntxInst.ClearValue("ClassName");
					curClass = "";
				}
				else
				{
					// Saved settings are restored only for a class that is still offered.
					settingMngr.RestoreClassSearchSettings(cntxInst, "Name,SearchString,SearchProperties");
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}

			
		//----------------------------------------------------------------------------
		// OnGetControlData
		//----------------------------------------------------------------------------
		//
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public virtual void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// The list is rebuilt from classNames on every data request, so the selection has
				// to be reapplied here.
				aCtrl.DataSet = CommonUtil.CreateClassTrCaptionsDataSet(Cntx, classNames);
				if (curClass != "")
				{
					aCtrl.DataSet.Select(curClass, true);
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}					


		//----------------------------------------------------------------------------
		// OnGetControlData
		//----------------------------------------------------------------------------
		//
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public virtual void OnGetSearchPattern(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.Data = Cntx.GetStrValue(cntxInst, "SearchString");
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}

		//----------------------------------------------------------------------------
		// CreateSearchAttributesText
		//----------------------------------------------------------------------------
		//
		private void CreateSearchAttributesText(IAlfaView aView)
		{
			IAlfaControl ctrl = aView.FindControl("staticSearchAttributes");
			if (ctrl == null) return;
			
			// Reads the dataset held by the search property list control, not the searchProps
			// field of this class.
			AlfaDataSet searchProps = aView.GetControlDataSet("cmbSearchProps");
			if (AlfaDataSet.IsNullOrEmpty(searchProps)) 
			{
				ctrl.Data = SolTr.Translate("No search criteria has been defined.");
				return;
			}
			
			string strText = SolTr.Translate("You have searched in: ");
            int cnt = 0;
			for (int i = 0; i < searchProps.Count; i++)
			{
                if (searchProps[i].IsSelected)
                {
                    // The separator is added only when a caption follows an earlier one.
					AlfaStrValue selPropName = (AlfaStrValue)searchProps.GetValue(i, "Name");
					if (selPropName.Defined() && selPropName.TranslationDefined()) 
					{
						if (cnt > 0) { strText += ", "; }
						strText += selPropName.TranslatedDatum.ToString();
                        cnt++;
                    }
                    // The count is checked after appending, so at most four captions are shown
                    // before "...".
                    if (cnt > 3)
                    {
                        strText += "...";
                        break;
                    }
				}
			}
			ctrl.Data = strText;
		}

		//----------------------------------------------------------------------------
		// OnSearch
		//----------------------------------------------------------------------------
		//
		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public virtual void OnSearch(AlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Save current settings
				settingMngr.SaveClassSearchSettings(cntxInst, curClass, "Name,SearchString,SearchProperties");
				CreateSearchAttributesText(aView);
				// Update context instance
				aView.UpdateContextInstance();
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		//----------------------------------------------------------------------------
		// GetSearchProperties
		//----------------------------------------------------------------------------
		//
		// Description:
		//	Select properties for listing
		//
		protected void GetSearchProperties(IAlfaView aView)
		{
			// Cleared first, so any early return leaves the list empty, and the caller then clears
			// SearchProperties.
			searchProps.Clear();
			string className = Cntx.GetStrValue(cntxInst, "ClassName");
			if (className == "") return;
			
			// Selector class definition
			SelectorClassDef selectorClassDef = GetSelectorClassDef(className);
			if (selectorClassDef == null) return;
						
			// First check for stereotype
			string stereoName = "";
			// Class name without stereotype
			string realClassName = AlfaClass.ParseClassName(className, ref stereoName);
			// Class object
			AlfaClass aClass = Cntx.ModelSource.FindClassByName(realClassName);
			if (aClass == null) { return; }

			// The selector's search properties come first; public and protected scalar names are
			// added after them, with Adjoin used for the merge.
			AlfaStrArray visProps = new AlfaStrArray(selectorClassDef.SearchProperties, ',');
			visProps.Adjoin(aClass.PublicProtectedScalarPropertyNames);
			// Exclude excluded properties
			AlfaStrArray excludedProps = Cntx.ModelSource.Solution.GetClassExcludedProperties(className);
			// Exclusions are applied for both the "Class:Stereotype" name and the bare class name,
			// so a property excluded at either level is dropped.
			visProps = visProps.Difference(excludedProps);

			excludedProps = Cntx.ModelSource.Solution.GetClassExcludedProperties(realClassName);
			visProps = visProps.Difference(excludedProps);
			
			for (int i = 0; i < visProps.Count; i++)
			{
				AlfaProperty aProperty = aClass.GetProperty(visProps[i]);
				if ((aProperty != null) 
					&& aProperty.IsSortable
					&& !aProperty.IsPrivate
					&& aProperty.Searchable)					
				{
					searchProps.Add(aProperty);
				}
			}
			// Sorted so the list order does not depend on the order of the selector definition.
			searchProps.Sort();
		}

			
		//----------------------------------------------------------------------------
		// OnGetSearchProperties
		//----------------------------------------------------------------------------
		//
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public virtual void OnGetSearchProperties(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				GetSearchProperties(aView);
				if (searchProps.Count == 0) 
				{
					cntxInst.ClearValue("SearchProperties");
					return;
				}
				string className = Cntx.GetStrValue(cntxInst, "ClassName");
				
				var aDataSet = Cntx.CreateDataSet();
				aDataSet.AddColumn("Name", AlfaValueType.String);

				for (int i = 0; i < searchProps.Count; i++)
				{
					AlfaProperty aProperty = searchProps[i];
					AlfaStrValue strValue = new AlfaStrValue(aProperty.Name, Cntx.GetPropertyCaption(className, aProperty));
					
					aDataSet.AddEmptyRow();
					aDataSet[aDataSet.Count - 1][0].Set(strValue);
				}
				
				AlfaStrArray selectedProperties = Cntx.GetStrArrayValue(cntxInst, "SearchProperties");
				// With no stored selection, the default selects every property that is not public;
				// if all are public, SearchProperties stays empty.
				if (selectedProperties.Count == 0) 
				{
					if (aDataSet.Count > 0) 
					{
						AlfaStrArray selProps = new AlfaStrArray();
						for (int i = 0; i < searchProps.Count; i++)
						{
							// Select the properties that does not have Visibility==Public set explicitly in the instance
							// The private and protected ones are selected 
							if (!searchProps[i].IsPublic) 
							{
								selProps.Add(searchProps[i].Name);
								aDataSet.Select(searchProps[i].Name, true);
							}
						}
						if (selProps.Count != 0) 
						{
							cntxInst.PutValue("SearchProperties", selProps);
						}
					}
				}
				else 
				{
					// The available property set may have changed (p.e. the user has changed group) 
					// Thus the selected set has to be synchronized against the available ones
					for (int i = selectedProperties.Count - 1; i >= 0; i--)
					{
						if (searchProps.Find(selectedProperties[i]) == null) 
						{
							selectedProperties.RemoveAt(i);
						}
						else 
						{
							// It has to be selected
							aDataSet.Select(selectedProperties[i], true);
						}
					}
					// Written back so the pruned selection is what OnSearch saves and GetSimpleSql
					// queries.
					cntxInst.PutValue("SearchProperties", selectedProperties);
				}
				// Explicitly sort the dataset (The OEditList currently relies on this behavior)
				aDataSet.SortColumns.Set(aDataSet.Columns);
				aDataSet.Sort();
				
				aCtrl.DataSet = aDataSet;

				CreateSearchAttributesText(aView);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}				

		//----------------------------------------------------------------------------
		// OnGetSimpleDataSet
		//----------------------------------------------------------------------------
		//
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public virtual void OnGetSimpleDataSet(AlfaPresentationDataSet anObject)
		{
			try
			{
				// If required, initialize the presentation objects
				if (bInit)
				{
					InitPresentationObject(Cntx, anObject, classNames);
					bInit = false;
				}
				// Cleared before any early return, so an unset class or a missing selector or
				// class shows an empty list rather than old rows.
				anObject.DataSet = null;
				curClass = Cntx.GetStrValue(cntxInst, "ClassName");
				curStereotype = "";
				if (curClass == "") return;

				string realClassName = AlfaClass.ParseClassName(curClass, ref curStereotype);
				SelectorClassDef selectorClassDef = GetSelectorClassDef(curClass);
				if (selectorClassDef == null) return;

				AlfaClass aClass = Cntx.ModelSource.FindClassByName(realClassName);
				if (aClass == null) return;

				// Get the properties to be used in the query
				AlfaStrArray showProps = new AlfaStrArray(Cntx.GetStrArrayValue(cntxInst, "SearchProperties"));
				
				// If there is a custom data set definition, use that instead
				int fixedColCount = 0;
				// A configured column list for the class replaces the search properties as the
				// display and sort columns.
				if (anObject.IsConfigurable)
				{
					ObjectDataSetDef objectDataSetDef = ReadObjectDataSetDefinition(anObject);
					AlfaClassEntry entry = objectDataSetDef.Entries.Find(realClassName);
					if ((entry != null)	&& (entry.ShowProps != ""))
					{
						showProps = new AlfaStrArray(entry.ShowProps, ',');
					}
					fixedColCount = objectDataSetDef.NumberOfFixedColumns;
				}

				// Create query
				AlfaSql sql = GetSimpleSql(anObject, selectorClassDef, showProps.ToCommaString());

				// Limits the query to the current user's mandates.
				sql.Mandates = Cntx.UserMandateMask;

				CommonUtil.UpdateSolutionQuery(Cntx, sql);
				// Load the data set
				AlfaDataSet dataSet = Cntx.GetDataSet(sql);

				// Translate stereotype column if any
				CommonUtil.TranslateStereotype(Cntx, dataSet, "Stereotype");
				// Remove hidden columns
				dataSet.RemoveColumn("LevelIDNum");

				dataSet.Info = new AlfaDataSetInfo();
				// Row numbers appear only when the view is hosted in a presentation pane.
				dataSet.Info.ShowRowNumbers = (anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded);
				dataSet.Info.FixedColCount = fixedColCount;
				//Set up column widths
				for (int i = 0; i < dataSet.Columns.Count; i++)
				{
					// Use a known default width initially if no other is defined 
					int width = AlfaDataSet.GetDataSetColDefaultWidth(aClass, dataSet.Columns[i]);
					string propCaption = CommonUtil.GetPropTrCaption(Cntx, aClass, dataSet.Columns[i]);
					dataSet.Info.CreateColInfo(propCaption, i, width, true);
				}

				
				// Sorting by the shown properties after loading gives a stable order whatever the
				// query returned.
				dataSet.SortColumns.Set(showProps);
				dataSet.Sort();

				anObject.DataSet = dataSet;
				anObject.MultiSelect = true;

				anObject.CaptionBarString = string.Format(SolTr.Translate("Found: {0}"), dataSet.Count.ToString());
				// A count equal to the limit means the result may be cut off; for example, with a
				// limit of 300 and 300 rows the warning says the first 300 are shown. An empty
				// result never warns.
				if ((dataSet.Count > 0) && (dataSet.Count == sql.MaxRecCount))
				{
					anObject.CaptionBarType = CaptionBarType.Warning;
					anObject.CaptionBarString += " " + string.Format(SolTr.Translate("The first {0} results are displayed."), sql.MaxRecCount);
				}

				// Runtime settings are dropped while the view is still being built.
				if (anObject.View.BuildState == AlfaViewBuildState.Initial)
				{
					anObject.RunTimeSettings.Clear();
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
				anObject.CaptionBarString = ex.Message;
			}
		}					

		//----------------------------------------------------------------------------
		// GetSimpleSql
		//----------------------------------------------------------------------------
		//
		protected virtual AlfaSql GetSimpleSql(AlfaPresentationObject anObject, SelectorClassDef aSelectorClassDef, string aShowProps)
		{
			// The class comes from the selector's class name, which can differ from the selected
			// one; a null result fails at the first property lookup.
			AlfaClass aClass = Cntx.ModelSource.FindClassByName(aSelectorClassDef.ClassName);
			AlfaSql sql = null;
			
			string mandateClause = "";
			if (aSelectorClassDef.DataSetSql != "")
			{
				// Create parameters for the mandate clause
				ObjectDataSetDef criteriaDef = new ObjectDataSetDef(Cntx);
				AlfaReference baseRef = Cntx.GetRefValue(cntxInst, "BASE");
				// The selector's dataset SQL is parameterised with the BASE reference and the
				// context reference, then joined to the search filter.
				mandateClause = AlfaSql.GetParametrizedSql(Cntx, aSelectorClassDef.DataSetSql, baseRef, cntxInst.Reference);
			}

			string filter = Cntx.GetStrValue(cntxInst, "SearchString");
			filter = filter.Trim();

			AlfaStrArray showPropsFilterd = new AlfaStrArray(aShowProps, ',');

			// Walks backwards for RemoveAt; only persistent, non-static, non-reference, sortable
			// properties go into the second query argument, while the first gets the full list.
			for (int i = showPropsFilterd.Count - 1; i >= 0; i--)
			{
				AlfaProperty aProperty = aClass.GetProperty(showPropsFilterd[i]);
				if ((aProperty == null) || !aProperty.IsPersistent || aProperty.IsStatic || aProperty.IsReference() || !aProperty.IsSortable)
				{
					showPropsFilterd.RemoveAt(i);
				}
			}

			sql = new AlfaSql(aSelectorClassDef.ClassName, aShowProps, showPropsFilterd.ToCommaString());

			// Search for pseudo where clause
			if (filter != "")
			{
				AlfaStrArray searchProps = Cntx.GetStrArrayValue(cntxInst, "SearchProperties");
				// The search text is split on " AND " with that exact case and spacing; each part
				// must match at least one selected property.
				AlfaStrArray searchItems = new AlfaStrArray(filter, " AND ");
				// Go through the parts and add "AND" keyword wherever needed
				// like: (stg AND stg).
				// Individual elements are processed in where OP is added
				// like ((A OP A) AND (A OP A))
				// This code does not check the possible user action (... AND (... OR ...))
				string globalWhere = "";
				int globalWhereCount = 0;
				for (int i = 0; i < searchItems.Count; i++)
				{
					string searchItem = searchItems[i].Trim();
					string singleWhere = "";
					int singleWhereCount = 0;
					// Create OP for properties
					for (int j = 0; j < searchProps.Count; j++)
					{
						// Auto wildcards apply only when the user typed no '*'. The wrap is done
						// per property on a copy of the term; "abc" becomes "*abc*".
						string propItem = searchItem;
						if (Cntx.ModelSource.SearchManager.AutoWildCard && searchItem.IndexOf('*') == -1)
						{
							AlfaProperty aProperty = aClass.GetProperty(searchProps[j]);
							if (aProperty != null)
							{
								if ((aProperty.Type == AlfaValueType.String)	|| (aProperty.Type == AlfaValueType.String))
								{
									propItem = "*" + searchItem + "*";
								}
							}
						}
						// properties name, relation, and value searched for
						string singleItem = SqlUtil.CreateSearchItem(aClass, searchProps[j], propItem);
						// Properties for which no condition is built are skipped and not counted.
						if (singleItem != "")
						{
							singleWhere += singleItem;
							singleWhereCount++;
						}
					}
					// if there are more items, add OR key word
					if (singleWhereCount > 1)
					{
						// Several property conditions for one term become a prefix OR group; for
						// example, two properties give "(OR c1 c2) ".
						singleWhere = "(OR " + singleWhere + ") ";
					}
					// in one searchItem the properties may be connected by OR keyword
					// these where clauses are individually connected by AND keyword
					if (singleWhere != "")
					{
						globalWhere += singleWhere;
						globalWhereCount++;
					}
				}
				// if there are more then one where clauses connect them with AND keyword
				if (globalWhereCount > 1)
				{
					// Term groups are joined in prefix form only when there is more than one; a
					// single group is used as it is.
					globalWhere = "(AND " + globalWhere + ")";
				}
				sql.Where = globalWhere;
			}

			
			if (mandateClause != "")
			{
				// Mandates are always AND clauses so there is no problem in changing them synchronously
				if (sql.Where != "")
				{
					// Mandate conditions are ANDed with the search filter in the same prefix form.
					sql.Where = "(AND " + sql.Where + mandateClause + ")";
				}
				else
				{
					sql.Where = mandateClause;
				}
			}
			

			// Handle the stereotype
			if (curStereotype != "")
			{
				// Single quotes are doubled because the stereotype goes into a quoted string
				// literal.
				string stereotype = curStereotype.Replace("'", "''");
				if (sql.Where != "")
				{
					// The mandate clause is appended again here, after it was already folded into
					// sql.Where above.
					sql.Where = "(AND Stereotype = '" + stereotype + "' " + sql.Where + mandateClause + ")";
				}
				else
				{
					sql.Where = "Stereotype = '" + stereotype + "' ";
				}
			}
			
			// Restrict records
			if (anObject.View.ViewDef.Name == "SRCH_SimpleSearch")
			{
				// The limit applies only to the search view; it comes from the most recently read
				// selector, or 300 before any selector has been read.
				sql.MaxRecCount = iMaxRecCount;
			}
				
			return sql;
		}

		
		//----------------------------------------------------------------------------
		// GetExplorerNodes
		//----------------------------------------------------------------------------
		//
		[AlfaMethod("ViewHandler", "OnGetExplorerNodes")]
		public virtual void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode) 
		{
			try
			{
				InitPresentationObject(Cntx, ((AlfaExplorer)anExplorer).PresentationObject, classNames);
				curClass = Cntx.GetStrValue(cntxInst, "ClassName");
				if (curClass == "") return;

				string realClassName = AlfaClass.ParseClassName(curClass, ref curStereotype);
				SelectorClassDef selectorClassDef = GetSelectorClassDef(curClass);
				// Without explorer definitions no tree is built.
				if ((selectorClassDef == null) || selectorClassDef.ExplorerDefs.Count == 0) return;


				// Explorer level is 0 if the selected item is null, else the selected node's level
				if (aNode.Level == 0)
				{
					for (int i = 0; i < selectorClassDef.ExplorerDefs.Count; i++)
					{
						ExplorerBaseDef baseExplorerDef = (ExplorerBaseDef)selectorClassDef.ExplorerDefs[i];
						// An explorer whose base classes include an excluded class gets no root.
						if (!Cntx.ModelSource.Solution.IsAnyClassExcluded(baseExplorerDef.BaseClasses))
						{
							// Create the root node
							AlfaRefImage aRoot = new AlfaRefImage(new AlfaReference(1, i + 1, 0), baseExplorerDef.TranslatedName);
							IAlfaExplNode aRootNode = aNode.CreateNode(aRoot);
							aRootNode.Picture = "Explorer"; 
							// Use the explorer description directly as tag
							aRootNode.Tag = baseExplorerDef;
						}
					}
				}
				else
				{
					ExplorerBaseDef explorerDef = GetExplorerDef(aNode);
					if (explorerDef == null) return;
					if (explorerDef is GroupExplorerDef)
					{
						ExplorerManager.GetExplorerNodes(Cntx, anExplorer, aNode, cntxInst.Reference, (GroupExplorerDef)explorerDef, view.SelectorInfo.SqlParams, 1);
					}
					else
					{
						ExplorerManager.GetExplorerNodes(Cntx, anExplorer, aNode, cntxInst.Reference, (ExplorerDef)explorerDef, view.SelectorInfo.SqlParams, 1);
					}

					AlfaClass aClass = Cntx.FindClassByName(realClassName);
					if (aClass != null) 
					{
						// For a stereotyped class, nodes of that class with another stereotype are
						// removed, only at the top level; nodes of other classes are left as they
						// are.
						if ((curStereotype != "") && (aNode.Parent == null))
						{
							PrideRen.AlfaExplNode explNode = (PrideRen.AlfaExplNode)aNode;
							int curClassId = aClass.Id;
							int curStereoIdx = aClass.GetStereotypeIndex(curStereotype);
							// Remove unwanted nodes
							for (int i = explNode.Nodes.Count - 1; i >= 0; i--)
							{
								int nodeClassId = explNode.Nodes[i].Reference.ClassId;
								int nodeStero = explNode.Nodes[i].Stereotype;
								if (nodeClassId == curClassId)
								{
									if (nodeStero != curStereoIdx)
									{
										explNode.Nodes.RemoveAt(i);
									}
								}
							}	
						}
					}
				}
			}
			catch (Exception ex)
			{
				anExplorer.ErrorState.Set(ex);
			}
		}

		
		//----------------------------------------------------------------------------
		// GetExplorerDef
		//----------------------------------------------------------------------------
		//
		private ExplorerBaseDef GetExplorerDef(IAlfaExplNode aNode)
		{
			// Explorer nodes could be grouped into sub-folders
			// Find upwards the first tag being an ExplorerBaseDef object that behind the scenes
			// is either an ExplorerDef or a GroupExplorerDef
			while (aNode != null)
			{
				// The tag nearest to the node wins, so nested folders use the definition of the
				// root above them.
				if (aNode.Tag is ExplorerBaseDef)
				{
					return (ExplorerBaseDef)aNode.Tag;
				}
				aNode = aNode.Parent;
			}
			return null;
		}

		//----------------------------------------------------------------------------
		// OnExecuteAction
		//----------------------------------------------------------------------------
		//
		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public virtual void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch(anInfo.Name)
				{
					case "Configure": 
						// Configuration needs a selected class, since PrepareReorderColumns stores
						// it as CONF_CLASSES.
						if (curClass == "") return; 
                        if (!anObject.IsConfigurable)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The object cannot be configured."));
                        }
                        PrepareReorderColumns(anObject, anObject.Globals, anInfo);
						// Sets again the instance, next operation and view that
						// PrepareReorderColumns already set.
						anInfo.Instance = configInst;
						// Configurate the configuration attributes first
						anInfo.NextOperation = ButtonOperation.PageNext;
						// Use our custom view				
                        anInfo.View = "PO_Configurator_Editor";
						break;

                    case "StructureColumns":
                        if (curClass == "")
                        {
                            return;
                        }
                        if (!anObject.IsConfigurable)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The object cannot be configured."));
                        }
                        PrepareReorderColumns(anObject, anObject.Globals, anInfo);
                        anObject.Globals["ObjConfInst"] = configInst;
                        anObject.Globals["StructureOperation"] = "PresentationObject";
                        anInfo.Instance = configInst;
                        anInfo.NextOperation = ButtonOperation.Design_POSettings;
                        break;

                    case "DsReorderCols":
                        if (!string.IsNullOrEmpty(curClass) && anObject.IsConfigurable)
                        {
                            // A throwaway globals object is used so reordering does not change the
                            // object's own globals.
                            AlfaGlobalVars globals = new AlfaGlobalVars("dummy");
                            PrepareReorderColumns(anObject, globals, anInfo);
                            AlfaSolutionPresentationObject.ReorderCols(Cntx, configInst.Reference, globals, anInfo);
                        }
                        break;

                    case "ArchiveObject":
                        AlfaArchiveManager mgr = new AlfaArchiveManager(Cntx.ModelSource);
                        // Archives whichever reference the action supplies; hiding the button for
                        // non-admins is the only check shown.
                        mgr.ArchiveInstance(anInfo.Reference, true);
                        break;
                    default:
                        break;
                }
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
				anObject.CaptionBarString = ex.Message;
			}
		}

        /// <summary>
        /// sets config instance for structure columns command and for reordering columns, defines Globals for reordering columns
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="globals"></param>
        /// <param name="anInfo"></param>
        private void PrepareReorderColumns(AlfaPresentationObject anObject, AlfaGlobalVars globals, AlfaActionInfo anInfo) 
        {
            if (configInst == null)
            {
                // The configuration instance is created once and reused; only CONF_CLASSES changes
                // when the class changes.
                configInst = Cntx.CreateTmpInstance("CntxObjUsrConf");
                configInst.PutValue("USERNAME", Cntx.ModelSource.User.Name);
                configInst.PutValue("OBJECTNAME", anObject.Name);
            }
            configInst.PutValue("CONF_CLASSES", curClass);
            anInfo.Instance = configInst;
            anInfo.NextOperation = ButtonOperation.PageNext;
            // Use our custom view				
            anInfo.View = "PO_Configurator_Editor";

            // Reference properties are offered only in the reporting view, as
            // ReadObjectDataSetDefinition does.
            if (anObject.View.ViewDef.Name == "SRCH_SimpleReporting")
            {
                globals["IgnoreRefProperties"] = "false";
            }
            else
            { 
                globals["IgnoreRefProperties"] = "true";
            }

            globals["UserSpecific"] = "true";
        }

        //----------------------------------------------------------------------------
        // InitPresentationObject
        //----------------------------------------------------------------------------
        //
        protected virtual void InitPresentationObject(IAlfaContext aCntx, AlfaPresentationObject anObject, AlfaStrArray aClassNames) 
		{
			AlfaPresentationDef psDef = anObject.ObjectDef;
			// The definition is copied before its items are cleared, so the shared definition is
			// left unchanged.
			AlfaPresentationDef newPsDef = Cntx.ModelSource.ViewManager.CopyPresentationDef(psDef);
			
			newPsDef.Items.Clear();
			anObject.ObjectDef = newPsDef;
			for(int i = 0; i < aClassNames.Count; i++)
			{
				// Uses the full "Class:Stereotype" name for exclusion and settings but adds an
				// item for the bare class, so stereotypes of one class share an item type.
				if (Cntx.ModelSource.Solution.IsClassExcluded(aClassNames[i])) continue;
				String stero = "";
				String baseClass = AlfaClass.ParseClassName(aClassNames[i], ref stero);
				if (Cntx.ModelSource.FindClassByName(baseClass) == null) {continue;}
				if (aCntx.ModelSource.Solution.GetClassSettings(aClassNames[i], false) == null)
				{
					continue;
				}
				
				AlfaPresentationItemDef presItemDef = new AlfaPresentationItemDef(baseClass);
				newPsDef.Items.Add(presItemDef);

                presItemDef.CanNavigate = true;
			}
		
			// Checking whether admin is viewing the site (so the user can archive objects)
			AlfaButton btnArchive = anObject.FindButtonByName("ArchiveObject");
			if (btnArchive != null)
			{
				// The archive button is hidden unless the profile name is exactly "Admin"; it is
				// never shown again within this instance.
				if (Cntx.GetCurrentUserProfileName() != "Admin")
				{
					btnArchive.Visible = false;
				}
			}				
			
		}

		//----------------------------------------------------------------------------
		// GetShowProperties
		//----------------------------------------------------------------------------
		//
		private string GetShowProperties(string aShowProps, string aSortProps)
		{
			AlfaStrArray strArr = new AlfaStrArray(aShowProps, ',');
			AlfaStrArray sortPropsArr = new AlfaStrArray(aSortProps, ',');
			for (int i = 0; i < sortPropsArr.Count; i++)
			{
				strArr.Adjoin(sortPropsArr[i]);
			}
			return strArr.ToCommaString();
		}

		//----------------------------------------------------------------------------
		// GetSelectorClassDef
		//----------------------------------------------------------------------------
		//
		// Description:
		// Returns a stored selector, or reads it from the cache, instantiating the hashtable if necessary
		// Throws exception if can't find an indicated selector
		//
		protected SelectorClassDef GetSelectorClassDef(string aClassName)
		{
			string stereoName = "";
			string realClassName = AlfaClass.ParseClassName(aClassName, ref stereoName);
			
			// Get selector name from solution settings
			AlfaClassSettings cs = Cntx.ModelSource.Solution.GetClassSettings(aClassName, false);
			// Settings for the stereotyped name win when they name a selector; otherwise those of
			// the bare class are used.
			if ((cs == null) || (cs.Selector == ""))
			{
				cs = Cntx.ModelSource.Solution.GetClassSettings(realClassName, false);
				if (cs == null) return null;
				if (cs.Selector == "") return null;
			}
			
			// Get selector definition from hashtable and return that instead
			ObjectSelectorDef selectorDef = (ObjectSelectorDef)selectorHash[cs.Selector];
			if (selectorDef != null)
			{
				iMaxRecCount = selectorDef.MaxRecCount;
				return selectorDef.GetClassDef(realClassName);
			}
			// Try to find the selector if not found in hash table
			// Selector property may have the form: NAME[:VERSION]
			AlfaXmlObject xmlObject = null;
			AlfaStrArray nameAndVersion = new AlfaStrArray(cs.Selector, ':');
			// For "NAME:VERSION" only the part after the colon is looked up.
			if (nameAndVersion.Count > 1)
			{
				xmlObject = Cntx.ModelSource.ViewManager.GetXmlObjectDef(nameAndVersion[1]);
			}
			else
			{
				xmlObject = Cntx.ModelSource.ViewManager.GetXmlObjectDef(nameAndVersion[0]);
			}
			if (xmlObject == null)
			{
				throw new AlfaSolutionException(String.Format(SolTr.Translate("Selector definition '{0}' has not been found."), cs.Selector));
			}
			// Parse selectors from solution settings object and add them into hash table
			selectorDef = new ObjectSelectorDef();
			selectorDef.ReadXml(xmlObject.XmlDef, Cntx.ModelSource);
			selectorHash.Add(cs.Selector, selectorDef);

			// Get maxRecCount from selector def
			iMaxRecCount = selectorDef.MaxRecCount;
			
			return selectorDef.GetClassDef(realClassName);
		}

		//----------------------------------------------------------------------------
		// ReadObjectDataSetDefinition
		//----------------------------------------------------------------------------
		//
		protected ObjectDataSetDef ReadObjectDataSetDefinition(AlfaPresentationDataSet anObject)
		{
			// Read the presentation object xml
			string xml = Cntx.ModelSource.ViewManager.GetPresentationObjectXmlDef(anObject.ObjectDef);
			ObjectDataSetDef dsDef = new ObjectDataSetDef(Cntx);
			if (anObject.View.ViewDef.Name == "SRCH_SimpleReporting")
			{
				dsDef.IgnoreRefProperties = false;				
			}
			if (anObject.View.ViewDef.Name == "SRCH_SimpleSearch")
			{
				dsDef.IgnoreRefProperties = true;				
			}
			dsDef.ReadXml(xml);
			// Only the user configuration read is guarded; errors while parsing the definition
			// itself still propagate.
			try
			{
				// User configuration is read only when a view scheme is active; otherwise the
				// plain definition is returned.
				if (Cntx.ModelSource.Solution.CurrentViewScheme != null)
				{
					return new AlfaDataSetConfigManager(Cntx).ReadUserConfiguration(dsDef, anObject.Name);
				}
			}
			catch
			{
				// Exceptions just make configurator unusable, ignore them now.
			}
			return dsDef;
		}
		
	}
}
