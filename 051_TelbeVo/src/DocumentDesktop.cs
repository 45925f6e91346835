/*
 * Builds the document desktop view: an optional folder tree on the left and a right panel holding
 * the data set grid, docked with a splitter between them. CreateContent registers a client-side
 * Explorer object, builds the tree when an explorer exists and passes both panels to
 * DockingSupport. HandleTreeEvent answers tree postbacks by updating node state, folder selection
 * or widths on the presentation object and then saving its settings. Some events also send back
 * fresh HTML that replaces an old node or the right panel. The static CommitSelection commits a
 * grid selection and refreshes the toolbar enabler script.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using PrideRen;
using PrideRen.Html;
using QuanoLix;
using ZendeLin;
using AlfaCore;
using System.Globalization;
using System.Threading;

namespace TelbeVo
{
    public class DocumentDesktop : POControl
	{
        public const string DesktopJsVarName = "_doc_desktop";
		protected AlfaDocumentDesktop poDesktop = null;
		protected AlfaDataSet ds = null;

		public DocumentDesktop(IContentProvider anOwner, AlfaDocumentDesktop anObj)
			: base(anOwner, anObj)
		{
			poDesktop = anObj;
			ds = anObj.DataSet;
			((AlfaHtmlControlCommonBase)this).ID = anObj.Id + "_doc";
			// The client variable name equals the control ID, and it is exposed through the
			// var_name attribute.
			varName = ((AlfaHtmlControlCommonBase)this).ID;
            base.Attributes["var_name"] = varName;
            ClassName = "explorer jsobj";
		}

		protected void AddEmbededScripts()
		{
			bool bIsMobile = owner.IsMobileBrowser;
			// The current culture is swapped for the invariant culture while the script is built.
			// It is restored in finally, so a failure leaves the thread's culture as it was.
			curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo(CultureInfo.InvariantCulture.LCID);
				StringBuilder sb = new StringBuilder();
				string s = "";
                // Example: for ID "d1_doc" this yields d1_doc = new Explorer("d1_doc", "d1",
                // "d1_doc", 200). The first and third arguments match because varName was taken
                // from the ID.
                s = string.Format("{0} = new Explorer(\"{0}\", \"{1}\", \"{2}\", {3})", new object[] { varName, poDesktop.Id, ((AlfaHtmlControlCommonBase)this).ID, 200 });
				sb.AppendLine(s);
				owner.AddContentObject("", null, sb.ToString());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = curCulture;
			}
		}

		public override void CreateContent(bool bInsertScript)
		{
			if (bInsertScript) AddEmbededScripts();

			// c0 stays null when there is no explorer. In that case no docking is done and the
			// right panel is pinned to left 0px.
			DocTreeControl c0 = null;
			if (poDesktop.Explorer != null)
			{
				int nTreeId = owner.GenerateTreeId();
				c0 = new DocTreeControl(owner, poDesktop, poDesktop.Explorer, nTreeId);
                c0.TreeToolBar = true;
				// Tab indexes are passed along: the tree starts at this control's index. The index
				// it ends at is stored here and on the presentation object's control, where
				// CreateRightPanelForEvent reads it back.
				c0.TabIndex = tabIndex;
				c0.CreateContent();
				tabIndex = c0.TabIndex;
                poDesktop.Control.RunTimeTabIndex = c0.TabIndex;
				((AlfaHtmlControlCommonBase)this).Controls.Add(c0);
			}

			GenericControl c1 = CreateRightPanel();
			if (c0 != null)
			{
				DockedControlsArry docArr = new DockedControlsArry(owner);
				// The tree is docked left at the stored ExplorerWidth, with the client call
				// TreeWidthChanged as its resize callback. The fill panel asks only for a left
				// splitter.
				docArr.AddDockedControl(c0, VSPanelDocking.Left, poDesktop.ExplorerWidth, varName + ".TreeWidthChanged()");
				docArr.AddFillControl(c1, true, false);
				DockingSupport.DockControls(this, docArr);
			}
            else
                ((GenericControl)c1).Style["left"] = "0px";
		}

		/// <summary>
		/// A wrapper div stretched from top 0 to bottom 0 that holds the view panel. Its horizontal
		/// offsets are set later by the docking code.
		/// </summary>
		public GenericControl CreateRightPanel()
		{
			GenericControl pnl = CreateControl("div");
			((AlfaHtmlControlCommonBase)pnl).ID = poDesktop.Id + "_rvwrapper";
			pnl.AddClass("rv_wrap");
			((GenericControl)pnl).Style["bottom"] = "0px";
			((GenericControl)pnl).Style["top"] = "0px";
			GenericControl child = CreateRightPanelForEvent();
			((AlfaHtmlControlCommonBase)pnl).Controls.Add(child);
			return pnl;
		}

        /// <summary>
        /// Also called alone by the CommitSelection tree event. Its fixed ID "idoc_objectview" lets
        /// the rebuilt HTML replace the old panel.
        /// </summary>
        public GenericControl CreateRightPanelForEvent()
		{
			if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(poDesktop.DataSet))
			{
				// Rows whose reference is in the desktop clipboard are disabled before the grid is
				// built.
				for (int i = 0; i < poDesktop.DataSet.Count; i++)
				{
					AlfaDataSetRow row = poDesktop.DataSet[i];
					if (poDesktop.Clipboard.Contains(row.Reference))
						row.IsEnabled = false;
				}
			}

			GenericControl pnl = new GenericControl(owner, "div");
			((AlfaHtmlControlCommonBase)pnl).ID = "idoc_objectview";
			pnl.ClassName = "viewpanel jsobj";
			if (owner.IsMobileBrowser)
			{
				((GenericControl)pnl).Style["-webkit-overflow-scrolling"] = "touch";
				((GenericControl)pnl).Style["overflow"] = "scroll";
			}
			((GenericControl)pnl).Style["left"] = "0px";
			((GenericControl)pnl).Style["top"] = "0px";

            // The grid is built from ds, captured in the constructor, while the clipboard loop
            // above reads poDesktop.DataSet directly.
            if (ds != null)
            {
                AlfaRefArray sels = ds.Selection;
                DataSetControl c = new DataSetControl(owner, poDesktop);
                c.DSType = "DocumentDesktop";
                // Numbering restarts from the index the tree stored, so a rebuild after an event
                // still continues after the tree.
                tabIndex = poDesktop.Control.RunTimeTabIndex;
                c.TabIndex = tabIndex++;
                c.CreateContent(true);
                tabIndex = c.TabIndex;
                ((AlfaHtmlControlCommonBase)pnl).Controls.Add(c);
                ((GenericControl)c).Style["display"] = "inline-block";
                ((GenericControl)c).Style["position"] = "absolute";
                ((GenericControl)c).Style["top"] = "0px";
                ((GenericControl)c).Style["left"] = "0px";
                ((GenericControl)c).Style["right"] = "0px";
                ((GenericControl)c).Style["bottom"] = "0px";
                ((GenericControl)c).Style["margin"] = "0px";
                ((GenericControl)c).Style["border"] = "0px";
                // Only the first selected reference, if there is one, is passed to the client as
                // selectedItem.
                if (sels.Count > 0)
                    ((GenericControl)c).Attributes["selectedItem"] = sels[0].ToString();
            }
			return pnl;
		}

		/// <summary>
		/// tree_id is optional. If it is absent or not an integer, nTreeId stays 0. Each branch
		/// returns without saving when the node id does not resolve.
		/// </summary>
		public void HandleTreeEvent(PresentationEvent ev)
		{
			int nTreeId = 0;
			string strId = ev.XmlAttributes["tree_id"];
			if (!string.IsNullOrEmpty(strId))
				int.TryParse(strId, out nTreeId);
			switch (ev.Type)
			{
				case PresentationEventType.Explorer_ExpandNode:
					{
						ev.Type = PresentationEventType.None;

						string nodeId = (string)ev.Arg;
						AlfaExplNode node = poDesktop.CollapseNode(nodeId);
						if (node == null)
							return;
						poDesktop.SaveSettings();
					}
					break;
				case PresentationEventType.Explorer_CollapseNode:
					{
						string nodeId = (string)ev.Arg;
						AlfaExplNode currNode = poDesktop.Explorer.SelectedNode;
						AlfaExplNode node = poDesktop.CollapseNode(nodeId);
						if (node == null)
							return;
						poDesktop.SaveSettings();
						// A temporary TreeControl renders only the changed node. That node is sent
						// back to replace the node's existing outer HTML.
						TreeControl tc = new TreeControl(owner, poDesktop, poDesktop.Explorer, nTreeId);
						GenericControl nodeCtrl = tc.CreateTreeNode(this, node);
						ContentObject co = Owner.AddContentObject(((AlfaHtmlControlCommonBase)nodeCtrl).ID, nodeCtrl, "");
						co.HtmlInsertType = HtmlInsertType.OuterHtml;
					}
					break;
				case PresentationEventType.DoubleClick:
				case PresentationEventType.Explorer_SelectNode:
					{
						ev.Type = PresentationEventType.None;

						string nodeId = (string)ev.Arg;
						AlfaExplNode node = poDesktop.ExpandNode(nodeId);
						if (node == null)
							return;
						poDesktop.SaveSettings();
					}
					break;
				case PresentationEventType.CommitSelection:
					{
						// The argument names the folder to select. The rebuilt right panel then
						// replaces the old one by its fixed ID.
						string s = (string)ev.Arg;
						poDesktop.SelectFolder(s);
						poDesktop.SaveSettings();
						GenericControl pnl = CreateRightPanelForEvent();
						ContentObject co = owner.AddContentObject(((AlfaHtmlControlCommonBase)pnl).ID, pnl, "");
						co.HtmlInsertType = HtmlInsertType.OuterHtml;
					}
					break;
                case PresentationEventType.Explorer_ChangeWidth:
                    string sizes = (string)ev.Arg; //Explorer width and Saved width
                    AlfaStrArray widthArray = new AlfaStrArray(sizes, ",");

                    // The argument is split on commas and must give exactly two values. For
                    // example, "250,200" sets ExplorerWidth 250 and SavedWidth 200. int.Parse
                    // throws on a non-numeric part.
                    if (widthArray.Count != 2)
                        return;

                    poDesktop.ExplorerWidth = int.Parse(widthArray[0]);
                    poDesktop.SavedWidth = int.Parse(widthArray[1]);

                    poDesktop.SaveSettings();
		            break;
			}
		}

        /// <summary>
        /// The cast throws unless Sender is an AlfaDocumentDesktop. The shared data set logic
        /// commits the selection before settings are saved, and toolbar script is sent only when
        /// the document has a toolbar.
        /// </summary>
        public static void CommitSelection(IContentProvider cp, PresentationEvent ev)
        {
            AlfaDocumentDesktop document = (AlfaDocumentDesktop)ev.Sender;

            DataSetControlBase.CommitSelection(cp, ev);

            document.SaveSettings();

            if (document.HasToolBar)
            {
                string enablerScript = POToolBar.GetEnablerScript(cp, document);
                cp.AddContentObject("", null, enablerScript);
            }
        }
	}
}
