/*
 * Renders a third-party service data-security notice as a div with a caption block followed by a
 * text block made of a span, a link that opens in a new tab, and a second span. All child markup
 * is built in CreateContent, after the base content.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.Html;

namespace TelbeVo
{
	public class ThirdPartyServiceDataSecurityInfoControl : GenericControl
	{
		public const int Height = 60;

		private ThirdPartyServiceDataSecurityInfo secInfo;

		public ThirdPartyServiceDataSecurityInfoControl(IContentProvider anOwner, ThirdPartyServiceDataSecurityInfo aSecInfo)
			: base(anOwner, "div")
		{
			secInfo = aSecInfo;
			AddClass("dSecDiv");
		}

		#region Public methods

		public override void CreateContent(bool bInsertScript)
		{
			base.CreateContent(bInsertScript);

			GenericControl capText = CreateControl("div");
			capText.Attributes["cpt"] = "";
			capText.InnerText = secInfo.CaptionText.CleanInvalidXmlChars();

			GenericControl txt = CreateControl("div");
			txt.Attributes["txt"] = "";

			GenericControl text1 = txt.CreateControl("span");
			text1.Attributes["tx1"] = "";
			// The trailing space here and the leading space on the second span keep the link text
			// apart from the text around it.
			text1.InnerText = secInfo.Text1.CleanInvalidXmlChars() + " ";

			GenericControl link = txt.CreateControl("a");
			link.InnerText = secInfo.LinkText.CleanInvalidXmlChars();
			// The link URL is written as given, without the XML-character cleaning used on the
			// displayed texts.
			link.Attributes["href"] = secInfo.LinkUrl;
			link.Attributes["target"] = "_blank";

			GenericControl text2 = txt.CreateControl("span");
			text2.Attributes["tx2"] = "";
			text2.InnerText = " " + secInfo.Text2.CleanInvalidXmlChars();
		}

		#endregion Public methods
	}
}
