/*
 * Resolves the AlfaIconType of an icon from its name.
 */
using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IAlfaIconsService
    {
        AlfaIconType GetIconType(string aName);
    }
}
