/*
 * Record of an icon's name, relative path and id, with init-only properties and value-based
 * equality.
 */
namespace MibeNor.Model.Response.AlfaControlModels.PropertyGrid
{
    public record PropertyGridIconPropertyValue(string IconName, string IconRelativePath, string Id);
}
