using System.Globalization;
using System.Text;
using System.Threading;
using PrideRen.Html;
using ZendeLin;

namespace TelbeVo
{
    /// <summary>
    /// View designer view: the design tree and property grid of DesignerControlBase, with the script
    /// that creates the browser-side ViewDesigner.
    /// </summary>
    public class ViewDesignerControl : DesignerControlBase
    {
        public ViewDesignerControl(IContentProvider anOwner, AlfaWebViewDesigner anObj) : base(anOwner, anObj)
        {
        }

        /// <summary>
        /// The client variable of the view designer with the id aDesignerId (the designer id plus
        /// "_app", as DesignerControlBase names it).
        /// </summary>
        public static string GetJsVarName(string aDesignerId)
        {
            return aDesignerId + "_app";
        }

        /// <summary>
        /// The design area of the view designer aDesigner: the container whose inner HTML the
        /// content provider replaces after a layout change (id: the designer id plus "_design").
        /// The browser-side ViewDesigner fills it from aView; bRefresh marks a re-render after a
        /// change rather than the first one.
        /// </summary>
        public static GenericControl CreateDesignContentDiv(IContentProvider anOwner, AlfaWebViewDesigner aDesigner, DesignViewDef aView, bool bRefresh)
        {
            GenericControl div = new GenericControl(anOwner, "div");
            div.ID = aDesigner.Id + "_design";
            return div;
        }

        protected override void AddEmbededScripts()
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
