/*
 * Carries per-run state for one inventory fetch: the parsed Cumulocity configuration, the platform
 * context, and a map from group id to group name.
 */
using Briritor.Extensions.CumulocityDataGetter.Interfaces;
using Briritor.Extensions.CumulocityDataGetter.Model;
using AlfaCore;
using System.Collections.Generic;
using System.Collections.Concurrent;
namespace Briritor.Extensions.CumulocityDataGetter.Common
{
    public class CumulocityContext : ICumulocityContext
    {
        public CumulocityContext(CumulocityConfig c8yConfig)
        {
            this.c8yConfig = c8yConfig;
        }
        public CumulocityConfig c8yConfig { get; set; }
        /// <summary>
        /// Cleared and refilled for each connection by InventoryFetcher.GetInventory.
        /// </summary>
        public Dictionary<string, string> groupInfo { get; set; }
        public IAlfaContext alfaCntx { get; set; }
    }
}
