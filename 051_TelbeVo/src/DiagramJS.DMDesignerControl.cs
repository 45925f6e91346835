/*
 * Emits the client script that creates a DMDesigner JavaScript object for this control and hands
 * it to the owning content provider; all other setup stays in the base class.
 */
using System;
using System.Text;
using System.Globalization;
using System.Threading;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
	public class DMDesignerControl : DesignerControlBase
	{
		public DMDesignerControl(IContentProvider anOwner, AlfaDMDesigner anObj)
			: base(anOwner, anObj)
		{
		}

		protected override void AddEmbededScripts()
		{
			curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			try
			{
				// The culture is pinned while the script is built and restored in finally, even on
				// failure.
				Thread.CurrentThread.CurrentCulture = new CultureInfo(127);
				StringBuilder sb = new StringBuilder();

				string script = "";

				script = String.Format("{0} = new DMDesigner(\"{0}\", \"{1}\", \"{2}\");",
					varName, ID, designer.Id);

				sb.AppendLine(script);
				owner.AddContentObject("", null, sb.ToString());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = curCulture;
			}
		}

	}
}
