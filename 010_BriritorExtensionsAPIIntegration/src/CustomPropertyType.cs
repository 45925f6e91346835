/*
 * Numbers custom property kinds explicitly, with None as the zero default.
 */
namespace Briritor.Extensions.APIIntegration
{
    public enum CustomPropertyType
    {
        None = 0,
        Resource = 1,
        Operation = 2,
        OperationParameter = 3,
        SchemaParameter = 4,
    }
}
