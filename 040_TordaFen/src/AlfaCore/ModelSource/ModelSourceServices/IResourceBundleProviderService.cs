/*
 * Looks up a resource bundle set by bundle name or from an input reference.
 */
using QuanoLix;
using AlfaCore.ResourceBundles;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IResourceBundleProviderService
    {
        ResourceBundleSet GetResourceBundleInfo(string sBundleName);
        ResourceBundleSet GetResourceBundleInfo(AlfaReference anInputRef);
    }
}
