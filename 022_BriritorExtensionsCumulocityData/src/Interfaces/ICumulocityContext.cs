/*
 * Carries the shared state for query building: the Cumulocity configuration, the group id-to-name
 * map, and the host context.
 */
using Briritor.Extensions.CumulocityDataGetter.Model;
using AlfaCore;
using System.Collections.Generic;

namespace Briritor.Extensions.CumulocityDataGetter.Interfaces
{
    public interface ICumulocityContext
    {
        CumulocityConfig c8yConfig { get; set; }
        Dictionary<string, string> groupInfo { get; set; }
        IAlfaContext alfaCntx { get; set; }
    }
}
