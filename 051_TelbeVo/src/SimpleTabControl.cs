/*
 * Renders a simple tab strip as a div holding one span per item of the bound AlfaSimpleTabControl.
 * It then registers a client SimpleTabControl object under "_simple_tab_" plus the control ID,
 * e.g. "_simple_tab_c5".
 */
namespace TelbeVo
{
	using System;
	using System.Globalization;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	using QuanoLix;
	using AlfaCore;
	using PrideRen;
	using PrideRen.Html;

	public class SimpleTabControl : ViewControl
	{
		
		public SimpleTabControl(IContentProvider anOwner, AlfaControl aControl) : base(anOwner, aControl, "div")
		{
			AddClass("viewctrl");
			AddClass("_globalViewCtrl");
			AddClass("simple_tab");
		}

		public string JsVarName
		{
			get { return "_simple_tab_" + ID; }
		}

		/// <summary>
		/// Null when the bound control is another type; the loop then throws and the catch shows
		/// the error message instead.
		/// </summary>
		private AlfaSimpleTabControl STControl => alfaControl as AlfaSimpleTabControl;

		public override void CreateContent(bool bInsertScript)
		{
			try
			{
				AddClass("jsobj");
				Attributes["var_name"] = JsVarName;

				for (int i = 0; i < STControl.Items.Count; i++)
				{
					SimpleTabItem item = STControl.Items[i];

					GenericControl tbDiv = CreateControl("span");
					tbDiv.InnerText = item.Caption;
					// pos holds the item's zero-based index in invariant format; selected items
					// also get an empty _sel attribute.
					tbDiv.Attributes["pos"] = i.ToString(CultureInfo.InvariantCulture);
					if (item.Selected)
						tbDiv.Attributes["_sel"] = "";
				}

				// Runs only after every tab span is built, so a failure registers no client
				// object.
				if(bInsertScript)
					AddEmbededScripts();
			}
			catch (Exception x)
			{
				AddClass("error");
				
				InnerText = x.Message;
			}
		}

		private void AddEmbededScripts()
		{
			string description = System.Environment.NewLine + JsVarName + " = new SimpleTabControl(\"" + JsVarName + "\", \"" + ID + "\", \"" + alfaControl.Id + "\");" + System.Environment.NewLine;
			owner.AddContentObject("", null, description);
		}
	}
}
