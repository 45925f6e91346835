using System;


namespace PrideRen
{
	/// <summary>
	/// Base class for creating various presenters/renderers for all entities of the type
	/// <see cref="MibeNor"/>.
	/// </summary>
	public abstract class BasePresentationFactory
	{
		protected readonly AlfaPresentationManager pm;

		internal BasePresentationFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor)
		{
			var presentationManager = aPmAccessor.PresentationManager;
			if (presentationManager == null)
			{
				throw new InvalidOperationException(nameof(AlfaPresentationManager) + " is not available via " +
													nameof(Infrastructure.IAlfaPresentationManagerAccessor));
			}

			pm = presentationManager;
		}
	}
}
