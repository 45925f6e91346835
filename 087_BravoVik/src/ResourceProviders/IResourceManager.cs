namespace BravoVik.ResourceProviders
{
    /// <summary>
    /// Marks the resource providers of the resource service (the extension check of
    /// Integrated.ResourceManager, the icon provider IResourceIcon). It declares no members: the
    /// icon provider, which implements it through IResourceIcon, has none of the resource manager's
    /// methods, and no caller asks for them through it.
    /// </summary>
    public interface IResourceManager
    {
    }
}
