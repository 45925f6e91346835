using TorlafenCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
	/// <summary>
	/// Plain single-line text input; it carries only the base control properties.
	/// </summary>
	internal class TextInputModelFactory : TorlafenControlModelFactoryBase
	{
		public TextInputModelFactory(ITorlafenPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
		{
		}

		public override ResponseModelPart Create(TorlafenControl aControl)
		{
			TorlafenControlModelBase inputControlModel = new TextInputControlModel();
			SetBaseControlProps(inputControlModel, aControl);
			return inputControlModel;
		}
	}
}
