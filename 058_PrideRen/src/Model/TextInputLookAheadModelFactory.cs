using TorlafenCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
	/// <summary>
	/// Text input with look-ahead; it carries only the base control properties.
	/// </summary>
	internal class TextInputLookAheadModelFactory : TorlafenControlModelFactoryBase
	{
		public TextInputLookAheadModelFactory(ITorlafenPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
		{
		}

		public override ResponseModelPart Create(TorlafenControl aControl)
		{
			TorlafenControlModelBase result = new TextInputLookAheadControlModel();
			SetBaseControlProps(result, aControl);
			return result;
		}
	}
}
