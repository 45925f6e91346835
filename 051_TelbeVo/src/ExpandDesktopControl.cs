/*
 * Renders an AlfaExpandDesktop as a scrollable block: one clickable tile per module, or a
 * translated license warning when there are none, followed by a shape div holding a file-manager
 * icon. CreateContent enables keyboard navigation and uses up one tab index per module. When
 * asked, it calls AddEmbededScripts, which registers a client ExpandDesktop object named after the
 * desktop id.
 */
using AlfaCore;
using AlfaCore.Design;
using ZendeLin;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace TelbeVo
{
	public class ExpandDesktopControl : POControl
	{
		protected AlfaExpandDesktop expand = null;

		public ExpandDesktopControl(IContentProvider anOwner, AlfaExpandDesktop anObj)
			: base(anOwner, anObj)
		{
			expand = anObj;
			Style["overflow"] = "auto";
			// ID is the desktop id and varName appends "_app", e.g. "d1" gives "d1_app".
			this.ID = expand.Id;
			this.varName = expand.Id + "_app";
			this.ClassName = "po jsobj";
		}

		protected void AddEmbededScripts()
		{
			// Switches the thread culture to the one built from LCID 127 while the script is
			// built, and restores the cloned original in finally so an exception cannot leave it
			// changed.
			curCulture = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
			try
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(127);
				System.Text.StringBuilder script = new System.Text.StringBuilder();
				string line = "";

				// Since the constructor set ID from expand.Id, the second and third arguments are
				// the same unless ID is changed later.
				line = string.Format("{0} = new ExpandDesktop(\"{0}\", \"{1}\", \"{2}\");",
					varName, ID, expand.Id);
				script.AppendLine(line);
				owner.AddContentObject("", null, script.ToString());
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
			}
		}

		public override void CreateContent(bool bInsertScript)
		{
			ClientKeyNavHelper.EnableKeyNavigation(this, "ckn_poapp", Tr.Translate("Expand Desktop"));
			if (expand.Modules.Count > 0)
			{
				for (int i = 0; i < expand.Modules.Count; i++)
				{
					AlfaExpandModule module = expand.Modules[i];
					GenericControl span = CreateControl("div");
					span.ClassName = "expand-module";
					if (!string.IsNullOrEmpty(module.Hint))
						span.Tooltip = module.Hint;

					GenericControl a = span.CreateControl("a");
					a.ClassName = "exp_module_link";
					a.Attributes["href"] = "javascript:;";
					// Each link's id is the module name, and the first link's id is stored as
					// focus_ctrl on the container.
					a.ID = module.Name;
					// Post-increment: the link takes the current tabIndex and the counter moves on
					// for the next module.
					a.Attributes["tabindex"] = (tabIndex++).ToString();
					if (i == 0) Attributes["focus_ctrl"] = a.ID;

					GenericControl tbl = a.CreateControl("table");
					tbl.ClassName = "app_expl_item_t";
					GenericControl tr = tbl.CreateControl("tr");
					GenericControl td = tr.CreateControl("td");
					td.Style["text-align"] = "center";
					GenericControl img2 = td.CreateControl("img");
					img2.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath(module.Picture);
					tr = tbl.CreateControl("tr");
					td = tr.CreateControl("td");
					td.Style["text-align"] = "center";
					td.InnerText = module.Caption;
				}
			}
			else
			{
				// With no modules there are no links and no focus_ctrl attribute; a warning table
				// is shown instead.
				GenericControl warnTbl = CreateControl("table");
				warnTbl.AddClass("no_license");
				GenericControl tr = warnTbl.CreateControl("tr");
				GenericControl warnTd = tr.CreateControl("td");
				warnTd.InnerText = Tr.Translate("You do not have a license to use Briritor Expand Web.");
			}

			// The shape div is added in both branches.
			GenericControl mixmax = CreateControl("div");
			mixmax.ClassName = "shape";
			GenericControl tbl2 = mixmax.CreateControl("table");
			tbl2.Style["width"] = "100%";
			tbl2.Style["height"] = "100%";
			tbl2.ClassName = "app_expl_item_t";
			GenericControl tr2 = tbl2.CreateControl("tr");
			GenericControl td2 = tr2.CreateControl("td");
			td2.Style["text-align"] = "center";
			GenericControl img = td2.CreateControl("img");
			img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("file_manager.png");

			if (bInsertScript)
			{
				AddEmbededScripts();
			}
		}
	}
}
