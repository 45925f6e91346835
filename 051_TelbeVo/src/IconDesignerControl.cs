using System.Globalization;
using System.Text;
using System.Threading;
using PrideRen.Html;
using ZendeLin;

namespace TelbeVo
{
    /// <summary>
    /// Icon designer view: the design tree and property grid of DesignerControlBase, with the script
    /// that creates the browser-side IconDesigner.
    /// </summary>
    public class IconDesignerControl : DesignerControlBase
    {
        public IconDesignerControl(IContentProvider anOwner, AlfaIconDesigner anObj) : base(anOwner, anObj)
        {
        }

        protected override void AddEmbededScripts()
        {
            curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Format("{0} = new IconDesigner(\"{0}\", \"{1}\", \"{2}\");", varName, ID, designer.Id));
                owner.AddContentObject("", null, sb.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }
    }
}
