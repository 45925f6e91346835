/*
 * Main content or window, with MainContent (0) as the default.
 */
namespace MibeNor.Model.Response.AlfaControlModels
{
    public enum Boundary
    {
        MainContent = 0,
        Window = 1
    }
}
