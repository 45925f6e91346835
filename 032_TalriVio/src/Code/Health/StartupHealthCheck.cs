/*
 * Holds startup state flags that are set elsewhere and read by both the health endpoint and
 * ApiExecuteHealthCheckMiddleware.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace TalriVio.Code.Health;

public class StartupHealthCheck : IHealthCheck
{
    /// <summary>
    /// volatile, so a completion flag set on a startup thread is seen by request threads without
    /// locking.
    /// </summary>
    private volatile bool _isReady;
    private bool _canRun = true;
    private bool _isLicenseValid = true;
    public bool StartupCompleted { get => _isReady; set => _isReady = value; }
    public bool CanRunAPIServer { get => _canRun; set => _canRun = value; }
    public bool IsLicenseValid { get => _isLicenseValid; set => _isLicenseValid = value; }
    public HealthCheckError healthCheckError { get; set; }
    public string ErrorMessage { get; set;  }

    /// <summary>
    /// Checks in a fixed order: a disabled API reports Healthy; next, completed startup reports
    /// Healthy whatever the license flag says; then an invalid license reports Unhealthy with
    /// ErrorMessage; any other state reports the startup as still running.
    /// </summary>
    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = new())
    {
        if (!_canRun)
        {
            return Task.FromResult(HealthCheckResult.Healthy("REST API access is not enabled."));
        }

        if (StartupCompleted)
        {
            return Task.FromResult(HealthCheckResult.Healthy("The startup task has completed."));
        }

        if (!IsLicenseValid)
        {
            return Task.FromResult(HealthCheckResult.Unhealthy(ErrorMessage));
        }

        return Task.FromResult(HealthCheckResult.Unhealthy("That startup task is still running."));
    }
}
