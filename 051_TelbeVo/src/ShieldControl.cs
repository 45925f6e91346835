/*
 * Renders a full-page overlay div that starts hidden at z-index 25000 and centres a wait icon
 * beside a translated "Send/Receive data..." message. The constructor builds this content at once
 * and registers a call to Shield.prototype.Create, so every new instance adds that script. The
 * static AddScriptForClientSessionStorage separately gives the client the overlay's z-index, font
 * family, text colour and message through Shield.prototype.SetStorage.
 */
namespace TelbeVo
{
	using System;
	using System.Globalization;
	using System.Drawing;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	using QuanoLix;
	using AlfaCore;
	using PrideRen;
	using System.IO;
	using PrideRen.Html;

	public class ShieldControl : GenericControl
	{
		public ShieldControl(IContentProvider anOwner) : base(anOwner, "div")
		{
			ID = "_shield";
			ClassName = "shield";

			// Starts with display none; nothing in this class makes it visible.
			Style["display"] = "none";
			Style["z-index"] = (25000).ToString(CultureInfo.InstalledUICulture);  

			CreateContent(true);
		}

		protected void AddEmbededScripts()
		{
			string description = "Shield.prototype.Create();" + Environment.NewLine;
			owner.AddContentObject("", null, description);
		}

		public override void CreateContent(bool bInsertScript)
		{
			if(bInsertScript)
				AddEmbededScripts();

			// The outer table fills the whole overlay, so its single cell can centre the inner
			// progress table both horizontally and vertically.
			GenericControl tableDiv = CreateControl("table");
			tableDiv.Style["width"] = "100%";
			tableDiv.Style["height"] = "100%";

			GenericControl trDiv = tableDiv.CreateControl("tr");
			GenericControl tdDiv = trDiv.CreateControl("td");
			tdDiv.Style["vertical-align"] = "middle";
			tdDiv.Style["text-align"] = "center";

			GenericControl retitleDiv = tdDiv.CreateControl("table");
			tableDiv.ID = "shield_progress";
			retitleDiv.ClassName = "shield_progress";

			trDiv = retitleDiv.CreateControl("tr");
			tdDiv = trDiv.CreateControl("td");
			tdDiv.Style["vertical-align"] = "middle";
			tdDiv.Style["text-align"] = "center";

			GenericControl imageDiv = tdDiv.CreateControl("img");
			// The wait icon is fixed at 26 by 26 pixels and shown inline beside the text span.
			imageDiv.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("wait.gif");
			imageDiv.Style["width"] = "26px";
			imageDiv.Style["height"] = "26px";
			imageDiv.Style["display"] = "inline-block";

			GenericControl spanDiv = tdDiv.CreateControl("span");
			spanDiv.AddClass("shldtx");
			spanDiv.Style["display"] = "inline-block";
			spanDiv.Style["padding-left"] = "10px";
			spanDiv.InnerText = Tr.Translate("Send/Receive data...");
		}

		public static void AddScriptForClientSessionStorage(IContentProvider anOwner)
		{
			// One inline style string joins the z-index, the scheme's font family (depending on
			// whether runtime fonts are allowed) and the app font colour in ColorTranslator's HTML
			// form.
			string strStyle = "z-index:" + (25000).ToString(CultureInfo.InstalledUICulture) +
				";font-family:" + anOwner.GuiScheme.GetFontFamilyStyleString(AlfaRunTimeEnv.ModelSource.Alias.ServerOptions.AllowRuntimeFonts) +
				";color:" + ColorTranslator.ToHtml(anOwner.GuiScheme.AppFontColor);

			string shieldText = Tr.Translate("Send/Receive data...");

			// The style and the message become the two double-quoted string arguments of
			// SetStorage.
			string postfixTextScript = "Shield.prototype.SetStorage(\"" + strStyle + "\", \"" + shieldText + "\");";
			anOwner.AddContentObject("", null, postfixTextScript);
		}
	}
}
