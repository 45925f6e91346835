/*
 * Turns an embedded-HTML control into a response model whose HTML content is the control's Data,
 * then applies the shared base control properties.
 */
using PrideRen.Infrastructure;
using PrideRen.Model;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;

namespace PrideRen.NextGen.PresentationModelFactories
{
	public class EmbeddedHtmlModelFactory : AlfaControlModelFactoryBase {
		public EmbeddedHtmlModelFactory(IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor) {
		}

		public override ResponseModelPart Create(AlfaControl aControl) {
			var embeddedHtmlModel = new EmbeddedHtmlControlModel {
				HtmlContent = aControl.Data
			};
			SetBaseControlProps(embeddedHtmlModel, aControl);
			return embeddedHtmlModel;
		}
	}
}
