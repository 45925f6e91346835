/*
 * Identifies the Azure DevOps hosting variant, numbered from 1, so zero names no member.
 */
using System.Net.Http;

namespace Briritor.Extensions.APIIntegration
{
    public enum IntegrationType { AzureDevOpsServices = 1, AzureDevOpsServer = 2 };
    
}
