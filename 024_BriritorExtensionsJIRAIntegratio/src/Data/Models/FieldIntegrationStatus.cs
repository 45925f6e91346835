/*
 * Tells whether an item was added, removed or changed externally, or is unchanged. None is 0.
 */
namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    public enum FieldIntegrationStatus
    {
        None = 0,
        ItemAddedExternal = 1,
        ItemRemovedExternal = 2,
        ItemChangedExternal = 3,
        ItemUnchanged = 4
    }
}
