/*
 * Reasons a health check can fail; None (zero) means no error.
 */
using AlfaCore;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace TalriVio.Code.Health
{   
    public enum HealthCheckError
    {
        None = 0,
        InvalidAlias = 1,
        NoValidLicense = 2
    }
}
