/*
 * Emits the script that creates the client-side ReportDesigner, passing the variable name, the
 * element ID and the designer ID. The thread culture is swapped for a fixed culture while the
 * script is formatted. The finally block restores the cloned original even if AddContentObject
 * throws.
 */
using System.Text;
using ZendeLin;
using PrideRen.Html;

namespace TelbeVo {
    public class ReportDesignerControl : DesignerControlBase {


        public ReportDesignerControl(IContentProvider anOwner, AlfaReportDesigner anObj)
            : base(anOwner, anObj) {
        }

        protected override void AddEmbededScripts() {
            curCulture = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            try {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(127);

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                string js = "";

                js = string.Format("{0} = new ReportDesigner(\"{0}\", \"{1}\", \"{2}\");", this.varName, this.ID, this.designer.Id);
                sb.AppendLine(js);

                owner.AddContentObject("", null, sb.ToString());
            }
            finally {
                System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }
    }
}
