/*
 * Registers a client-side ADIFDesigner object for this control: AddEmbededScripts formats one
 * script line from varName, ID and designer.Id and passes it to the owner as content.
 */
using System.Text;
using System.Threading;
using System.Globalization;

using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Html;
using ZendeLin;

namespace TelbeVo
{
	public class ADIFDesignerControl : DesignerControlBase
	{
        public ADIFDesignerControl(IContentProvider anOwner, AlfaADIFDesigner anObj) : base(anOwner, anObj)
        {

        }

        protected override void AddEmbededScripts()
        {
            // The current culture is cloned into curCulture first, so the finally block can
            // restore it even if formatting or AddContentObject throws.
            curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(127);

                StringBuilder aEvents = new StringBuilder();
                string aScr = "";
                // With varName "js_a", ID "c1" and designer.Id "7", this yields js_a = new
                // ADIFDesigner("js_a", "c1", "7");
                aScr = string.Format("{0} = new ADIFDesigner(\"{0}\", \"{1}\", \"{2}\");", varName, ID, designer.Id);
                aEvents.AppendLine(aScr);
                owner.AddContentObject("", null, aEvents.ToString());
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }

    }
}
