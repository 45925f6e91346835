namespace MibeNor
{
    #region Using directives

    using Microsoft.Extensions.FileProviders;

    #endregion Using directives

    /// <summary>
    /// Interface definition of a class capable to resolve Push model definition and _Views page contents to client side.
    /// </summary>
    public interface IModelSourceFileProvider
    {
        /// <summary>
        /// Resolves a file under the runtime folder from a subpath relative to that folder.
        /// </summary>
        IFileInfo GetBriritorRuntimeFileInfo(string runtimeFolderSubpath);
    }
}
