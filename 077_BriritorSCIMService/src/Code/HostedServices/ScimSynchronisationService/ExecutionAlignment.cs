using Briritor.SCIM;
using Briritor.SCIM.Connecting;
using Briritor.SCIM.Service.Code.Config;
using Briritor.SCIM.Service.Code.Db;
using Briritor.SCIM.Service.Code.Db.Dto;
using Briritor.SCIM.Sync;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Quartz;
using Quartz.Impl.Matchers;

namespace Briritor.SCIM.Service.Code.HostedServices.ScimSynchronisationService
{
    /// <summary>
    /// None is the zero member, so it is the value of any unset ExecutionAlignment field; keep it
    /// first.
    /// </summary>
    public enum ExecutionAlignment
    {
        None,
        Hourly,
        Daily,
        Weekly
    }
}
