/*
 * Creates a TextInputMultilineControlModel for a control, with only the base control properties
 * filled and no multiline-specific settings.
 */
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
	internal class TextInputMultilineControlModelFactory : AlfaControlModelFactoryBase
	{
		public TextInputMultilineControlModelFactory(IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
		{
		}

		public override ResponseModelPart Create(AlfaControl aControl)
		{
			AlfaControlModelBase inputControlModel = new TextInputMultilineControlModel();
			SetBaseControlProps(inputControlModel, aControl);
			return inputControlModel;
		}
	}
}
