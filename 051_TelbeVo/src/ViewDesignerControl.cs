using System.Globalization;
using System.Text;
using System.Threading;
using PrideRen;
using PrideRen.Html;
using ZendeLin;

namespace TelbeVo
{
    /// <summary>
    /// View designer view: the designer's tree docked on the left, its property grid filling the
    /// rest (as DesignerControlBase lays out the other designers), with the script that creates the
    /// browser-side ViewDesigner. AlfaWebViewDesigner is an AlfaPresentationDesigner, not a
    /// WebDesignerBase, so it is laid out here.
    /// </summary>
    public class ViewDesignerControl : POControl
    {
        protected int treeWidth = 500;
        protected AlfaWebViewDesigner designer = null;

        public ViewDesignerControl(IContentProvider anOwner, AlfaWebViewDesigner anObj) : base(anOwner, anObj)
        {
            designer = anObj;
            Style["overflow"] = "auto";
            ID = designer.Id;
            varName = designer.Id + "_app";
            ClassName = "po jsobj";
        }

        public override void CreateContent(bool bInsertScript)
        {
            DesignTreeControl tree = new DesignTreeControl(owner, designer.Explorer, designer.Id);
            tree.ID = designer.ExplorerId;
            tree.Style["position"] = "absolute";
            tree.Style["top"] = "0px";
            tree.Style["bottom"] = "0px";
            this.Controls.Add(tree);
            tree.CreateContent(true);

            PropertyGridControl grd = new PropertyGridControl(owner, designer.Grid);
            this.Controls.Add(grd);
            grd.ID = designer.Grid.Id;
            grd.Style["position"] = "absolute";
            grd.Style["top"] = "0px";
            grd.Style["bottom"] = "0px";
            grd.SetTabIndexAttribute(3000);
            grd.CreateContent(true);

            DockedControlsArry dc = new DockedControlsArry(owner);
            dc.AddDockedControl(tree, VSPanelDocking.Left, this.treeWidth, "");
            dc.AddFillControl(grd, true, false);
            DockingSupport.DockControls(this, dc);

            if (bInsertScript)
                this.AddEmbededScripts();
        }

        protected void AddEmbededScripts()
        {
            curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Format("{0} = new ViewDesigner(\"{0}\", \"{1}\", \"{2}\");", varName, ID, designer.Id));
                owner.AddContentObject("", null, sb.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }
    }
}
