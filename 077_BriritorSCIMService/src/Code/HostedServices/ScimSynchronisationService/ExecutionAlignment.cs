/*
 * Lists the intervals a scheduled synchronisation run can be aligned to.
 */
namespace Briritor.SCIM.Service.Code.HostedServices.ScimSynchronisationService
{
    public enum ExecutionAlignment
    {
        None,
        Hourly,
        Daily,
        Weekly
    }
}
