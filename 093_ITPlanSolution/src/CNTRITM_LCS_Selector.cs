/*
 * Fills a selector view's presentation controls in one of three ways: it runs a custom SQL query
 * taken from the control's XML, runs a full-text search in a configured search group, or builds
 * explorer trees from explorer definitions. OnEnterView has to run first, because it sets
 * classEntry. While classEntry is null the data and action handlers return early and the
 * explorer's stereotype filter is skipped. OnEnterView also redirects control sources for
 * stand-alone use and restores persisted column lists. Each data handler calls
 * InitPresentationObject before it reads the control's XML, and calls EnableButtons once results
 * are set.
 */
namespace ITPlanSolution {
	using System;

	using QuanoLix;
	using AlfaCore;
	using PrideRen;

	using ITPlan;

	[AlfaClass("ViewHandler")]
	public class CNTRITM_LCS_Selector : SqlReport_ViewHandler {
		/// <summary>
		/// Class entry chosen in OnEnterView and shared by the data, explorer and action handlers.
		/// Its MaxRecCount caps custom query results, and its ClassName drives result and
		/// stereotype filtering.
		/// </summary>
		protected AlfaSelectorClassEntry classEntry;

		public CNTRITM_LCS_Selector() {}

        /*
         * OnEnterView: Called by the architecture when a view containing this object is initialized
         * Parameters: 
         *      aView       the current view; the same object as 'this->View' (the presentation object's view attribute)
         * Returns: nothing
         * Side effects: varies by handler object
         * Called services: none
         * Exceptions: none expected
         *
         * Restores the persisted visible and reordered columns.
         */
        [AlfaMethod("ViewHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView) {
			try {
				// Without a selector definition, classEntry keeps its previous value, which is
				// null on a new handler, so the later handlers do nothing.
				if (aView.SelectorInfo.SelectorDef == null) {
					return;
				}

				string startClass = aView.SelectorInfo.StartClass;
				// If the start class has no entry, the first entry is used instead. For example,
				// StartClass "X" with entries [A, B] picks A, and A's class name replaces
				// startClass from here on.
				classEntry = aView.SelectorInfo.SelectorDef.ClassEntries.FindByClassName(startClass);
				if (classEntry == null && aView.SelectorInfo.SelectorDef.ClassEntries.Count > 0) {
					classEntry = aView.SelectorInfo.SelectorDef.ClassEntries[0];
					startClass = classEntry.ClassName;
				}

				// There is nothing to set up when there is neither a start class nor any class
				// entry.
				if (string.IsNullOrEmpty(startClass)) {
					return;
				}

				string tmpStr;

				// If this is a stand-alone selector - change the sources of the presentation controls to selector sources
				if(!((AlfaSelectorDef)aView.SelectorInfo.SelectorDef).IsSelector) {
					AlfaControlArray ctlArray = ((AlfaView)aView).GetAllControls();
					for (int i = 0; i < ctlArray.Count; i++) {
						AlfaControl ctl = ctlArray[i];
						// Only Presentation controls are redirected: the DataSet subtype to
						// SRCH_SimpleReporting and the ExplorerObject subtype to SRCH_Browse.
						// Every other subtype keeps its source.
						if(ctl.Type.Equals("Presentation")) { 
							if(ctl.SubType == "DataSet") {
								ctl.Source = "SRCH_SimpleReporting";
							}
							if(ctl.SubType == "ExplorerObject") {
								ctl.Source = "SRCH_Browse";
							}						
						}
					}
				} 

				// The config button is added only when the view's assembly class is exactly
				// ITPlanSolution.SqlReport_ViewHandler.
				if(((AlfaPresentationDef)aView.ViewDef).AssemblyClass.Equals("ITPlanSolution.SqlReport_ViewHandler")) {
					CreateConfigButton((AlfaView)aView);
				}

				// Column lists are persisted as '|'-separated context strings, so "NAME|OWNER"
				// yields two visible columns. An empty value keeps visibleColumns unchanged but
				// resets reorderedColumns to an empty array.
				tmpStr = aView.GetCntxStrValue(":VISIBLE_COLUMNS");
				if(!string.IsNullOrEmpty(tmpStr)) {
					visibleColumns = new AlfaStrArray(tmpStr, '|');
				}
				tmpStr = aView.GetCntxStrValue(":REORDERED_COLUMNS");
				if(!string.IsNullOrEmpty(tmpStr)) {
					reorderedColumns = new AlfaStrArray(tmpStr, '|');
				}
				else {
					reorderedColumns = new AlfaStrArray();
				}
			}
			catch (Exception e) {
				// Failures are recorded on the view's error state instead of propagating to the
				// caller.
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

        /*
         * OnGetCustomSqlDataSet: Executes the custom query of the control and shows its results
         * Parameters: 
         *      anObject       the presentation data set
         * Returns: nothing
         * Side effects: varies by handler object
         * Called services: none
         * Exceptions: none expected
         */
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetCustomSqlDataSet(AlfaPresentationDataSet anObject) {
			// No data is produced until OnEnterView has picked a class entry.
			if (classEntry == null) {
				return;
			}

			try {
				if (anObject.View.SelectorInfo.SelectorDef.IsSelector) {
					anObject.ShowPreviewPopup = true;
				}
				// Clearing DataSet first means every early return below leaves the control without
				// rows instead of showing stale ones.
				anObject.DataSet = null;
				InitPresentationObject(anObject);
				string xmlDef = anObject.Control.XmlDef.Trim();

				if (string.IsNullOrEmpty(xmlDef)) {
					return;
				}

				DataSetDef sqlDef = new DataSetDef();

				// A parse error only writes the caption, and processing continues to the query
				// check below.
				try {
					sqlDef.ReadXml(xmlDef);
				}
				catch (Exception e) {
					anObject.CaptionBarString = Tr.Translate("XML error") + " " + e.Message;
				}

				string query = (sqlDef.Query).Trim();
				if (string.IsNullOrEmpty(query)) {
					return;
				}

				// The executor gets the class entry's record cap and the search manager's
				// auto-wildcard setting, and the view's base reference is passed with the query.
				CustomReportExecutor executor = new CustomReportExecutor(this.Cntx.ModelSource);
				executor.MaxRecCount = classEntry.MaxRecCount;
				executor.AutoWildCard = this.Cntx.ModelSource.SearchManager.AutoWildCard;
				AlfaDataSet results = executor.ExecuteQuery(anObject, query, "", anObject.BaseReference, AlfaReference.Empty);

				// A null result, an empty result or one without columns is reported as no objects
				// found, and DataSet stays null.
				if (AlfaDataSet.IsNullOrEmpty(results) || results.Columns.Count == 0) {
					anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
					anObject.CaptionBarType = CaptionBarType.Info;
					return;
				}

				if (results.Info != null) {
					// Row numbers are shown only when the view is not embedded in a content area.
					results.Info.ShowRowNumbers = (anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded);
				}

				// The result is sorted on all of its columns, in column order.
				results.SortColumns.Set(results.Columns);

				anObject.CaptionBarString = string.Format(SolTr.Translate("Found: {0}"), results.Count.ToString());
				anObject.CaptionBarType = CaptionBarType.Info;
				// Reaching the cap exactly is treated as a truncated result. With MaxRecCount 100
				// and 100 rows, the caption reads "Found: 100 The first 100 results are
				// displayed." as a warning, while 99 rows stays Info.
				if(results.Count > 0 && results.Count == classEntry.MaxRecCount) {
					anObject.CaptionBarString += " " +
						string.Format(SolTr.Translate("The first {0} results are displayed."), classEntry.MaxRecCount);
					anObject.CaptionBarType = CaptionBarType.Warning;
				}

				ApplyDataSetUserConfiguration(anObject.View, results);

				anObject.DataSet = results;
				// The caption is rebuilt after ApplyDataSetUserConfiguration, and this time the
				// executor's MaxRecCount is used for the truncation check.
				anObject.CaptionBarString = string.Format(SolTr.Translate("Found: {0}"), results.Count.ToString());
				if (results.Count > 0 && results.Count == executor.MaxRecCount) {
					anObject.CaptionBarType = CaptionBarType.Warning;
					anObject.CaptionBarString += " " +
						string.Format(SolTr.Translate("The first {0} results are displayed."), executor.MaxRecCount);
				}
				EnableButtons(anObject);
			}
			catch (Exception e) {
				// Any failure is attached to the caption bar as an exception.
				anObject.CaptionBarException = e;
			}
		}

        /// <summary>
        /// Level 0 creates one root per explorer definition in the control's XML. Deeper levels
        /// hand expansion to ExplorerManager, using the definition found on the node or on one of
        /// its ancestors.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetExplorerNodes")]
        public virtual void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode) {
            try {
                AlfaPresentationObject obj = ((AlfaExplorer)anExplorer).PresentationObject;
                if(obj.View.SelectorInfo.SelectorDef.IsSelector) {
                    obj.ShowPreviewPopup = true;
                }
                if(aNode.Level == 0) { // add tree roots:
                    InitPresentationObject(obj);
                    string xmlDef = obj.Control.XmlDef.Trim();
                    if(string.IsNullOrEmpty(xmlDef)) {
                        return;
                    }
                    ExplorerBaseDefArray defArray = new ExplorerBaseDefArray();
                    try {
                        // On a parse error the caption is set, and the loop below runs over
                        // whatever defArray holds.
                        defArray.ReadXml(xmlDef);
                    } catch(Exception e) {
                        obj.CaptionBarString = Tr.Translate("XML error") + " " + e.Message;
                    }
                    for(int i = 0; i < defArray.Count; i++) {
                        ExplorerBaseDef def = defArray[i];
                        // A definition that refers to any excluded class gets no root.
                        if(Cntx.ModelSource.Solution.IsAnyClassExcluded(def.BaseClasses)) {
                            continue;
                        }
                        // Each root's reference is built from 999 and the 1-based definition
                        // index, so the third definition gives (999, 3, 0). The definition is kept
                        // in Tag so that GetExplorerDef can find it later.
                        AlfaRefImage rootRefImg = new AlfaRefImage(new AlfaReference(999, i + 1, 0), def.TranslatedName);
                        IAlfaExplNode rootNode = aNode.CreateNode(rootRefImg);
                        rootNode.Picture = "Explorer";
                        rootNode.Tag = def;
                    }
                } else { // other levels: expand tree nodes
                    ExplorerBaseDef def = this.GetExplorerDef(aNode);
                    if(def == null) {
                        return;
                    }
                    // Group definitions and plain explorer definitions go to separate
                    // ExplorerManager overloads, each with the base reference and the selector's
                    // SQL parameters.
                    if(def is GroupExplorerDef) {
                        ExplorerManager.GetExplorerNodes(this.Cntx, anExplorer, aNode, obj.BaseReference, (GroupExplorerDef)def, obj.View.SelectorInfo.SqlParams, 1);
                    } else {
                        ExplorerManager.GetExplorerNodes(this.Cntx, anExplorer, aNode, obj.BaseReference, (ExplorerDef)def, obj.View.SelectorInfo.SqlParams, 1);
                    }
					
					if (classEntry == null) {
						return;
					}
					string stereotypeName = "";
					// ParseClassName splits the entry name into class and stereotype. Filtering
					// applies only when a stereotype is present, the class is found, and the
					// expanded node has no parent.
					string className = AlfaClass.ParseClassName(classEntry.ClassName, ref stereotypeName);
					AlfaClass vocClass = this.Cntx.FindClassByName(className);
					if (vocClass != null && stereotypeName != "" && aNode.Parent == null) {
						// filter explorer nodes by selected stereotype
						AlfaExplNode expNode = (AlfaExplNode)aNode;
						int classId = vocClass.Id;
						int stereotypeIndex = vocClass.GetStereotypeIndex(stereotypeName);
						// The loop runs backwards so RemoveAt does not shift nodes still to be
						// checked. Nodes of other classes are kept, and only nodes of this class
						// whose stereotype index differs are removed.
						for (int k = expNode.Nodes.Count - 1; k >= 0; k--) {
							int nodeClassId = expNode.Nodes[k].Reference.ClassId;
							int nodeStereotype = expNode.Nodes[k].Stereotype;
							if (nodeClassId == classId && nodeStereotype != stereotypeIndex) {
								expNode.Nodes.RemoveAt(k);
							}
						}
					}
				}
            } catch(Exception e) {
                ((AlfaExplorer)anExplorer).PresentationObject.CaptionBarException = e;
            }
        }

		/// <summary>
		/// Walks up from the node, the node itself included, to the first one whose Tag holds an
		/// explorer definition (set on the roots at level 0). Returns null when none is found.
		/// </summary>
		private ExplorerBaseDef GetExplorerDef(IAlfaExplNode aNode) {
			while (aNode != null) {
				if (aNode.Tag is ExplorerBaseDef) {
					return (ExplorerBaseDef)aNode.Tag;
				}
				aNode = aNode.Parent;
			}
			return null;
		}

		protected override void EnableButtons(AlfaPresentationObject anObject) {
			// In selector mode, or when there is no selector definition, all buttons are disabled;
			// otherwise button states are left as they are.
			if (anObject.View.SelectorInfo.SelectorDef == null || anObject.View.SelectorInfo.SelectorDef.IsSelector) {
				anObject.EnableAllButtons(false);
			}
		}

		/*
		 * Called from OnGetExplorerNodes and OnGetCustomSqlDataSet; provides the necessary context 
		 * to OnExecuteAction.
		 */
		protected override void InitPresentationObject(AlfaPresentationObject anObject) {
			anObject.ObjectDef.HasToolBar = true;
			// The navigable Artifact item is added only while the definition has no items, so
			// repeated calls do not duplicate it.
			if (anObject.ObjectDef.Items.Count == 0) {
				AlfaPresentationItemDef itemDef = new AlfaPresentationItemDef("Artifact");
					itemDef.CanNavigate = true;
				anObject.ObjectDef.Items.Add(itemDef);
			}

			AlfaButton archButton = anObject.FindButtonByName("ArchiveObject");
			// The archive button is hidden for every profile except Admin.
			if (archButton != null && Cntx.GetCurrentUserProfileName() != "Admin") {
				archButton.Visible = false;
			}
		}

        /// <summary>
        /// Archive requests are handled here and every other action goes to the base handler.
        /// Nothing runs while classEntry is null.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
			try {
				if (classEntry == null) {
					return;
				}

				if (anInfo.Name == "ArchiveObject") {
					AlfaArchiveManager archiveManager = new AlfaArchiveManager(Cntx.ModelSource);
					archiveManager.ArchiveInstance(anInfo.Reference, true, null);
				} else {
					base.OnExecuteAction(anObject, anInfo);
				}
			} catch (Exception e) {
				anObject.ErrorState.Set(e, AppError.Error);
			}
        }

		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetFullTextData(AlfaPresentationDataSet anObject) {
			if (classEntry == null) {
				return;
			}

			try {
				if (anObject.View.SelectorInfo.SelectorDef.IsSelector) {
					anObject.ShowPreviewPopup = true;
				}
				anObject.DataSet = null;
				InitPresentationObject(anObject);
				string xmlDef = anObject.Control.XmlDef.Trim();

				if (string.IsNullOrEmpty(xmlDef)) {
					return;
				}

				FullTextSearchDef sqlDef = new FullTextSearchDef();

				try {
					// Unlike the custom query handler, this handler stops on a parse error.
					sqlDef.ReadXml(xmlDef);
				}
				catch (Exception e) {
					anObject.CaptionBarString = Tr.Translate("XML error") + " " + e.Message;
					return;
				}
				string searchGroup = sqlDef.SearchGroup;
				int fuzziness = sqlDef.Fuzziness;
				// int.MinValue means the fuzziness is unset, and it is replaced by 0.
				if (fuzziness == int.MinValue) {
					fuzziness = 0;
				}

				// The search text comes from the first Edit control on the enclosing page.
				string fullTextSearchString = GetFullTextSearchString(anObject);
				string searchString = fullTextSearchString;
				searchString = searchString.Trim();

				// A missing search group and empty search text each end with a warning. Text made
				// only of spaces trims to empty and counts as empty.
				if (searchGroup == "") {
					anObject.CaptionBarString = SolTr.Translate("Search group not defined.");
					anObject.CaptionBarType = CaptionBarType.Warning;
					return;
				}
				if (searchString == "") {
					anObject.CaptionBarString = SolTr.Translate("Search string is empty.");
					anObject.CaptionBarType = CaptionBarType.Warning;
					return;
				}

				AlfaSearchManager manager = Cntx.ModelSource.SearchManager;
				int mandateMask = this.Cntx.UserMandateMask;

				AlfaReference personRef = AlfaReference.Empty; // vocabulary references are no longer needed / no enrichment during search pending
				AlfaSearchResult searchRes = manager.SearchGroup(Cntx.ModelSource, searchGroup, searchString, personRef, mandateMask, fuzziness);
				// A null search result clears the caption and leaves DataSet null.
				if (searchRes == null) {
					anObject.CaptionBarString = "";
					return;
				}
				// Hits are narrowed to classEntry's class before counting, so the caption counts
				// only the rows that are shown.
				FilterSearchResultDataSet(searchRes, classEntry.ClassName);

				if (searchRes.Count == 0) {
					anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
				}
				else {
					anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."),
						searchRes.Count);
				}
				anObject.CaptionBarType = CaptionBarType.Info;
				anObject.DataSet = searchRes.DataSet;
				EnableButtons(anObject);
			}
			catch (Exception e) {
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Climbs the parent chain until it reaches a Page control, stopping early when a parent is
		/// missing or is not an AlfaControl. It then returns the Data of the first Edit among the
		/// page's child controls, or "" when there is no page or no Edit.
		/// </summary>
		protected string GetFullTextSearchString(AlfaPresentationDataSet anObject) {
			AlfaControl pageCntl = null;
			AlfaControl ctl = anObject.Control;
			while (ctl != null) {
				if (ctl.Type == "Page") {
					pageCntl = ctl;
					break;
				}
				if (ctl.Parent != null && ctl.Parent is AlfaControl) {
					ctl = (AlfaControl)ctl.Parent;
				}
				else {
					break;
				}
			}
			if (pageCntl == null) {
				return "";
			}

			AlfaControlArray cntlList = new AlfaControlArray(10);
			pageCntl.GetAllChildControls(cntlList);
			for (int i = 0; i < cntlList.Count; i++) {
				ctl = cntlList[i];
				if (ctl.Type == "Edit") {
					return ctl.Data;
				}
			}
			return "";
		}

		/*
        * FilterSearchResultDataSet: Keeps only the results of the given class and adds a CLASS_NAME column
        * Parameters: 
        *      aResult			the search result
        *      aResultClassName the class name, optionally with a stereotype
        * Returns: nothing
        * Side effects: varies by handler object
        * Called services: none
        * Exceptions: none expected
        *
        * The stereotype inside aResultClassName is ignored.
        */
		protected void FilterSearchResultDataSet(AlfaSearchResult aResult, string aResultClassName) {
			if (aResult != null && aResult.DataSet != null) {
				AlfaDataSet results = aResult.DataSet;

				// only objects with the same classname as the classentry are displayed
				string stereotypeName = "";
				// Only the class part is used for filtering, and an empty class name skips
				// filtering altogether.
				string className = AlfaClass.ParseClassName(aResultClassName, ref stereotypeName);
				if (className != "") {
					int classId = Cntx.GetClassId(className);
					// Rows are removed from the end backwards so that the remaining indexes stay
					// valid.
					for (int i = results.Count - 1; i >= 0; --i) {
						if (results[i].Reference.ClassId != classId) {
							results.Rows.RemoveAt(i);
						}
					}
				}

				// Column info is built only when the result has none, so a result that already
				// carries Info gets no CLASS_NAME column.
				if (results.Info == null) {
					results.AddColumn("CLASS_NAME", AlfaValueType.String, true);
					int classNameInd = results.Columns.IndexOf("CLASS_NAME");
					// Each row's CLASS_NAME stores the class name as its datum and the translated
					// caption for display.
					for (int i = 0; i < results.Count; i++) {
						string resClassname = Cntx.GetClassName(results[i].Reference);
						string resClassTrname = CommonUtil.GetClassTrCaption(Cntx, resClassname);
						AlfaStrValue classStrVal = (AlfaStrValue)(results[i][classNameInd]);
						classStrVal.Datum = resClassname;
						classStrVal.TranslatedDatum = resClassTrname;
					}

					results.Info = new AlfaDataSetInfo();
					// Two display columns are defined: Class with width 10 and Object with width
					// 40. Object uses IMAGE_NATIVE when that column exists and IMAGE otherwise.
					results.Info.CreateColInfo(SolTr.Translate("Class"), results.Columns.IndexOf("CLASS_NAME"), 10);

					if (results.Columns.IndexOf("IMAGE_NATIVE") > -1) {
						results.Info.CreateColInfo(SolTr.Translate("Object"), results.Columns.IndexOf("IMAGE_NATIVE"), 40);
					}
					else {
						results.Info.CreateColInfo(SolTr.Translate("Object"), results.Columns.IndexOf("IMAGE"), 40);
					}
				}
			}
		}
	}
}
