using System;
using System.Globalization;

using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;

namespace TelbeVo
{
    /// <summary>
    /// Control displays Guide Page Designer view.
    /// </summary>
    public class GPDesignerControl : POControl
    {
        /// <summary>
        /// JavaScript client script variable (object) name.
        /// </summary>
        public const string JsVarName = "js_GPD";

        /// <summary>
        /// Tab index for project selector combobox.
        /// </summary>
        public const int PrjSelectorTabIndex = 100;

        /// <summary>
        /// Tab index for controls tree view.
        /// </summary>
        public const int TreeTabIndex = 200;

        /// <summary>
        /// Tab index for properties grid view.
        /// </summary>
        public const int GridTabIndex = 3000;

        /// <summary>
        /// Width of splitter between editor left panel and right panel.
        /// </summary>
        public const int SplitterWidth = 4;

        /// <summary>
        /// Width of Explorer panel.
        /// </summary>
        public const int TreeWidth = 300;

        /// <summary>
        /// Reference to Guide Page Designer object.
        /// </summary>
        ZendeLin.GPDesigner designer = null;

        /// <summary>
        /// Width of the grid panel.
        /// </summary>
        int gridWidth = TreeWidth;

        /// <summary>
        /// Height of the error panel.
        /// </summary>
        int errPaneHeight = 120;

        /// <summary>
        /// Splitter between upper panel and error panel.
        /// </summary>
        HorizontalSplitter errSplitter = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="anOwner">Parent content provider.</param>
        /// <param name="aDesigner">Reference to the Guide Page Designer object.</param>
        public GPDesignerControl(TelbeVo.IContentProvider anOwner, ZendeLin.GPDesigner aDesigner)
            : base(anOwner, aDesigner)
        {
            designer = aDesigner;
            AddClass("gpd_main_div");
            // The designer control itself takes tab index 10, before the project selector at 100.
            this.tabIndex = 10;
        }

        /// <summary>
        /// Creates embedded content of the designer control.
        /// </summary>
        /// <param name="bInsertScript">Insert script or not.</param>
        public override void CreateContent(bool bInsertScript)
        {
            // Pane ids start with the designer Id, so several designers on one page get distinct
            // ids.
            string upperPaneId = designer.Id + "upper_pane";
            GenericControl containerPane = CreateControl("div");
            containerPane.AddClass("gdp_upper_pane");
            containerPane.ID = upperPaneId;
            
            containerPane.Style["position"] = "absolute";
            containerPane.Style["top"] = "0px";
            containerPane.Style["bottom"] = "0px";
            containerPane.Style["left"] = "0px";
            containerPane.Style["right"] = "0px";

            GenericControl menuPanel = containerPane.CreateControl("div");
            menuPanel.AddClass("gpd_menu_pane");
            menuPanel.Style["top"] = "0px";
            menuPanel.Style["height"] = "30px";
            menuPanel.Style["left"] = "0px";
            menuPanel.Style["right"] = "0px";
            // The menu strip is 30px high; tree, view pane and grid start at top 30px to sit below
            // it.
            FillMenu(menuPanel);

            DesignTreeControl designerTreeControl = CreateTree(designer, this.owner, containerPane);

            GenericControl htmlViewControl = containerPane.CreateControl("div");
            // Same value as GPDesignerContentHelper.ViewPaneId.
            htmlViewControl.ID = "_gpdviewpane";
            htmlViewControl.AddClass("gpd_html_view");
            htmlViewControl.Style["position"] = "absolute";
            htmlViewControl.Style["top"] = "30px";
            htmlViewControl.Style["bottom"] = "0px";

            PropertyGridControl pgrid = new PropertyGridControl(owner, designer.Grid);
            containerPane.Controls.Add(pgrid);
            pgrid.ID = designer.GridId;
            // The grid content is created before its position styles and tab index are set.
            pgrid.CreateContent(true);

            pgrid.Style["position"] = "absolute";
            pgrid.Style["top"] = "30px";
            pgrid.Style["bottom"] = "0px";
            
            pgrid.SetTabIndexAttribute(GPDesignerControl.GridTabIndex);

            DockedControlsArry docking = new DockedControlsArry(this.owner);
            // Docking order: tree on the left at TreeWidth, view pane filling the middle, grid on
            // the right at gridWidth (300 by default).
            docking.AddDockedControl(designerTreeControl, VSPanelDocking.Left, TreeWidth, "");
            docking.AddFillControl(htmlViewControl, true, true);
            docking.AddDockedControl(pgrid, VSPanelDocking.Right, gridWidth, "");

            // Docking is applied after all three panes are registered.
            DockingSupport.DockControls(containerPane, docking);
            
            // Above and below panes:
            string errPaneId = designer.Id + "err_pane";

            errSplitter = new HorizontalSplitter(this.owner);
            this.Controls.Add(errSplitter);
            errSplitter.SplitterHeight = GPDesignerControl.SplitterWidth;
            errSplitter.ID = designer.Id + "err_splitter";
            errSplitter.Style["left"] = "0px";
            errSplitter.Style["right"] = "0px";

            errSplitter.AboveMinHeight = 40;
            errSplitter.BelowMinHeight = 30;
            errSplitter.AboveId = upperPaneId;
            // The splitter refers to both panes by id; errPaneId must match the id given to
            // errPane below.
            errSplitter.BelowId = errPaneId;

            errSplitter.AboveDock = HSPanelDocking.Fill;
            errSplitter.BelowDock = HSPanelDocking.Bottom;
            // The splitter content is created before display is set to none, so the splitter is
            // built but rendered hidden.
            errSplitter.CreateContent(true);

            // For the debug:
            errSplitter.Style["display"] = "none";

            GenericControl errPane = CreateControl("div");
            errPane.ID = errPaneId;
            errPane.AddClass("gpd_error_div");
            errPane.Style["position"] = "absolute";
            errPane.Style["left"] = "0px";
            errPane.Style["right"] = "0px";
            errPane.Style["bottom"] = "0px";
            // Height is written with the invariant culture, e.g. 120 gives "120px".
            errPane.Style["height"] = this.errPaneHeight.ToString(CultureInfo.InvariantCulture) + "px";

            // For the debug:
            errPane.Style["display"] = "none";
            
            // The error table is created inside the error pane and so is hidden with it.
            GPDesignerContentHelper.CreateErrorTable(errPane);

            // The script uses errSplitter.JsVarName, so it must be added only after the splitter
            // is created above.
            if (bInsertScript)
                AddEmbededScripts();
        }

        /// <summary>
        /// Creates the designer explorer tree control.
        /// </summary>
        /// <param name="designer">Reference to the Guide Page Designer object.</param>
        /// <param name="contProvider">Content provider.</param>
        /// <param name="aParentControl">Parent content control.</param>
        /// <returns>Created tree control.</returns>
        public static DesignTreeControl CreateTree(ZendeLin.GPDesigner designer, TelbeVo.IContentProvider contProvider, GenericControl aParentControl)
        {
            // The tree is given the designer Id and the Explorer model.
            DesignTreeControl treeControl = new DesignTreeControl(contProvider, designer.Explorer, designer.Id);
            if (aParentControl != null)
                aParentControl.Controls.Add(treeControl);
            // The tree's id comes from the designer, so client code can find it through
            // designer.ExplorerId.
            treeControl.ID = designer.ExplorerId;
            treeControl.SetTabIndexAttribute(TreeTabIndex);
            // Tab index is set both as an attribute and as a property, with the same value.
            treeControl.TabIndex = TreeTabIndex;
            treeControl.CreateContent(true);

            treeControl.Style["position"] = "absolute";
            treeControl.Style["top"] = "30px";
            treeControl.Style["bottom"] = "0px";
            treeControl.AddClass("gpd_tree");
            return treeControl;
        }

        /// <summary>
        /// Fills menu with item buttons.
        /// </summary>
        /// <param name="aMenuDiv">Parent menu div control.</param>
        private void FillMenu(GenericControl aMenuDiv)
        {
            GenericControl cmbCaption = null;

            #region Main toolbar with Project list:

            POToolBar toolBar = new POToolBar(Owner, designer);
            aMenuDiv.Controls.Add(toolBar);
            toolBar.ShowDesignInfo = false;
            toolBar.IconType = AlfaIconType.Medium;
            toolBar.AddClass("po_toolbar_inline");
            // The toolbar stops 400px from the right, keeping room for the project selector and
            // its caption.
            toolBar.Style["right"] = "400px !important";

            toolBar.CreateContent(true);

            GenericControl prjCombo = GPDesignerContentHelper.CreateProjectsCombo(owner, designer, aMenuDiv);
            // This sets this control's tabIndex to 101, replacing the 10 set in the constructor;
            // the combo itself keeps 100.
            tabIndex = GPDesignerControl.PrjSelectorTabIndex + 1;

            cmbCaption = aMenuDiv.CreateControl("span");            
            cmbCaption.AddClass("gpd_selprjcapt");
            cmbCaption.InnerText = AlfaCore.Tr.Translate("Select Guide Page Project:");
            #endregion Main toolbar with Project list.
        }

        /// <summary>
        /// Inserts embebded JavaScript object for PropertyGrid and GuidePageDesigner.
        /// </summary>
        private void AddEmbededScripts()
        {
            // The client GPDesigner is built with its variable name, this control id, the designer
            // Id and the splitter's client object.
            string script = Environment.NewLine + JsVarName + " = new GPDesigner(\"" + JsVarName + "\", \"" + this.ID + "\", \"" + designer.Id + "\"," + errSplitter.JsVarName + ");" + Environment.NewLine;
            this.owner.AddContentObject("", null, script);
        }
    }
}
