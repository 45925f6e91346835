/*
 * Emits the script that creates the client-side PMDesigner object from the script variable name,
 * the element ID and the designer's Id, building the text under a fixed culture and then restoring
 * the caller's.
 */
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using PrideRen.Html;
using System.Globalization;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;

namespace TelbeVo
{
    public class PMDesignerControl : DesignerControlBase
    {
        public PMDesignerControl(IContentProvider anOwner, AlfaPMDesigner anObj) : base(anOwner, anObj)
        {            
        }

        protected override void AddEmbededScripts()
        {
            // A clone of the current culture is kept so the finally block can put it back even if
            // building the script throws.
            curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(0x7f);
                StringBuilder sbScript = new StringBuilder();
                string sCreateScript = "";
                sCreateScript = string.Format("{0} = new PMDesigner(\"{0}\", \"{1}\", \"{2}\");", new string[] { varName, ID, designer.Id });
                sbScript.AppendLine(sCreateScript);
                owner.AddContentObject("", null, sbScript.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }
    }
}
