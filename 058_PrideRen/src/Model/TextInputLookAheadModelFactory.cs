/*
 * Creates a TextInputLookAheadControlModel and fills only the base control properties, adding
 * nothing specific to look-ahead input.
 */
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
	internal class TextInputLookAheadModelFactory : AlfaControlModelFactoryBase
	{
		public TextInputLookAheadModelFactory(IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
		{
		}

		public override ResponseModelPart Create(AlfaControl aControl)
		{
			AlfaControlModelBase result = new TextInputLookAheadControlModel();
			SetBaseControlProps(result, aControl);
			return result;
		}
	}
}
