/*
 * Renders a designer's view as a scrollable panel and, when scripts are requested, registers an
 * embedded script built under the invariant culture. The control's ID comes from the designer's
 * Id, and its client variable name adds the _app suffix.
 */
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Globalization;
using System.Threading;

using AlfaCore;
using ZendeLin;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public class CustomizeDesignerControl : POControl
    {
        protected AlfaCustomizeDesigner designer = null;

        public CustomizeDesignerControl(IContentProvider anOwner, AlfaCustomizeDesigner anObj):
            base(anOwner, anObj)
        {
            this.designer = anObj;
            this.Style["overflow"] = "auto"; 
            this.ID = designer.Id;
            this.varName = designer.Id + "_app";

			this.ClassName = "po jsobj";
        }

        protected void AddEmbededScripts()
        {
            // The current culture is cloned and restored in the finally block, so the thread
            // culture is reset even if registration throws. 127 is the invariant culture
            // identifier, so any text formatted in between uses invariant rules.
            this.curCulture = Thread.CurrentThread.CurrentCulture.Clone() as CultureInfo;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(127);

                StringBuilder cmds = new StringBuilder();

                owner.AddContentObject("", null, cmds.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }

        /// <summary>
        /// The ViewPanel wraps the designer's DesignView as an AlfaView; scripts are added after
        /// the panel is rendered, and only when bInsertScript is true.
        /// </summary>
        public override void CreateContent(bool bInsertScript)
        {
            ViewPanel vp = new ViewPanel(this.owner, this.designer.DesignView as AlfaView);
            vp.CreateContent(bInsertScript);
            this.Controls.Add(vp);

            if (bInsertScript)
                AddEmbededScripts();
        }
    }
}
