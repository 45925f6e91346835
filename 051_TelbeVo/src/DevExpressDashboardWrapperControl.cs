/*
 * Embeds a dashboard presentation object in the page through an iframe. The frame loads
 * DevExpDashboard.aspx with an encrypted query that carries the subsession and object id.
 * CreateContent points the export menu items at client script and, when asked, emits the script
 * that creates the client object. The static HandlePresentationResponse turns server events into
 * calls on that client object, named by GetJsVarName.
 */
using System;
using System.Linq;

using QuanoLix;

using PrideRen;
using PrideRen.Html;
using QuanoLix.Utilities;
using System.Web;
using AlfaCore;

namespace TelbeVo
{
	public class DevExpressDashboardWrapperControl : POControl
	{
		/// <summary>
		/// Query keys for the frame URL; MakeFrameUrl writes "ss" and "po" as literals, so these
		/// must stay equal to them.
		/// </summary>
		public static class ParamNames
		{
			public const string SubsessionId = "ss";
			public const string PresentationObjectId = "po";
		}

		private AlfaDevExpDashboardPresentationObject _dashboardPO
		{
			get
			{
				return (AlfaDevExpDashboardPresentationObject)this.presObj;
			}
		}

		public DevExpressDashboardWrapperControl(IContentProvider anOwner, AlfaDevExpDashboardPresentationObject aPo)
			: base(anOwner, aPo)
		{
		}

		public override void CreateContent(bool bInsertScript)
		{
			// The control's ID is set before base rendering, so the iframe ID and the client
			// script both use the object id.
			ID = PO.Id;

			var exportButton = PO.ExportButton;
			if (exportButton != null)
			{
				string jsCallBack = GetJsVarName(PO) + ".GetExportData();";
				// Every export menu item except IncludeFilterSummary is pointed at the client-side
				// GetExportData call.
				var exportButtons = from b in exportButton.MenuItems.Cast<AlfaButton>()
									where b.Name != "IncludeFilterSummary"
									select b;
				foreach (AlfaButton btn in exportButtons)
				{
					btn.JavaScript = jsCallBack;
				}
			}

			base.CreateContent(bInsertScript);

			var toolbars = CreateToolBars();

			// The iframe goes inside the toolbar container and fills it completely.
			var dashFrame = toolbars.CreateControl("iframe");
			dashFrame.ID = ID + "_devexfr";
			var fStyle = dashFrame.Style;
			fStyle["width"] = fStyle["height"] = "100%";
			fStyle["border"] = "none";

			dashFrame.Attributes["src"] = MakeFrameUrl();

			if (bInsertScript)
				AddEmbededScripts();
		}

		private string MakeFrameUrl()
		{
			// The new guid makes each frame URL unique, for example
			// nc=<guid>&ss=<subsession>&po=<id>.
			string[] args = new[]
					{
						"nc=" + AlfaGuid.New(),
						"ss=" + HttpUtility.HtmlEncode(owner.SubSessionUid),
						"po=" + HttpUtility.HtmlEncode(PO.Id)
					};
			string data = string.Join("&", args);

			// The joined query is encrypted by AlfaUrlManager, taken from the host service
			// provider. The result is appended to the page name with no separator added here.
			string encryptedDataString = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<AlfaUrlManager>(AlfaRunTimeEnv.HostServiceProvider).EncryptUrlDataString(data);
			string result = "DevExpDashboard.aspx" + encryptedDataString;
			return result;
		}

		private void AddEmbededScripts()
		{
			// The element ID fills both the second and third constructor arguments.
			string script = string.Format("{0} = new DevExpDashboardControl(\"{0}\", \"{1}\", \"{2}\");",
				GetJsVarName(PO), ID, ID);
			owner.AddContentObject(string.Empty, null, script).HideShield = false;
		}

		/// <summary>
		/// Object id 42 gives "jsVar42". Render-time and event-time scripts must both use this to
		/// reach the same client object.
		/// </summary>
		public static string GetJsVarName(AlfaPresentationObject aPo)
		{
            return string.Concat("jsVar", aPo.Id.ToString());
		}

		public static void HandlePresentationResponse(IContentProvider anOwner, PresentationEvent ev)
		{
			var po = ev.CurrentObject as AlfaDevExpDashboardPresentationObject;
			if (po == null)
				return;

            // A null ActionInfo or any other action name falls through to passing ev.Arg as a
            // dashboard command.
            if (ev.ActionInfo != null && (ev.ActionInfo.Name == "show_preview" || ev.ActionInfo.Name == "navigate"))
				HandleDrillDownResponse(anOwner, ev, po);
			else
				HandlePassCommandResponse(anOwner, ev, po);

            // Set after either handler runs, but only for dashboard objects, since other objects
            // return earlier.
            ev.Type = PresentationEventType.SetFocus;
		}

		private static void HandleDrillDownResponse(IContentProvider anOwner, PresentationEvent ev, AlfaDevExpDashboardPresentationObject po)
		{
            AlfaActionInfo actionInfo = ev.ActionInfo;
            // Nothing is emitted unless the action's Tag is a non-empty AlfaReference and local
            // variables exist.
            var dateRange = actionInfo?.Tag as AlfaReference;
            AlfaLocalVars vars = actionInfo?.LocalVars;

            if (AlfaReference.IsNullOrEmpty(dateRange) || vars == null)
                return;

            // The coordinates are written into the script unquoted, as numeric arguments.
            var x = vars["Location.X"];
			var y = vars["Location.Y"];
			if (x.IsEmptyOrNull() || y.IsEmptyOrNull())
				return;

			string jsScript = string.Format(@"{0}.ShowItemPreview({1}, {2}, ""{3}"");",
				GetJsVarName(po),
				x, y, 
				dateRange.ToString());

			anOwner.AddContentObject(string.Empty, null, jsScript);
		}

		private static void HandlePassCommandResponse(IContentProvider anOwner, PresentationEvent ev, AlfaDevExpDashboardPresentationObject po)
		{
			var command = (string)ev.Arg;
			if (command.IsEmptyOrNull())
				return;

			// With true, JavaScriptStringEncode adds the surrounding double quotes, so the command
			// arrives as one JavaScript string literal.
			string jsScript = string.Format(@"{0}.PassDashboardCommand({1});",
                GetJsVarName(po), HttpUtility.JavaScriptStringEncode(command, true));

			anOwner.AddContentObject(string.Empty, null, jsScript);
		}

	}
}
