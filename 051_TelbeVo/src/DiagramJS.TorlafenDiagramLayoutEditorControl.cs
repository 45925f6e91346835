/*
 * Configures the diagram designer for editing a presentation layout. It keeps the base designer's
 * scripts and layout but supplies its own caption, an event manager tied to the layout editor
 * content provider, and a reduced toolbar. The static PrepareOpenDiagramEvent overloads turn a
 * presentation event into navigation to the layout editor page in a new tab.
 */
using System;
using System.Text;
using System.Drawing.Imaging;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using TelbeVo.AjaxReflection;


namespace TelbeVo
{
	public class DiagramLayoutEditorControl : DiagramDesignerControl
	{
		public const string ToolPageName = "DiagramLayoutEditor.aspx";
		private string _caption = string.Empty;

		public DiagramLayoutEditorControl(AlfaPresentationDiagramEditor anEditor, string aCaption)
			: base(anEditor)
		{
			_caption = aCaption;
		}

		public override string GetScripts()
		{
			// This returns the base scripts unchanged.
			StringBuilder sb = new StringBuilder(base.GetScripts());
			return sb.ToString();
		}

		protected override string EventManagerCreationScript
		{
			get
			{
				// Builds the client expression for the event manager; the provider code points it
				// at the layout editor content provider.
				string providerCode = AjaxReflectionMap.GetProviderCode(ContentProvidersEnum.DiagramLayoutEditorContentProvider);
				return "new DDEventManager(" + varName + ", \"" + providerCode + "\")";
			}
		}

		protected override string GetCaption()
		{
			return _caption;
		}

		/// <summary>
		/// Replaces the base toolbar with a fixed set and no visibility filter: undo and redo, then
		/// the formatting menus, the arrange menus and a short Other Actions menu.
		/// </summary>
		public override void CreateToolbarPanel(GenericControl aTop)
		{
			DiagramDesignerControl.ToolbarPanel tb = new DiagramDesignerControl.ToolbarPanel(owner);
			tb.ID = "dd_toolbar";
			aTop.Controls.Add(tb);

			FillToolbarPanelImpl(tb, diagram);
		}

		private void FillToolbarPanelImpl(DiagramDesignerControl.ToolbarPanel aTB, AlfaDiagram aDiagram)
		{
			GenericControl cont = aTB.CreateLeftPart();

			// Undo/Redo
			aTB.CreateToolbarTopSimpleButton(cont, "ddc-undo", "iconlib_undo_16", Tr.Translate("Undo"));
			aTB.CreateToolbarTopSimpleButton(cont, "ddc-redo", "iconlib_redo_16", Tr.Translate("Redo"));

			aTB.CreateVertSeparator(cont);

			// Formatting menus
			DiagramDesignerControl.CreateFillColorMenu(aTB, cont);
			DiagramDesignerControl.CreateOutlineColorMenu(aTB, cont);
			DiagramDesignerControl.CreateLineStyleMenu(aTB, cont);
			DiagramDesignerControl.CreateAppearanceMenu(aTB, cont);

			aTB.CreateVertSeparator(cont);

			DiagramDesignerControl.CreateReorderMenu(aTB, cont);
			DiagramDesignerControl.CreateAlignMenu(aTB, cont);
			DiagramDesignerControl.CreateMatchSizeOfItemsMenu(aTB, cont);

			CreateOtherActionsMenu(aTB, cont);

			cont = aTB.CreateRightPart();
		}

		private void CreateOtherActionsMenu(DiagramDesignerControl.ToolbarPanel aTB, GenericControl aList)
		{
			GenericControl menu = aTB.CreateDropdownMenuButton(aList, "ddc-vactmenu", "iconlib_visact_16", Tr.Translate("Other Actions"));
			aTB.CreateToolbarButton(menu, "ddc-act-attachtb", "", Tr.Translate("Attach Text Box") + "...");
			aTB.CreateToolbarButton(menu, "ddc-act-col_s_links", "", Tr.Translate("Collapse Similar Connections"));
			aTB.CreateToolbarButton(menu, "ddc-act-exp_s_links", "", Tr.Translate("Expand Similar Connections"));
		}

		/// <summary>
		/// Parses the XML parameters of the event's action info into an operation info and passes
		/// its diagram reference to the overload below. Returns null, leaving the event unchanged,
		/// when there is no action info or no parameters.
		/// </summary>
		public static PresentationEvent PrepareOpenDiagramEvent(PresentationEvent ev, IContentProvider aProvider)
		{
			//Fetch diagram reference from event parameters.
			string actionParameters = (ev.ActionInfo == null) ? null : ev.ActionInfo.Parameters;
			if (actionParameters == null) return null;

			AlfaDiagramOperationInfo edInfo = new AlfaDiagramOperationInfo();
			edInfo.SetXmlString(actionParameters);

			return PrepareOpenDiagramEvent(ev, aProvider, edInfo.OpenInfo.DiagramRef);
		}

		/// <summary>
		/// Rewrites the event in place into navigation to the layout editor page in a new tab and
		/// returns the same instance. The query holds the reference's string form, the link profile
		/// parameter and tab=1, giving DiagramLayoutEditor.aspx?ref= followed by those parts. Under
		/// the high URL security mode, the whole suffix, including its leading question mark, is
		/// encrypted first.
		/// </summary>
		public static PresentationEvent PrepareOpenDiagramEvent(PresentationEvent ev, IContentProvider aProvider, AlfaReference aDiagramRef)
		{
			ev.NewTab = 1;

			string UrlSuffix = "?ref=" + aDiagramRef + ControlRenderingHelper.GetLinkProfileParam(aProvider) + "&tab=1";
			//Encrypt Url
			if (aProvider.App.UrlSecurityMode == UrlSecurityMode.High)
				UrlSuffix = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<AlfaUrlManager>(AlfaRunTimeEnv.HostServiceProvider).EncryptUrlDataString(UrlSuffix);

			ev.Arg = DiagramLayoutEditorControl.ToolPageName + UrlSuffix;
			ev.Type = PresentationEventType.ShowView_NavigateToUrl;
			ev.SubType = ButtonOperation.NavigateToExternalUrl;
			ev.Stop = false; //Normal processing of remaining items
			return ev;
		}
	}
}
