/*
 * Builds the model for an about dialog from an AboutDialogMessage, on top of the base
 * message-dialog factory that supplies the color scheme, the show-to-closing event map and the
 * button builder. Create works out which closing event applies and turns it into a name for the
 * client. It then fills the model from the message fields and from the presentation manager's
 * model source, which provides the solution caption, alias and license holder.
 */
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using MibeNor.Model.Configuration;
using MibeNor.Model.Response;
using Microsoft.Extensions.Options;

namespace PrideRen.NextGen.PresentationModelFactories
{
	public class AboutBriritorDialogFactory : MessageDialogFactory
	{
		/// <summary>
		/// Kept so Create can reach the presentation manager's model source for the caption, alias
		/// and license owner.
		/// </summary>
		IAlfaPresentationManagerAccessor _pmAccessor;
		public AboutBriritorDialogFactory(IAlfaPresentationManagerAccessor pmAccessor, IRuntimePathManager runtimePathManager, IOptions<BriritorRuntimeOptions> rtOptions): base(pmAccessor, runtimePathManager, rtOptions)
		{
			_pmAccessor = pmAccessor;
		}

		public DialogModel Create(AboutDialogMessage msg, PresentationEventType? showEventType, PresentationEventType? closingEventType)
		{
			const string buttonBackColor = null;
			const string buttonTextColor = null;
			string titleBackColorHex = AlfaColorTranslator.ToHtml(_scheme.WindowHeaderBackColor);
			string titleTextColorHex = AlfaColorTranslator.ToHtml(_scheme.WindowHeaderForeColor);
			// An explicit closingEventType wins. Otherwise the show event is looked up in the base
			// map, and a missing show event or an unmapped one gives null, so the dialog then has
			// no close event name.
			PresentationEventType? closingEvnt = (closingEventType != null) ? closingEventType : (showEventType == null) ? null : _showToClosingEventMap.TryGetValue(showEventType.Value, out var clsEvnt) ? clsEvnt : null;
			// None is treated like no event, so the client gets no close event name.
			string closingEventName = (closingEvnt == null || closingEvnt == PresentationEventType.None) ? null : closingEvnt.Value.ToString();

			var solutionCaption = _pmAccessor.PresentationManager.ModelSource.GetSolutionCaption();

			// ReloadOnClose is true only when the resolved closing event is
			// ExceptionMessage_Close. Alias falls back to the model source alias name when the
			// caption is null or empty.
			AboutBriritorDialogModel result = new AboutBriritorDialogModel()
											 {
												 Title = Tr.Translate("About Briritor"),
												 ButtonBackColor = buttonBackColor,
												 ButtonTextColor = buttonTextColor,
												 TitleBackColor = titleBackColorHex,
												 TitleTextColor = titleTextColorHex,
												 ReloadOnClose = (closingEvnt == PresentationEventType.ExceptionMessage_Close),
												 Width = 600,
												 Height = 400,
												 ConfigurationName = msg.ConfigName,
												 ProductVersion = msg.ProductVersion,
												 ProductCommentPre = msg.ProductCommentPre,
												 ProductCommentPost = msg.ProductCommentPost,
												 ProductCommentLinkUrl = msg.ProductCommentLinkUrl,
												 ProductCommentLinkName = msg.ProductCommentLinkName,
												 LogoImageRelPath = msg.LogoImage,
												 Buttons = CreateButtons(MessageBoxButtons.OK).ToArray(),
												 StylingMessageType = MessageType.Info.ToString(),
												 CloseEventTypeName = closingEventName,
												 PartnerLicence = msg.PartnersLics,
												 Alias = !string.IsNullOrEmpty(solutionCaption) ? solutionCaption : _pmAccessor.PresentationManager.ModelSource.Alias.Name,
												 LicenseIssuedFor = _pmAccessor.PresentationManager.ModelSource.LicenseManager.CurrentLicense.IssuedFor
											 };
			return result;
		}
	}
}
