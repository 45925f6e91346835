/*
 * Exposes a settable data connection name and a read-only resource group.
 */
namespace Briritor.Extensions.JIRAIntegration.Interfaces
{
    public interface IBriritorData
    {
        string DataConnectionName { get; set; }
        string ResourceGroup { get; }
    }
}
