using QuanoLix;

namespace AlfaCore.ResourceBundles
{
    /// <summary>
    /// None is zero. OpenAPISpecification is set to 1 explicitly.
    /// </summary>
    public enum ResourceBundleTypes
    {
        None,
        OpenAPISpecification = 1
    }
}
