/*
 * Lays out a property selector as a tree pane on top, a horizontal splitter and a property dataset
 * pane at the bottom, and emits the client ClassPropSelector script. Pane and tree IDs are the
 * selector Id plus fixed suffixes. This lets the static HandlePresentationResponse build fresh
 * panes with the same IDs and send them as inner-HTML replacements instead of recreating the whole
 * control.
 */
using System;
using System.Threading;
using System.Web;
using System.Web.UI;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace TelbeVo {
  public class ClassPropSelectorControl: POControl {
    const int DefaultPropPaneHeight = 270;

    ClassPropertySelector poSelector = null;
    GenericControl treePane = null;
    GenericControl propPane = null;
    int         propPaneHeight = DefaultPropPaneHeight;
    int splitWidth = 4;

    public ClassPropSelectorControl(IContentProvider anOwner, ClassPropertySelector anObj) : base(anOwner, anObj) {
      this.poSelector = anObj;
      this.ID = anObj.Id;
      varName = anObj.Id;
      AddClass("clprpsel_control");

      var control = anObj.Control;
            // Without a control, the property pane defaults to 270px. Otherwise it takes half the
            // height left after the splitter; for example, a height of 500 gives (500 - 4) / 2 =
            // 248px.
            this.propPaneHeight = control != null ? (control.Height - this.splitWidth) / 2: DefaultPropPaneHeight;
    }


    private static string GetTreeId(AlfaPresentationObject presObj) { return presObj.Id + "_prptree"; }
    private static string GetTreePaneId(AlfaPresentationObject presObj) { return presObj.Id + "_treePane"; }
    private static string GetPropPaneId(AlfaPresentationObject presObj) { return presObj.Id + "_propPane"; }

    public override void CreateContent(bool bInsertScript) {
      CreateLayout();
      
      // CreateLayout has to run first, because the tree and dataset are added to the treePane and
      // propPane it assigns, and both are null before it runs.
      CreateTree(this.owner, this.poSelector, this.treePane);
      CreatePropDataset(this.owner, this.poSelector, this.propPane);
      if (bInsertScript) {
        AddEmbededScripts();
      }
  }


    private void CreateLayout() {
      treePane = CreateControl("div");
      treePane.ID = GetTreePaneId(poSelector);
      treePane.Style["position"] = "absolute";
      treePane.Style["top"] = "0px";
      // The tree pane ends where the splitter begins: with a 248px property pane and a 4px
      // splitter, its bottom is 252px.
      treePane.Style["bottom"] = (this.propPaneHeight + this.splitWidth).ToString(CultureInfo.InvariantCulture) + "px";
      treePane.Style["left"] = "0px";
      treePane.Style["right"] = "0px";

      var hs = new HorizontalSplitter(owner);
      Controls.Add(hs);
      hs.SplitterHeight = this.splitWidth;
      hs.ID = poSelector.Id + "main_h_splitter";
      hs.Style["left"] = "0px";
      hs.Style["right"] = "0px";
      // Each side keeps at least 40px. The tree pane fills the space and the property pane docks
      // to the bottom. The splitter refers to panes by ID, so the below ID can be set before the
      // property pane exists.
      hs.AboveMinHeight = 40;
      hs.BelowMinHeight = 40;
      hs.AboveId = treePane.ID;
      hs.BelowId = GetPropPaneId(poSelector);
      hs.AboveDock= HSPanelDocking.Fill;
      hs.BelowDock = HSPanelDocking.Bottom;
      hs.CreateContent(true);

      this.propPane = CreateControl("div");
      this.propPane.ID = GetPropPaneId(poSelector);
          this.propPane.Style["position"] = "absolute";
          this.propPane.Style["left"] = "0px";
          this.propPane.Style["right"] = "0px";
          this.propPane.Style["bottom"] = "0px";
      // Unlike the tree pane, this pane has a fixed height that matches the space reserved below
      // the splitter.
      this.propPane.Style["height"] = this.propPaneHeight.ToString(CultureInfo.InvariantCulture) + "px";

      this.propPane.AddClass("clprpsel_prop_pane");
    }


    protected void AddEmbededScripts() {
      // No script is emitted without a selector.
      if (this.poSelector != null) {
        var bMobile = owner.IsMobileBrowser;

        curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
        try {
          Thread.CurrentThread.CurrentCulture = new CultureInfo(CultureInfo.InvariantCulture.LCID);
 
          String varScriptMain = string.Format("{0} = new ClassPropSelector(\"{0}\", \"{1}\", \"{2}\");", varName, poSelector.Id, ID);

          owner.AddContentObject("", null, varScriptMain);
        }
        finally {
          Thread.CurrentThread.CurrentCulture = curCulture;
        }
      }
    }

    public static void HandlePresentationResponse(IContentProvider anOwner, PresentationEvent ev) {
      var resp = (ClassPropertySelector.Response) ev.Arg;

      // The new pane reuses the existing property pane ID. The InnerHtml insert and source types
      // make the content object replace that pane's inner HTML rather than add a new element.
      if (resp.UpdateDataset) {
        var pane = new GenericControl("div");
        pane.ID = GetPropPaneId(resp.Selector);
        CreatePropDataset(anOwner, resp.Selector, pane);

        var cob = anOwner.AddContentObject(pane.ID, pane, "");
        cob.HtmlInsertType = HtmlInsertType.InnerHtml;
        cob.HtmlSourceType = HtmlSourceType.InnerHtml;
      }

      // A full tree rebuild takes precedence; the listed nodes are rebuilt one by one only when no
      // full rebuild is requested.
      if (resp.RebuildPropTree) RebuildTree(anOwner, resp.Selector);
      else if(resp.NodesToRebuild.Count > 0) {
        for (int i = 0; i < resp.NodesToRebuild.Count; i++) {
          AlfaExplNode nodeToRebuild = resp.NodesToRebuild[i];
          DesignTreeControl.RebuildNode(anOwner, resp.Selector.PropsExplorer, nodeToRebuild, resp.Selector.Id);
        }
      }

      if (resp.Menu != null) {
        // The menu is shown for the explorer's currently selected node and is addressed through
        // the fixed tree ID.
        string nodeID = resp.Selector.PropsExplorer.SelectedNode.Id;
        DesignTreeControl.GetShowNodeMenuScript(anOwner, resp.Menu, nodeID, GetTreeId(resp.Selector), resp.Selector.Id);
      }
    }

    static   private void RebuildTree(IContentProvider anOwner, ClassPropertySelector poSelector) {
      var pane = new GenericControl("div");
      pane.ID = GetTreePaneId(poSelector);

      CreateTree(anOwner, poSelector, pane);

      var cob = anOwner.AddContentObject(pane.ID, pane, "");
      cob.HtmlInsertType = HtmlInsertType.InnerHtml;
      cob.HtmlSourceType = HtmlSourceType.InnerHtml;
    }

    private static void CreateTree(IContentProvider anOwner, ClassPropertySelector poSelector, GenericControl aParent) {
      var tree = new DesignTreeControl(anOwner, poSelector.PropsExplorer, poSelector.Id);
      aParent.Controls.Add(tree);
      // The tree gets its fixed ID before CreateContent, which keeps it equal to the ID later
      // passed to GetShowNodeMenuScript.
      tree.ID = GetTreeId(poSelector);
      tree.CreateContent(true);
    }

    private static void CreatePropDataset(IContentProvider anOwner, ClassPropertySelector poSelector, GenericControl aParent) {
      var dsCtrl = new DataSetControl(anOwner, poSelector.PropsDataset);
      aParent.Controls.Add(dsCtrl);
      dsCtrl.CreateContent(true);
    }

  }
}
