using TorlafenCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
	/// <summary>
	/// Multi-line text input. Only the model type differs from the single-line factory.
	/// </summary>
	internal class TextInputMultilineControlModelFactory : TorlafenControlModelFactoryBase
	{
		public TextInputMultilineControlModelFactory(ITorlafenPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
		{
		}

		public override ResponseModelPart Create(TorlafenControl aControl)
		{
			TorlafenControlModelBase inputControlModel = new TextInputMultilineControlModel();
			SetBaseControlProps(inputControlModel, aControl);
			return inputControlModel;
		}
	}
}
