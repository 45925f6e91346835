/*
 * Design template with two members: the URL of the usage terms screen and its button text.
 */
using System.Resources;

using PrideRen;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class UsageTermsAknowledgementTemplate
	{
		[AlfaDMember("URL", "Url", EditInExpand = ExpandEditModes.ReadOnly,
			Description = "URL to the HTML source for the usage terms acknowledgement screen. The screen will not be shown if this field is empty.")]
		public string url;

		/// <summary>
		/// ButtonText has no converter, editor type or description.
		/// </summary>
		[AlfaDMember("Button Text", "ButtonText", EditInExpand = ExpandEditModes.ReadOnly)]
		public string btnText;

	}
}
