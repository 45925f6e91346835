/*
 * Designer control for the utilities designer; its only behavior here is emitting client script
 * that constructs UtilDesigner with the script variable name, the control ID and the designer Id.
 */
using System.Text;
using PrideRen.Html;

namespace TelbeVo
{
	using QuanoLix;
	using PrideRen;
	using System.Globalization;
	using System.Threading;
	public class UtilDesignerControl : DesignerControlBase
	{
		public UtilDesignerControl(IContentProvider anOwner, ZendeLin.AlfaUtilitiesDesigner anObj)
			: base(anOwner, anObj)
		{
        }

        protected override void AddEmbededScripts()
        {
            curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                // The thread culture is switched to LCID 127 for the formatting and restored in
                // finally, the same pattern as the tree diagram control.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(127);
                StringBuilder sToAdd = new StringBuilder();
                string str = "";
                str = string.Format("{0} = new UtilDesigner(\"{0}\", \"{1}\", \"{2}\");",
                   varName, ID, designer.Id);
                sToAdd.AppendLine(str);
                owner.AddContentObject("", null, sToAdd.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }
    }
}
