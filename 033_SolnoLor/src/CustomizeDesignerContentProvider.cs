/*
 * Builds the page content for the customize designer. CreateContent clears the presentation state
 * and resets the application, then stops if a login is still required. Otherwise it creates the
 * customize designer through AlfaExpandDesktop and switches it to the view named in the request
 * URL, if one is given. It then renders the page HTML. GetDesigner resolves the designer from an
 * event's sender and throws a translated error when the sender is not a customize designer.
 */
using System;
using System.Collections.Specialized;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using TelbeVo;
using PrideRen;
using SolnoLor.Common;
using PrideRen.Html;


namespace SolnoLor
{
	/// <summary>
	/// Customize Designer Provider
	/// </summary>
	public class CustomizeDesignerContentProvider : DesignerContentProvider
	{
		public CustomizeDesignerContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState):
			base(aContext, aSessionState)
		{}
		public CustomizeDesignerContentProvider(ContentProvider aProvider):
			base(aProvider)
		{}
		public override void CreateContent()
		{
			PresentationManager.Clear();
			App.Reset();
			// When a login is still required, the method returns before FirstAccess is cleared or
			// a designer is created.
			if (LoginRequired(null))
				return;

			subSession.FirstAccess = false;
			designer = AlfaExpandDesktop.CreateCustomizeDesigner(App);
			//views and menus can be switched by menu request from url
			string url = args.GetAttribute("url");
			NameValueCollection urlParams = TelbeVo.WebUtils.GetUrlParams(url);
			// Without a "View" URL parameter, the designer keeps whatever view it starts with.
			if (urlParams["View"] != null)
			{
                ((AlfaCustomizeDesigner)designer).SetDesignView(urlParams["View"]);
			}
			CreatePageHtml();
		}

		private AlfaCustomizeDesigner GetDesigner(PresentationEvent ev)
		{
			AlfaCustomizeDesigner designer = ev.Sender as AlfaCustomizeDesigner;
			if (designer == null)
				throw new Exception(Tr.Translate("System Error: Customize Designer not found."));
			return designer;
		}

	}
}
