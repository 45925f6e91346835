/*
 * Creates a TextInputControlModel for a control, setting only the base control properties shared
 * by all control models.
 */
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
	internal class TextInputModelFactory : AlfaControlModelFactoryBase
	{
		public TextInputModelFactory(IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
		{
		}

		public override ResponseModelPart Create(AlfaControl aControl)
		{
			AlfaControlModelBase inputControlModel = new TextInputControlModel();
			SetBaseControlProps(inputControlModel, aControl);
			return inputControlModel;
		}
	}
}
