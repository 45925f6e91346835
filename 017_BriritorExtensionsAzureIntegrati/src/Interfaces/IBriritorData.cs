/*
 * Data with a settable connection name and a read-only resource group.
 */
namespace Briritor.Extensions.AzureIntegration.Interfaces
{
    public interface IBriritorData
    {
        string DataConnectionName { get; set; }
        string ResourceGroup { get; }
    }
}
