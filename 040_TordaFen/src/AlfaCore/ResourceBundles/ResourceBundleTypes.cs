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
        /// Names that the callers use for OpenAPISpecification (OpenAPI bundles, also those an assistant generates).
        OAS = OpenAPISpecification, OpenAPI = OpenAPISpecification, GeneratedBundle = OpenAPISpecification,
        /// New member: the bundle of the default images, a kind of its own.
        DEFIMAGES = 2,
    }
}
