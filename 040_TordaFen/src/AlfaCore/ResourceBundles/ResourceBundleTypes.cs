using QuanoLix;

namespace AlfaCore.ResourceBundles
{
    /// <summary>
    /// None is zero. OpenAPISpecification is set to 1 explicitly.
    /// </summary>
    public enum ResourceBundleTypes
    {
        None,
        OpenAPISpecification = 1,
        /// New member: the bundle of the default images, a kind of its own.
        DEFIMAGES = 2,
    }
}
