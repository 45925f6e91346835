/*
 * Renders an application view as one clickable tile per explorer of the presentation application,
 * each tile linking to that explorer's view, and can append the script that creates the
 * client-side POApplication object. The constructor fixes the element ID and script variable name
 * from the application's Id, and CreateContent and AddEmbededScripts rely on both.
 */
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using PrideRen;
using PrideRen.Html;
using System.Globalization;
using AlfaCore;
using QuanoLix;

namespace TelbeVo
{
    public class POApplication : POControl
    {
        protected AlfaPresentationApplication poApp = null;

        public POApplication(IContentProvider anOwner, AlfaPresentationApplication anObj)
            : base(anOwner, anObj)
        {
            poApp = anObj;
            Style["overflow"] = "auto";
            ID = poApp.Id;
            // For example, an application Id of "app1" gives the variable "app1_app", which is
            // both the variable the generated script assigns and its first constructor argument.
            varName = poApp.Id + "_app";
            ClassName = "po jsobj";
        }

        protected void AddEmbededScripts()
        {
            curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                // The thread culture is switched only while the script text is built, then
                // restored from the clone in finally.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(0x7f);
                StringBuilder sbScript = new StringBuilder();
                string sCreateScript = "";
                sCreateScript = string.Format("{0} = new POApplication(\"{0}\", \"{1}\", \"{2}\");", new string[] { varName, ID, poApp.Id });
                sbScript.AppendLine(sCreateScript);
                owner.AddContentObject("", null, sbScript.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }

        public override void CreateContent(bool bInsertScript)
        {
            ClientKeyNavHelper.EnableKeyNavigation(this, "ckn_poapp", Tr.Translate("Application View"));

            for (int i = 0; i < poApp.Explorers.Count; i++)
            {
                AlfaExplorerDef explDef = poApp.Explorers[i].ExplorerDef;
                var actionInfo = new AlfaActionInfo("Navigate", ButtonOperation.Navigate);
                // The target view is named "Explorer:" plus the explorer definition's name, and
                // the link is built for the Application.aspx page.
                actionInfo.View = "Explorer:" + explDef.Name;
                string sNavLink = ControlRenderingHelper.CreateViewNavigationLink(owner, "Application.aspx", actionInfo, 0, null);
                GenericControl controlTable = CreateControl("div");
                controlTable.ClassName = "app_expl_item";
                GenericControl lnk = controlTable.CreateControl("a");
                lnk.Attributes["href"] = sNavLink;
                lnk.ID = explDef.RunTimeIdStr;
                // Each link takes the next tab index, so keyboard order follows the order of
                // poApp.Explorers.
                lnk.Attributes["tabindex"] = (tabIndex++).ToString();

                // Only the first tile's link ID is stored on the container as focus_ctrl; with no
                // explorers the attribute is never set.
                if (i == 0)
                    Attributes["focus_ctrl"] = lnk.ID;

                // Inside the link, a two-row table puts the icon above the caption, both centered.
                GenericControl grdTable = lnk.CreateControl("table");
                grdTable.ClassName = "app_expl_item_t";
                GenericControl grdTr = grdTable.CreateControl("tr");
                GenericControl grdTd = grdTr.CreateControl("td");
                grdTd.Style["text-align"] = "center";
                GenericControl grdCtrl = grdTd.CreateControl("img");
                grdCtrl.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("file_manager.png");

                grdTr = grdTable.CreateControl("tr");
                grdTd = grdTr.CreateControl("td");
                grdTd.Style["text-align"] = "center";
                grdTd.InnerText = poApp.Explorers[i].Caption;
            }

            // With bInsertScript false, no creation script is added.
            if (bInsertScript)
            {
                AddEmbededScripts();
            }
        }
    }
}
