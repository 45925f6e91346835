/*
 * Empty abstract base with no members, so it cannot be instantiated directly.
 */
namespace MibeNor.Model.Response.AlfaControlModels
{
    public abstract class ContextMenuModel
    {
    }
}
