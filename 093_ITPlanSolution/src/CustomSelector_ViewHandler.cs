/*
 * Fills selector and search views with data for one class entry of the view's selector definition.
 * OnEnterView runs first and stores that entry and the selector info in fields. The data handlers
 * (recent and clipboard tree, custom SQL query, explorer nodes, full-text search) return early
 * when no entry was stored. Each handler reads its settings from the control's XML or from class
 * settings, builds an AlfaDataSet and passes it, with caption text and buttons, to the
 * presentation object. Errors are caught and put on the view, the presentation object or its
 * caption bar instead of being thrown.
 */
using System;
using System.Data.Common;
using System.Drawing;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	/// <summary>
	/// Overrides button enabling, presentation setup and action handling of SqlReport_ViewHandler;
	/// visibleColumns and reorderedColumns, filled in OnEnterView, are declared in that base class.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class CustomSelector_ViewHandler : SqlReport_ViewHandler
	{
		public CustomSelector_ViewHandler()
			: base()
		{
		}

		/// <summary>
		/// Set in OnEnterView to the entry matching StartClass, or else to the first entry. It
		/// stays null when there is no selector definition or no entries, and every data handler
		/// checks for that.
		/// </summary>
		protected AlfaSelectorClassEntry classEntry;
		/// <summary>
		/// Selector info of the last entered view; its Selection is copied onto the data sets so
		/// that the objects it holds show as selected.
		/// </summary>
		protected AlfaSelectorInfo selInfo;

		[AlfaMethod("ViewHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			try
			{
				// Without a selector definition nothing is stored, so classEntry keeps its earlier
				// value, which is null on a new handler.
				if (aView.SelectorInfo.SelectorDef == null)
					return;

				// Set class entry or generate from first
				string name = aView.SelectorInfo.StartClass;
				selInfo = aView.SelectorInfo;

				// With StartClass "Document" and entries [Task, Document], Document is found. An
				// unknown start class falls back to Task at index 0, and name becomes "Task".
				classEntry = aView.SelectorInfo.SelectorDef.ClassEntries.FindByClassName(name);
				if (classEntry == null && aView.SelectorInfo.SelectorDef.ClassEntries.Count > 0)
				{
					classEntry = aView.SelectorInfo.SelectorDef.ClassEntries[0];
					name = classEntry.ClassName;
				}

				// Also reached when the definition has no entries and StartClass is empty.
				if (string.IsNullOrEmpty(name))
					return;

				// Is Selector?
				if (!aView.SelectorInfo.SelectorDef.IsSelector)
				{
					// Modify the presentation sources (according to selector type: MyObjects, FullText, Recent)
					AlfaControlArray controls = aView.GetAllControls();
					// Only for views that are not selectors: presentation controls are pointed at
					// fixed sources by SubType, DataSet and ExplorerObject each getting their own.
					for (int i = 0; i < controls.Count; i++)
					{
						AlfaControl ctl = controls[i];
						if (ctl.Type.Equals("Presentation"))
						{
							if (ctl.SubType == "DataSet")
								ctl.Source = "SRCH_SimpleReporting";
							if (ctl.SubType == "ExplorerObject")
								ctl.Source = "SRCH_Browse";
						}
					}

				}

				// The config button is created only when the view's assembly class is exactly the
				// base handler type.
				if (aView.ViewDef.AssemblyClass.Equals("ITPlanSolution.SqlReport_ViewHandler"))
					CreateConfigButton((AlfaView)aView);

				// Get the visible columns
				string visibleColumnString = aView.GetCntxStrValue(":VISIBLE_COLUMNS");
				// Values are pipe-separated in the context, so "NAME|OWNER" gives two items.
				// visibleColumns keeps its earlier value when the context value is empty, while
				// reorderedColumns is always assigned, empty in that case.
				if (!string.IsNullOrEmpty(visibleColumnString))
					visibleColumns = new AlfaStrArray(visibleColumnString, '|');

				// Get the reordered columns
				string reorderedColumnsString = aView.GetCntxStrValue(":REORDERED_COLUMNS");
				if (!string.IsNullOrEmpty(reorderedColumnsString))
					reorderedColumns = new AlfaStrArray(reorderedColumnsString, '|');
				else
					reorderedColumns = new AlfaStrArray();
			}
			catch (Exception e)
			{
				// Any failure above ends view entry and is recorded on the view's error state.
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		//***************************************************************************
		//***************************************************************************

		#region Recent

		//*****************************************************************************

		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetRecentObjectsDataSet(AlfaPresentationDataSet anObject)
		{
			// Recent data is built by the same method as my-objects data; failures are shown in
			// the caption bar.
			try
			{
				OnGetMyObjectsDataSet(anObject);
			}
			catch (Exception e)
			{
				anObject.CaptionBarException = e;
			}
		}


		/// <summary>
		/// Splits "Class:Stereotype": "Task:Bug" returns "Task" and sets the stereotype to "Bug".
		/// Any other part count (no colon, or two colons) returns the input unchanged and leaves
		/// the stereotype as it was.
		/// </summary>
		private string GetRealClassName(string aClassName, ref string aStereotype)
		{
			AlfaStrArray arr = new AlfaStrArray(aClassName, ':');
			if (arr.Count == 2)
			{
				aStereotype = arr[1];
				return arr[0];
			}
			else
				return aClassName;
		}

		/// <summary>
		/// Builds a tree of two groups: the current user's recent objects of the class and the
		/// clipboard objects. Each group gets a bold header row only when both groups have rows.
		/// </summary>
		protected void OnGetMyObjectsDataSet(AlfaPresentationDataSet anObject)
		{

			if (classEntry == null)
				return;

			// Check stereotype...
			string className = classEntry.ClassName;
			string stereotypeName = "";
			// The class id lookups below use the name without its stereotype suffix.
			className = GetRealClassName(className, ref stereotypeName);

			// If DataSet isn't defined, creates one with default columns..
			DataSetDef dsDef = classEntry.DataSetDef;
			// Without a data set definition, one is built from the default class settings of the
			// full class entry name.
			if (dsDef == null)
			{
				dsDef = new DataSetDef();

				AlfaClassSettings classSettings = Cntx.ModelSource.ViewManager.GetDefaultClassSettings(classEntry.ClassName);
				dsDef.ShowProperties = classSettings.PreviewProperties;
				dsDef.SortProperties = classSettings.SortProperties;
				dsDef.SearchProperties = classSettings.SearchProperties;
				dsDef.ClassName = classSettings.ClassName;
			}

			// ShowProperties items look like "prop:caption:width", and only the prop part goes
			// into the query list. "NAME:Title:80,OWNER" becomes "NAME,OWNER" before
			// GetShowProperties combines it with the sort properties.
			AlfaStrArray prArray = new AlfaStrArray(dsDef.ShowProperties, ',');

			string showProperties = "";
			for (int i = 0; i < prArray.Count; i++)
			{
				AlfaStrArray prItem = new AlfaStrArray(prArray[i], ':');
				if (showProperties != "")
					showProperties += ',';
				showProperties += prItem[0];
			}
			showProperties = ObjectSelectorDef.GetShowProperties(showProperties, dsDef.SortProperties);

			// My objects...
			string sqlStr = @"SELECT * FROM ALFA_RECENTOBJECTS WHERE " +
				@"USER_NAME = N'" + AlfaSql.GetSqlString(Cntx.GetCurrentUserName()) + @"' AND " +
				@"CLASSID = " + Cntx.GetClassId(className);

			// The rows of the recent-objects table only supply class and instance ids; the
			// displayed columns come from the data set loaded for those references below.
			AlfaDataSet dsRecentRef = Cntx.ModelSource.GetDataSetSql(sqlStr);
			AlfaRefArray refs = new AlfaRefArray(200);
			for (int i = 0; i < dsRecentRef.Count; i++)
			{
				int classId = dsRecentRef.GetInt(i, "CLASSID");
				int instId = dsRecentRef.GetInt(i, "INSTID");
				refs.Add(new AlfaReference(classId, instId));
			}

			Font groupFont = null;
			int resultCount = 0;
			AlfaDataSet dsRecent = Cntx.GetDataSet(refs, showProperties, dsDef.SortProperties);

			// Clipboard objects..
			refs = new AlfaRefArray(Cntx.ModelSource.Solution.ObjectClipboard);
			// The clipboard references are filtered against the selector's class id before their
			// data set is loaded.
			refs.RemoveIfClass(Cntx.GetClassId(className), false);

			AlfaDataSet dsClipboard = Cntx.GetDataSet(refs, showProperties, dsDef.SortProperties);

			// Headers are added only if both sets have rows; a single non-empty group is shown
			// flat, without a header.
			bool addGroups = (!AlfaCore.AlfaDataSet.IsNullOrEmpty(dsClipboard) && dsClipboard.Count > 0 &&
				!AlfaCore.AlfaDataSet.IsNullOrEmpty(dsRecent) && dsRecent.Count > 0);

			if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(dsRecent))
			{
				resultCount += dsRecent.Count;
				if (addGroups)
				{
					groupFont = dsRecent.GetFont(Cntx.ModelSource.GuiScheme.DSFont.Name,
						Cntx.ModelSource.GuiScheme.DSFont.Size, FontStyle.Bold);

					// The header goes in at index 0, then every later row is attached to it. With
					// 3 data rows, rows 1 to 3 become its children.
					AlfaDataSetRow row = dsRecent.InsertRow(0);
					row.RowInfo = new AlfaDataSetRowInfo(groupFont);
					for (int i = 1; i < dsRecent.Count; i++)
						row.AddRow(dsRecent[i]);

					row.IsExpanded = true;
					// The group label goes in the first Picture or Reference column and spans to
					// the last column. With 5 columns and the first match at index 1, ColSpan is
					// 4.
					for (int i = 0; i < dsRecent.ValueTypes.Length; i++)
					{
						if (dsRecent.ValueTypes[i] == AlfaValueType.Picture || dsRecent.ValueTypes[i] == AlfaValueType.Reference)
						{
							row[i].Set(SolTr.Translate("Recent"));
							row.CreateCellInfo(i).ColSpan = dsRecent.ValueTypes.Length - i;
							break;
						}
					}

				}
			}

			if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(dsClipboard))
			{
				// Same grouping for the clipboard set, labelled "Clipboard".
				resultCount += dsClipboard.Count;
				if (addGroups)
				{
					groupFont = dsClipboard.GetFont(Cntx.ModelSource.GuiScheme.DSFont.Name,
						Cntx.ModelSource.GuiScheme.DSFont.Size, FontStyle.Bold);

					AlfaDataSetRow row = dsClipboard.InsertRow(0);
					row.RowInfo = new AlfaDataSetRowInfo(groupFont);
					for (int i = 1; i < dsClipboard.Count; i++)
						row.AddRow(dsClipboard[i]);

					row.IsExpanded = true;
					for (int i = 0; i < dsClipboard.ValueTypes.Length; i++)
					{
						if (dsClipboard.ValueTypes[i] == AlfaValueType.Picture || dsClipboard.ValueTypes[i] == AlfaValueType.Reference)
						{
							row[i].Set(SolTr.Translate("Clipboard"));
							row.CreateCellInfo(i).ColSpan = dsClipboard.ValueTypes.Length - i;
							break;
						}
					}

				}
			}

			dsRecentRef = null;

			// The recent set is the base when present. Clipboard rows are appended to it, and the
			// clipboard's disposable fonts, including its bold header font, are moved to the
			// merged set.
			AlfaDataSet dsTree = null;
			if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(dsRecent))
				dsTree = dsRecent;
			if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(dsClipboard))
			{
				if (dsTree == null)
					dsTree = dsClipboard;
				else
				{
					dsTree.AddDataSet(dsClipboard, false);
					dsTree.MoveDisposableFonts(dsClipboard);
				}
			}

			if (dsTree != null)
			{
				// Any existing info is replaced. Column captions and widths come from prArray:
				// "OWNER:Owner:x" gives caption "Owner" and width 50, because a missing or
				// non-integer width stays at 50.
				dsTree.Info = new AlfaDataSetInfo();
				dsTree.IsTree = true;
				dsTree.Info.TreeLevel = 2;
				for (int i = 0; i < prArray.Count; i++)
				{
					AlfaStrArray prItem = new AlfaStrArray(prArray[i], ':');
					string trCaption = prItem[0];
					if (prItem.Count > 1)
						trCaption = prItem[1];
					int colWidth = 50;
					if (prItem.Count > 2)
					{
						try { colWidth = int.Parse(prItem[2]); }
						catch { }
					}

					dsTree.Info.CreateColInfo(AlfaCore.Tr.TranslateMM(trCaption), i, colWidth, true);
				}
			}

			// Set the data set
			anObject.DataSet = dsTree;

			// Set the multiselection flag
			anObject.MultiSelect = anObject.View.SelectorInfo.MultiSelect &&
				!anObject.View.SelectorInfo.SingleSelectionClasses.Contains(classEntry.ClassName);

			// Multi-selection above needs the selector to allow it and the class not to be listed
			// in SingleSelectionClasses.
			anObject.SelectorClass = classEntry.ClassName;

			// Select the objects...
			if (anObject.DataSet != null)
			{
				// The stored selection is applied only when a tree was built; with no rows the
				// data set stays null.
				anObject.DataSet.Selection = selInfo.Selection;
				anObject.ClearRuntimeSettings = true;
			}

			// Set the caption bar string...
			anObject.CaptionBarType = CaptionBarType.Info;
			// resultCount was summed before the header rows were inserted, so it counts objects
			// only.
			anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), resultCount);
		}

		//*****************************************************************************

		#endregion

		//*****************************************************************************

		#region NoTypeDocs


		//*****************************************************************************

		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetCustomSqlDataSet(AlfaPresentationDataSet anObject)
		{

			// Runs the SQL query held in the control's XML DataSetDef and shows the result as a
			// flat list.
			if (classEntry == null)
				return;

			try
			{
				//Show preview popup if this is a selector...
				if (anObject.View.SelectorInfo.SelectorDef.IsSelector)
					anObject.ShowPreviewPopup = true;

				// Clear the data set
				anObject.DataSet = null;

				InitPresentationObject(anObject);

				string ctlXml = anObject.Control.XmlDef.Trim();
				if (string.IsNullOrEmpty(ctlXml))
					return;

				QuanoLix.DataSetDef dsDef = new QuanoLix.DataSetDef();
				try
				{
					// A read error is shown in the caption, but processing goes on with dsDef as
					// it was left; an empty query then ends the handler.
					dsDef.ReadXml(ctlXml);
				}
				catch (Exception e)
				{
					anObject.CaptionBarString = AlfaCore.Tr.Translate("XML error") + " " + e.Message;
				}

				string query = dsDef.Query.Trim();
				if (string.IsNullOrEmpty(query))
					return;

				// Create the executor object...
				CustomReportExecutor executor = new CustomReportExecutor(Cntx.ModelSource);
				// The class entry's MaxRecCount caps the rows returned; reaching the cap triggers
				// the warning below.
				executor.MaxRecCount = classEntry.MaxRecCount;
				executor.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;

				// Get the reference from the presentation object
				AlfaReference refBase = anObject.View.SelectorInfo.BaseReference;
				// The selector's base reference is used unless it is empty or has a negative
				// instance id; in that case the presentation object's reference is used instead.
				if (refBase.IsEmpty || refBase.InstanceId < 0)
					refBase = anObject.BaseReference;

				AlfaDataSet ds = executor.ExecuteQuery(anObject, query, "", refBase, AlfaReference.Empty);

				// A result without columns is treated the same as no result.
				if (AlfaCore.AlfaDataSet.IsNullOrEmpty(ds) || ds.Columns.Count == 0)
				{
					anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
					anObject.CaptionBarType = CaptionBarType.Info;
					return;
				}

				// Row numbers are shown only when the view is not embedded in a content area.
				if (ds.Info != null)
					ds.Info.ShowRowNumbers = (anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded);

				// Sorting is set on all columns.
				ds.SortColumns.Set(ds.Columns);
				anObject.CaptionBarString = string.Format(SolTr.Translate("Found: {0}"), ds.Count.ToString());
				anObject.CaptionBarType = CaptionBarType.Info;

				// Getting exactly the cap means the result may be cut short: with MaxRecCount 100
				// and 100 rows, the caption becomes "Found: 100 The first 100 results are
				// displayed." as a warning.
				if (ds.Count > 0 && ds.Count == classEntry.MaxRecCount)
				{
					anObject.CaptionBarString += " " + string.Format(SolTr.Translate("The first {0} results are displayed."), classEntry.MaxRecCount);
					anObject.CaptionBarType = CaptionBarType.Warning;
				}

				// User column settings from OnEnterView are applied before the data set is handed
				// to the presentation object.
				ApplyDataSetUserConfiguration(anObject.View, ds);

				// Set the data set
				anObject.DataSet = ds;

				// Set the multiselection flag
				anObject.MultiSelect = anObject.View.SelectorInfo.MultiSelect && 
					!anObject.View.SelectorInfo.SingleSelectionClasses.Contains(classEntry.ClassName);

				anObject.SelectorClass = classEntry.ClassName;

				// Select the objects...
				anObject.DataSet.Selection = selInfo.Selection;
				anObject.ClearRuntimeSettings = true;

				anObject.CaptionBarString = string.Format(SolTr.Translate("Found: {0}"), ds.Count.ToString());
				if (ds.Count > 0 && ds.Count == executor.MaxRecCount)
				{
					anObject.CaptionBarType = CaptionBarType.Warning;
					anObject.CaptionBarString += " " + string.Format(SolTr.Translate("The first {0} results are displayed."), executor.MaxRecCount);
				}
				// Buttons follow the EnableButtons override: all are disabled for selectors.
				EnableButtons(anObject);
			}
			catch (Exception e)
			{
				anObject.CaptionBarException = e;
			}
		}

		//*****************************************************************************
		//*****************************************************************************

		[AlfaMethod("ViewHandler", "OnGetExplorerNodes")]
		public virtual void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			// Level 0 builds one root node per explorer definition in the control XML. Deeper
			// levels are expanded by ExplorerManager, using the definition found on the node or
			// its nearest ancestor.
			try
			{
				AlfaPresentationObject obj = (anExplorer as AlfaExplorer).PresentationObject;

				//Show preview popup if this is a selector...
				if (obj.View.SelectorInfo.SelectorDef.IsSelector)
					obj.ShowPreviewPopup = true;

				if (aNode.Level == 0)
				{
					InitPresentationObject(obj);

					string ctlXml = obj.Control.XmlDef.Trim();
					if (string.IsNullOrEmpty(ctlXml))
						return;

					//Read Xml...
					ExplorerBaseDefArray expBaseArr = new ExplorerBaseDefArray();
					try
					{
						expBaseArr.ReadXml(ctlXml);
					}
					catch (Exception e)
					{
						obj.CaptionBarString = AlfaCore.Tr.Translate("XML error") + " " + e.Message;
					}

					// Definitions whose base classes the solution excludes are skipped, but i
					// still advances, so root instance ids can have gaps.
					for (int i = 0; i < expBaseArr.Count; i++)
					{
						ExplorerBaseDef expBase = expBaseArr[i];

						// Check if ExplorerDef classes are excluded by solution mask
						if (Cntx.ModelSource.Solution.IsAnyClassExcluded(expBase.BaseClasses))
						{
							continue;
						}

						// Each root gets a reference with instance id i+1, and its definition goes
						// into Tag, where GetExplorerDef finds it for every node below.
						AlfaRefImage refImg = new AlfaRefImage(new AlfaReference(999, i + 1, 0), expBase.TranslatedName);
						IAlfaExplNode root = aNode.CreateNode(refImg);
						root.Picture = "Explorer";
						root.Tag = expBase;
						root.CanHaveContextMenu = false;
					}
					aNode.CanHaveContextMenu = false;
				}
				else
				{
					// Get the explorer def
					ExplorerBaseDef explBase = GetExplorerDef(aNode);
					if (explBase == null)
						return;

					if (explBase is GroupExplorerDef)
						ExplorerManager.GetExplorerNodes(Cntx, anExplorer, aNode, obj.BaseReference,
							(GroupExplorerDef)explBase, obj.View.SelectorInfo.SqlParams, 1);
					else
						ExplorerManager.GetExplorerNodes(Cntx, anExplorer, aNode, obj.BaseReference,
							(ExplorerDef)explBase, obj.View.SelectorInfo.SqlParams, 1);

					// Each node can have context menu now...
					AlfaExplNode node = aNode as AlfaExplNode;
					// Child nodes get context menus, which the roots and the level-0 node do not.
					if (node != null)
						node.Nodes.ForEach((n) => { n.CanHaveContextMenu = true; });

					// Hide the dependend stereotypes...
					string stereotypeName = "";
					string className = AlfaClass.ParseClassName(classEntry.ClassName, ref stereotypeName);
					AlfaClass cls = Cntx.FindClassByName(className);
					// Only for top-level nodes and a class entry with a stereotype. Children of
					// the same class whose stereotype index differs are removed, walking backwards
					// so that RemoveAt skips no entry. For "Task:Bug", Task nodes of other
					// stereotypes go; nodes of other classes stay.
					if (cls != null && stereotypeName != "" && aNode.Parent == null)
					{
						AlfaExplNode node1 = aNode as AlfaExplNode;
						int classId = cls.Id;
						int stereoT = cls.GetStereotypeIndex(stereotypeName);
						for (int i = node1.Nodes.Count - 1; i >= 0; i--)
						{
							int nodeClassId = node1.Nodes[i].Reference.ClassId;
							int nodeStereoT = node1.Nodes[i].Stereotype;
							if (nodeClassId == classId && nodeStereoT != stereoT)
							{
								node1.Nodes.RemoveAt(i);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				((anExplorer as AlfaExplorer).PresentationObject).CaptionBarException = e;
			}
		}

		/// <summary>
		/// Walks up the parent chain to the first node whose Tag is an explorer definition; returns
		/// null when the top is reached without one.
		/// </summary>
		private ExplorerBaseDef GetExplorerDef(IAlfaExplNode aNode)
		{
			while (aNode != null)
			{
				if (aNode.Tag is ExplorerBaseDef)
					return (ExplorerBaseDef)(aNode.Tag);
				aNode = aNode.Parent;
			}
			return null;
		}


		//*****************************************************************************

		#endregion

		//***************************************************************************

		#region Common

		//*****************************************************************************

		protected override void EnableButtons(AlfaPresentationObject anObject)
		{
			// With no selector definition, or in a selector, all buttons are disabled; otherwise
			// the base rules apply.
			if (anObject.View.SelectorInfo.SelectorDef == null ||	// Single selector...
				anObject.View.SelectorInfo.SelectorDef.IsSelector)	// Selector...
				anObject.EnableAllButtons(false);
			else
				base.EnableButtons(anObject);
		}

		//*****************************************************************************

		protected override void InitPresentationObject(AlfaPresentationObject anObject)
		{
			// The toolbar is always on; a navigable "Artifact" item is added only when no items
			// are defined.
			anObject.ObjectDef.HasToolBar = true;

			if (anObject.ObjectDef.Items.Count == 0)
			{
				AlfaPresentationItemDef itemDef = new AlfaPresentationItemDef("Artifact");
				itemDef.CanNavigate = true;
				anObject.ObjectDef.Items.Add(itemDef);
			}

			AlfaButton archiveObjectBtn = anObject.FindButtonByName("ArchiveObject");
			if (archiveObjectBtn != null)
			{
				// The archive button is hidden unless the profile name is exactly "Admin".
				if (Cntx.GetCurrentUserProfileName() != "Admin")
				{
					archiveObjectBtn.Visible = false;
				}
			}
		}

		//*****************************************************************************

		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Without a class entry no action runs, not even the base handling.
				if (classEntry == null)
					return;

				// ArchiveObject is handled here in full, archiving the referenced instance;
				// base.OnExecuteAction is not called for it.
				if (anInfo.Name == "ArchiveObject")
				{
					AlfaArchiveManager aAM = new AlfaArchiveManager(Cntx.ModelSource);
					aAM.ArchiveInstance(anInfo.Reference, true,  null);
					return;
				}
				base.OnExecuteAction(anObject, anInfo);

			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}


		//*****************************************************************************

		#endregion

		//***************************************************************************

		#region FullText

		//*****************************************************************************

		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetFullTextData(AlfaPresentationDataSet anObject)
		{
			// Full-text search over the search group named in the control XML, limited to the
			// selector's class.
			if (classEntry == null)
				return;

			try
			{
				//Show preview popup if this is a selector...
				if (anObject.View.SelectorInfo.SelectorDef.IsSelector)
					anObject.ShowPreviewPopup = true;

				// Clear the data set
				anObject.DataSet = null;

				InitPresentationObject(anObject);

				string ctlXml = anObject.Control.XmlDef.Trim();
				if (string.IsNullOrEmpty(ctlXml))
					return;

				QuanoLix.FullTextSearchDef dsDef = new QuanoLix.FullTextSearchDef();
				try
				{
					dsDef.ReadXml(ctlXml);
				}
				catch (Exception e)
				{
					anObject.CaptionBarString = AlfaCore.Tr.Translate("XML error") + " " + e.Message;
				}

				string searchGroup = dsDef.SearchGroup;

				int fuzziness = dsDef.Fuzziness;
				// int.MinValue marks an unset fuzziness, which is treated as 0.
				if (fuzziness == int.MinValue)
					fuzziness = 0;

				// Get the search string...
				string searchStr = GetFullTextSearchString(anObject);
				searchStr = searchStr.Trim();

				// The search group is checked before the search string, so a missing group is
				// reported even when the string is empty too.
				if (searchGroup == "")
				{
					anObject.CaptionBarString = SolTr.Translate("Search group not defined.");
					anObject.CaptionBarType = CaptionBarType.Warning;
					return;
				}

				if (searchStr == "")
				{
					anObject.CaptionBarString = SolTr.Translate("Search string is empty.");
					anObject.CaptionBarType = CaptionBarType.Warning;
					return;
				}

				AlfaSearchManager sm = Cntx.ModelSource.SearchManager;
				// The search is limited by the user's mandate mask and uses no base reference.
				int mask = Cntx.UserMandateMask;
				AlfaReference refBase = AlfaReference.Empty;
				AlfaSearchResult searchRes = sm.SearchGroup(Cntx.ModelSource, searchGroup, searchStr, refBase, mask, fuzziness);

				// A null result clears the caption and leaves DataSet null.
				if (searchRes == null)
				{
					anObject.CaptionBarString = "";
					return;
				}

				// Filtering happens before counting, so the caption counts only objects of the
				// selector's class.
				FilterSearchResultDataSet(searchRes, classEntry.ClassName);

				if (searchRes.Count == 0)
				{
					anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
				}
				else
				{
					anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), searchRes.Count);
				}
				anObject.CaptionBarType = CaptionBarType.Info;

				// Set the data set
				anObject.DataSet = searchRes.DataSet;
				EnableButtons(anObject);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		//*****************************************************************************

		protected string GetFullTextSearchString(AlfaPresentationDataSet anObject)
		{
			// Find the page...
			AlfaControl pageControl = null;

			// Climbs Parent links to the first Page control, stopping at a parent that is not an
			// AlfaControl. Without a page the result is "".
			AlfaControl cnt = anObject.Control;
			while (cnt != null)
			{
				if (cnt.Type == "Page")
				{
					pageControl = cnt;
					break;
				}

				if (cnt.Parent == null || !(cnt.Parent is AlfaControl))
					break;
				cnt = (AlfaControl)cnt.Parent;
			}

			if (pageControl == null)
				return "";

			AlfaControlArray children = new AlfaControlArray(10);
			pageControl.GetAllChildControls(children);
			// Returns the Data of the first Edit control in GetAllChildControls order, or "" when
			// there is none.
			for (int i = 0; i < children.Count; i++)
			{
				AlfaControl ctl = children[i];
				if (ctl.Type == "Edit")
				{
					return ctl.Data;
				}
			}

			return "";
		}

		//*****************************************************************************


		protected void FilterSearchResultDataSet(AlfaSearchResult aResult, string aResultClassName)
		{
			// Rows of other classes are removed, walking backwards so indexes stay valid. Any
			// stereotype part is ignored, and an empty class name removes nothing.
			if (aResult == null || aResult.DataSet == null)
				return;

			AlfaDataSet ds = aResult.DataSet;

			string stereotypeName = "";
			string className = AlfaClass.ParseClassName(aResultClassName, ref stereotypeName);
			if (className != "")
			{
				int classId = Cntx.GetClassId(className);
				for (int i = ds.Count - 1; i >= 0; i--)
				{
					if (ds[i].Reference.ClassId != classId)
						ds.Rows.RemoveAt(i);
				}
			}


			// Only when the result has no column info: a CLASS_NAME picture column is added and
			// filled with each row's class name and translated caption. Then "Class" gets width
			// 10, and "Object" gets width 40 on IMAGE_NATIVE when present, else on IMAGE.
			if (ds.Info == null)
			{
				ds.AddColumn("CLASS_NAME", AlfaValueType.Picture, true);
				int classNameCol = ds.Columns.IndexOf("CLASS_NAME");

				for (int i = 0; i < ds.Count; i++)
				{
					string objClassName = Cntx.GetClassName(ds[i].Reference);
					string objClassTrName = CommonUtil.GetClassTrCaption(Cntx, objClassName);

					AlfaStrValue val = (AlfaStrValue)ds[i][classNameCol];
					val.Datum = objClassName;
					val.TranslatedDatum = objClassTrName;
				}

				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(SolTr.Translate("Class"), ds.Columns.IndexOf("CLASS_NAME"), 10);

				if (ds.Columns.IndexOf("IMAGE_NATIVE") > -1)
					ds.Info.CreateColInfo(SolTr.Translate("Object"), ds.Columns.IndexOf("IMAGE_NATIVE"), 40);
				else
					ds.Info.CreateColInfo(SolTr.Translate("Object"), ds.Columns.IndexOf("IMAGE"), 40);
			}
		}

		//*****************************************************************************

		#endregion

	}
}
