/*
 * Every instance returns the same identifier, generated once when the type is first used.
 */
using QuanoLix;

namespace AlfaCore.Infrastructure
{
	public class DefaultApplicationUniqueIDProvider : IApplicationUniqueIDProvider
	{
		private static readonly string _applicationUniqueID = AlfaGuid.New();
		public string ApplicationUniqueID => _applicationUniqueID;
	}
}
