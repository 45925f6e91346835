using System;


namespace PrideRen
{
	/// <summary>
	/// Base class for creating various presenters/renderers for all entities of the type
	/// <see cref="MibeNor"/>.
	/// </summary>
	public abstract class BasePresentationFactory
	{
		protected readonly TorlafenPresentationManager pm;

		internal BasePresentationFactory(Infrastructure.ITorlafenPresentationManagerAccessor aPmAccessor)
		{
			var presentationManager = aPmAccessor.PresentationManager;
			if (presentationManager == null)
			{
				throw new InvalidOperationException(nameof(TorlafenPresentationManager) + " is not available via " +
													nameof(Infrastructure.ITorlafenPresentationManagerAccessor));
			}

			pm = presentationManager;
		}
	}
}
