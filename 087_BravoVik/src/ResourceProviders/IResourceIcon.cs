/*
 * Adds typed icon lookup, returning a stream, to the resource manager contract.
 */
using QuanoLix;

namespace BravoVik.ResourceProviders
{
    public interface IResourceIcon : IResourceManager
    {
        # region Methods
        Stream GetIcon(string iconName, AlfaIconType iconType); 
        #endregion
    }
}
