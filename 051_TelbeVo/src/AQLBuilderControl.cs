/*
 * Renders the HTML for an AQL query-builder presentation object. The layout has a toolbar strip
 * across the top. Unless only the toolbar is wanted, it also has a left pane holding a query tree,
 * a show-properties grid and a sort-properties grid, and a right pane holding a property tree.
 * CreateContent builds this layout and can also emit a client script that creates the matching
 * AQLBuilder object. The static HandlePresentationResponse runs later and rebuilds only the panes
 * a builder response flags. It finds those panes through the same id helpers and static Create*
 * methods as the first render, so ids must stay in step between the two paths.
 */
using System;
using System.Globalization;
using System.Threading;
using QuanoLix;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
	public class AQLBuilderControl: POControl
	{
		/// <summary>
		/// Set once in the constructor by casting the presentation object; every later method reads
		/// the builder through it.
		/// </summary>
		AlfaPresentationAQLBuilder poBuilder = null;

		GenericControl toolbarPane = null;
		GenericControl leftPane = null;
		GenericControl rightPane = null;
		GenericControl treePane = null;
		GenericControl showPane = null;
		GenericControl sortPane = null;

		/// <summary>
		/// Used as the toolbar height and as the top offset of both side panes, so the panes start
		/// right under the toolbar.
		/// </summary>
		int toolbarHeight = 31;
		/// <summary>
		/// Height of each horizontal splitter; showPane's top and bottom offsets also add it so the
		/// splitters fit between the panes.
		/// </summary>
		int splitWidth = 4;

		public AQLBuilderControl(IContentProvider anOwner, AlfaPresentationObject anObj): base(anOwner, anObj)
		{
			poBuilder = (AlfaPresentationAQLBuilder)anObj;
			// ID and varName both take the object's id, so the script's global variable name and
			// the element ids share one prefix.
			ID = anObj.Id;
			varName = anObj.Id;
            
            AddClass("aql_control");
		}

		protected void AddEmbededScripts()
		{
			if (poBuilder != null)
			{
				bool isMobile = owner.IsMobileBrowser;
				// Saves the thread culture so the finally block can restore it even if building or
				// adding the script throws.
				curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
				try
				{
					Thread.CurrentThread.CurrentCulture = new CultureInfo(CultureInfo.InvariantCulture.LCID);

					// With an id of "q1" for all three values this produces: q1 = new
					// AQLBuilder("q1", "q1", "q1");
					string script = String.Format("{0} = new AQLBuilder(\"{0}\", \"{1}\", \"{2}\");",
						varName, poBuilder.Id, ID);

					// An empty id and a null control make this a script-only content object.
					owner.AddContentObject("", null, script);
				}
				finally
				{
					Thread.CurrentThread.CurrentCulture = curCulture;
				}
			}
		}

		public override void CreateContent(bool bInsertScript)
		{
			// The layout is built before the script, so the panes exist by the time the client
			// object is created.
			CreateLayout();
			if (bInsertScript)
			{
				AddEmbededScripts();
			}
		}

		private void CreateLayout()
		{
			toolbarPane = CreateControl("div");
		   	toolbarPane.ID = GetMainToolbarPaneId(poBuilder);
			toolbarPane.Style["position"] = "absolute";
			toolbarPane.Style["left"] = "0px";
			toolbarPane.Style["top"] = "0px";
			toolbarPane.Style["right"] = "0px";
			toolbarPane.Style["height"] = toolbarHeight.ToString(CultureInfo.InvariantCulture) + "px";
		    toolbarPane.AddClass("aql_tb_pane");

			// In toolbar-only mode the left, right, tree, show and sort panes are never created
			// and stay null.
			if (!poBuilder.CreateOnlyToolBar)
			{
				int paneWidth = 630;

				leftPane = CreateControl("div");
				leftPane.ID = poBuilder.Id + "_leftPane";
				leftPane.Style["position"] = "absolute";
				leftPane.Style["top"] = toolbarHeight.ToString(CultureInfo.InvariantCulture) + "px";
				leftPane.Style["bottom"] = "0px";

				string rightPaneId = GetRightPaneId(poBuilder);
				rightPane = CreateControl("div");
				rightPane.ID = rightPaneId;
				rightPane.Style["position"] = "absolute";
				rightPane.Style["top"] = toolbarHeight.ToString(CultureInfo.InvariantCulture) + "px";
				rightPane.Style["bottom"] = "0px";

				// The right pane fills whatever space the left pane leaves, and the left pane is
				// docked at 630 px wide.
				DockedControlsArry dock = new DockedControlsArry(owner);
				dock.AddFillControl(rightPane, true, false);
				dock.AddDockedControl(leftPane, VSPanelDocking.Left, paneWidth, "");
				DockingSupport.DockControls(this, dock);				  

				// Must run before the Create* calls below, because it assigns treePane, showPane
				// and sortPane.
				CreateLeftPaneLayout();
			}
			CreateMainToolbar();

			if (!poBuilder.CreateOnlyToolBar)
			{
            	CreateSqlTree(owner, poBuilder, treePane);

				CreatePropTree(owner, poBuilder, rightPane);

            	CreateShowPropDataset(owner, poBuilder, showPane);

				CreateSortPropDataset(owner, poBuilder, sortPane);
			}
		}

		private void CreateLeftPaneLayout()
		{
			// Vertical trace: the tree takes 0–320 px, splitter 1 takes 320–324, showPane starts
			// at 324 and ends 164 px above the bottom, splitter 2 takes the next 4 px, and
			// sortPane fills the last 160 px.
			int treeHeight = 320;
			treePane = leftPane.CreateControl("div");
		   	treePane.ID = GetTreePaneId(poBuilder);
			treePane.Style["position"] = "absolute";
			treePane.Style["top"] = "0px";
			treePane.Style["height"] = treeHeight.ToString(CultureInfo.InvariantCulture) + "px";
			treePane.Style["left"] = "0px";
			treePane.Style["right"] = "0px";

			// Computed ahead of time because split1 must name its lower pane before showPane is
			// created.
			string showPaneId = GetShowDsPaneId(poBuilder);

			HorizontalSplitter split1 = new HorizontalSplitter(owner);
			leftPane.Controls.Add(split1);
			split1.SplitterHeight = splitWidth;
			split1.ID = poBuilder.Id + "main_h_splitter";
			split1.Style["left"] = "0px";
			split1.Style["right"] = "0px";
			// Each side of the splitter keeps at least 40 px while being dragged.
			split1.AboveMinHeight = 40;
			split1.BelowMinHeight = 40;
			split1.AboveId = treePane.ID;
			split1.BelowId = showPaneId;
			split1.AboveDock = HSPanelDocking.Top;
			// The tree keeps its top dock and the show pane fills the rest, so dragging resizes
			// both.
			split1.BelowDock = HSPanelDocking.Fill;
			split1.CreateContent(true);

			int sortPaneHeight = 160;
			showPane = leftPane.CreateControl("div");
		   	showPane.ID = showPaneId;
			showPane.Style["position"] = "absolute";
			showPane.Style["left"] = "0px";
			showPane.Style["right"] = "0px";
			showPane.Style["top"] = (treeHeight + splitWidth).ToString(CultureInfo.InvariantCulture) + "px";
			showPane.Style["bottom"] = (sortPaneHeight + splitWidth).ToString(CultureInfo.InvariantCulture) + "px";
			showPane.AddClass("aql_prop_pane");

			string sortPaneId = GetSortDsPaneId(poBuilder);

			HorizontalSplitter split2 = new HorizontalSplitter(owner);
			leftPane.Controls.Add(split2);
			split2.SplitterHeight = splitWidth;
			split2.ID = poBuilder.Id + "prop_h_splitter";
			split2.Style["left"] = "0px";
			split2.Style["right"] = "0px";

			split2.AboveMinHeight = 40;
			split2.BelowMinHeight = 40;
			split2.AboveId = showPane.ID;
			split2.BelowId = sortPaneId;
			// Here the show pane is the filling side and the sort pane stays docked at the bottom.
			split2.AboveDock = HSPanelDocking.Fill;
			split2.BelowDock = HSPanelDocking.Bottom;
			split2.CreateContent(true);

			sortPane = leftPane.CreateControl("div");
		   	sortPane.ID = sortPaneId;
			sortPane.Style["position"] = "absolute";
			sortPane.Style["left"] = "0px";
			sortPane.Style["right"] = "0px";
			sortPane.Style["bottom"] = "0px";
			sortPane.Style["height"] = sortPaneHeight.ToString(CultureInfo.InvariantCulture) + "px";
			sortPane.AddClass("aql_prop_pane");
		}

		private void CreateMainToolbar()
		{
			POToolBar lTBPO = new POToolBar(Owner, poBuilder);
			toolbarPane.Controls.Add(lTBPO);
			lTBPO.ShowDesignInfo = false;
			lTBPO.IconType = AlfaIconType.Small;
		    lTBPO.AddClass("po_toolbar_inline");
			// The !important flag lets this right offset override any right value set by the class
			// styles.
			lTBPO.Style["right"] = "400px !important";
			lTBPO.CreateContent(true);

			AlfaStrArray arry = poBuilder.ClassNames;

			// class combo
			Combobox cb = new Combobox(owner);
			toolbarPane.Controls.Add(cb);
            cb.ID = poBuilder.Id + "_clscmb";
            cb.ClientSelChangedFuncName = varName + ".ClassSelected";
			// An empty class list leaves the combo disabled with no items.
			if (arry.Count == 0)
				cb.Disabled = true;
			else
			{
				for (int i = 0; i < arry.Count; i++)
				{
					string cl = arry[i];
					// Item text is the class name; item value is its index as an invariant string.
					ValuePair item = cb.Items.AddItem(cl, i.ToString(CultureInfo.InvariantCulture));
					// Selects the class that matches the query's search-root class and points the
					// navigation and documentation buttons at it; with no query, nothing is
					// preselected.
					if (poBuilder.Query != null && cl == poBuilder.Query.SearchRoot.Class.Name)
					{
						item.Selected = true;
						AlfaButton but = poBuilder.RootButton.FindButtonByName("OnClassNavigation");
						if (but != null)
							but.ClassName = cl;
						but = poBuilder.RootButton.FindButtonByName("OnClassDocumentation");
						if (but != null)
							but.ClassName = cl;
					}	
				}
			}
			// Post-increment hands this combo the current tab index and advances the shared
			// counter.
			cb.TabIndex = tabIndex++;
			cb.CreateContent(true);
		}

		static string GetMainToolbarPaneId(AlfaPresentationAQLBuilder poBuilder)
		{
			// Each id helper appends a fixed suffix to the builder id. The initial layout and the
			// response handler both use these helpers, so they address the same elements.
			return poBuilder.Id + "_mainTollbarPanePane";
		}

		static string GetTreePaneId(AlfaPresentationAQLBuilder poBuilder)
		{
			return poBuilder.Id + "treePane";
		}

		static string GetRightPaneId(AlfaPresentationAQLBuilder poBuilder)
		{
			return poBuilder.Id + "_rightPane";
		}

		static string GetShowDsPaneId(AlfaPresentationAQLBuilder poBuilder)
		{
			return poBuilder.Id + "showPane";
		}

		static string GetSortDsPaneId(AlfaPresentationAQLBuilder poBuilder)
		{
			return poBuilder.Id + "sortPane";
		}

		/// <summary>
		/// Handles each pane independently. For the query tree, a full rebuild takes precedence
		/// over rebuilding single nodes; either one, or toolbar-only mode, triggers a refresh of
		/// the toolbar enablers at the end.
		/// </summary>
		public static void HandlePresentationResponse(IContentProvider anOwner, PresentationEvent ev)
		{
			AlfaPresentationAQLBuilder.Response r = (AlfaPresentationAQLBuilder.Response)ev.Arg;
			bool bSetEnablers = false;

			if (r.UpdateQueryTree)
			{
				// The temporary div carries the pane's id, so the content object targets the
				// existing pane and replaces its inner HTML instead of adding a new element.
				GenericControl parent = new GenericControl("div");
				parent.ID = GetTreePaneId(r.Builder);
				CreateSqlTree(anOwner, r.Builder, parent);
				ContentObject ee = anOwner.AddContentObject(parent.ID, parent, "");
				ee.HtmlInsertType = HtmlInsertType.InnerHtml;
				ee.HtmlSourceType = HtmlSourceType.InnerHtml;

				bSetEnablers = true;
			}
			else if (r.QueryNodesToRebuild.Count > 0)
			{
				// Only the listed nodes are re-rendered, and the tree control keeps the rest of
				// its state.
				for (int i = 0; i < r.QueryNodesToRebuild.Count; i++)
				{
					AlfaExplNode node = r.QueryNodesToRebuild[i];
					DesignTreeControl.RebuildNode(anOwner, r.Builder.QueryExplorer, node, r.Builder.PresQueryTree.Id);
				}
				bSetEnablers = true;
			}
			else if (r.Builder.CreateOnlyToolBar)
				bSetEnablers = true;

			if (r.UpdatePropTree)
			{
				GenericControl parent = new GenericControl("div");
				parent.ID = GetRightPaneId(r.Builder);
				CreatePropTree(anOwner, r.Builder, parent);
				ContentObject ee = anOwner.AddContentObject(parent.ID, parent, "");
				ee.HtmlInsertType = HtmlInsertType.InnerHtml;
				ee.HtmlSourceType = HtmlSourceType.InnerHtml;
			}
			else if (r.PropNodesToRebuild.Count > 0)
			{
				for (int i = 0; i < r.PropNodesToRebuild.Count; i++)
				{
					AlfaExplNode node = r.PropNodesToRebuild[i];
					DesignTreeControl.RebuildNode(anOwner, r.Builder.PropExplorer, node, r.Builder.PresPropTree.Id);
				}
			}

			if (r.UpdateShowDataset)
			{
				GenericControl parent = new GenericControl("div");
				parent.ID = GetShowDsPaneId(r.Builder);
				CreateShowPropDataset(anOwner, r.Builder, parent);
				ContentObject ee = anOwner.AddContentObject(parent.ID, parent, "");
				ee.HtmlInsertType = HtmlInsertType.InnerHtml;
				ee.HtmlSourceType = HtmlSourceType.InnerHtml;
			}
			if (r.UpdateSortDataset)
			{
				GenericControl parent = new GenericControl("div");
				parent.ID = GetSortDsPaneId(r.Builder);
				CreateSortPropDataset(anOwner, r.Builder, parent);
				ContentObject ee = anOwner.AddContentObject(parent.ID, parent, "");
				ee.HtmlInsertType = HtmlInsertType.InnerHtml;
				ee.HtmlSourceType = HtmlSourceType.InnerHtml;
			}

		    if (r.Menu != null)
		    {
			    // The menu tag is compared by reference; any tag other than the query tree is
			    // treated as belonging to the property tree.
			    if (r.Menu.Tag == r.Builder.PresQueryTree)
			    {
				    // Uses the explorer's currently selected node, so the menu is shown for that
				    // node.
				    string nodeId = r.Builder.QueryExplorer.SelectedNode.Id;
					DesignTreeControl.GetShowNodeMenuScript(anOwner, r.Menu, nodeId, r.Builder.PresQueryTree.Id, r.Builder.PresQueryTree.Id);
				}
			    else
			    {
				    string nodeId = r.Builder.PropExplorer.SelectedNode.Id;
					DesignTreeControl.GetShowNodeMenuScript(anOwner, r.Menu, nodeId, r.Builder.PresPropTree.Id, r.Builder.PresPropTree.Id);
			    }
		    }

			// The enabler script is added once, after all pane updates, so button states reflect
			// the rebuilt trees.
			if(bSetEnablers)
			{
				string script = POToolBar.GetEnablerScript(anOwner, r.Builder);
				anOwner.AddContentObject("", null, script);
			}
		}

		private static void CreateSqlTree(IContentProvider anOwner, AlfaPresentationAQLBuilder poBuilder, GenericControl aParent)
		{
			DesignTreeControl tree = new DesignTreeControl(anOwner, poBuilder.QueryExplorer, poBuilder.PresQueryTree.Id);
			aParent.Controls.Add(tree);
			// The tree's id equals the presentation tree id, which is also the id that RebuildNode
			// and the menu script use to find it.
			tree.ID = poBuilder.PresQueryTree.Id;
			tree.CreateContent(true);
		}

		private static void CreatePropTree(IContentProvider anOwner, AlfaPresentationAQLBuilder poBuilder, GenericControl aParent)
		{
			DesignTreeControl tree = new DesignTreeControl(anOwner, poBuilder.PropExplorer, poBuilder.PresPropTree.Id);
			aParent.Controls.Add(tree);
			tree.ID = poBuilder.PresPropTree.Id;
			tree.CreateContent(true);
		}

		private static void CreateShowPropDataset(IContentProvider anOwner, AlfaPresentationAQLBuilder poBuilder, GenericControl aParent)
		{
			// The grid gets no id of its own; the parent div supplies the pane id that response
			// updates replace.
			DataSetControl b1 = new DataSetControl(anOwner, poBuilder.ShowPropsDataset);
			aParent.Controls.Add(b1);
			b1.CreateContent(true);
		}

		private static void CreateSortPropDataset(IContentProvider anOwner, AlfaPresentationAQLBuilder poBuilder, GenericControl aParent)
		{
			DataSetControl b1 = new DataSetControl(anOwner, poBuilder.SortPropsDataset);
			aParent.Controls.Add(b1);
			b1.CreateContent(true);
		}
	}
}
