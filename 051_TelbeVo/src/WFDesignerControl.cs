/*
 * Emits the client-side script that creates a WFDesigner object for this control and hands it to
 * the owner as an unnamed content object. The thread culture is switched to the invariant culture
 * while the script is built and restored afterwards.
 */
using QuanoLix;
using ZendeLin;
using PrideRen;
using PrideRen.Html;
using System;
using System.Globalization;
using System.Text;
using System.Threading;




namespace TelbeVo
{
	public class WFDesignerControl : DesignerControlBase
	{
		public WFDesignerControl(IContentProvider anOwner, AlfaWorkflowDesigner anObj) : base(anOwner, anObj)
		{
		}

		protected override void AddEmbededScripts()
		{
			// Set current culture to invariant - for floats
			curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo(0x7f);

				StringBuilder sb = new StringBuilder();
				string res = "";

				// With varName "d1", ID "c1" and designer.Id "w5", this gives d1 = new
				// WFDesigner("d1", "c1", "w5");
				res = String.Format("{0} = new WFDesigner(\"{0}\", \"{1}\", \"{2}\");"
							, varName, ID, designer.Id);
				sb.AppendLine(res);

				owner.AddContentObject("", null, sb.ToString());
			}
			finally
			{
				// restore culture
				Thread.CurrentThread.CurrentCulture = curCulture;
			}
		}
	}
}
