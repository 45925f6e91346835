/*
 * Turns one page of CommandCentral platform records into CCPlatform models. Import calls the
 * client once, passes its paging values through, and copies the CPU, hardware, node and metering
 * fields of each item. Every result is stamped with the configured data connection name.
 */
using System;
using System.Collections.Generic;
using Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels;
using Briritor.Extensions.CommandCentralDataImport.Data.CommandCentralModels;
using Briritor.Extensions.CommandCentralDataImport.Data.Responses;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Importers
{
    public class ListOfPlatformsImporter : IDataImporter<CCPlatform>
    {
        public string DataConnectionName { get; set; }
        public ICommandCentralClient Client { get; set; }

        /// <summary>
        /// Throws ArgumentNullException only for a null client; dataConnectionName may be null or
        /// empty.
        /// </summary>
        public ListOfPlatformsImporter(ICommandCentralClient client, string dataConnectionName)
        {
            if (client == null)
                throw new ArgumentNullException("client");

            Client = client;
            DataConnectionName = dataConnectionName;
        }

        public IImportResponse<CCPlatform> Import()
        {
            ImportResponse<CCPlatform> returnResult = new ImportResponse<CCPlatform>();
            // No paging loop runs here: each Import returns just the page that this single Execute
            // call yields.
            ICommandCentralResponse commandCentralResponse = Client.Execute();

            returnResult.NextPageAvailable = commandCentralResponse.NextPageAvailable;
            returnResult.NextStartPage = commandCentralResponse.NextStartPage;
            // Data is filled after the paging values, so an exception during mapping ends Import
            // before any partial result is returned.
            returnResult.Data.AddRange(ProcessResponse(commandCentralResponse));

            return returnResult;
        }

        private IList<CCPlatform> ProcessResponse(ICommandCentralResponse response)
        {
            List<CCPlatform> platforms = new List<CCPlatform>();

            foreach (var ccData in response.Data)
            {
                // Items must be CommandCentral Platform objects; a different type gives null from
                // the as cast, and the first property read throws.
                var platform = ccData as Data.CommandCentralModels.Platform;

                CCPlatform newPlatform = new CCPlatform();
                newPlatform.DataConnectionName = this.DataConnectionName;
                newPlatform.Code = platform.Code;
                newPlatform.CpuArchitecture = platform.CpuArchitecture;
                newPlatform.CpuCores = platform.CpuCores;
                newPlatform.CpuType = platform.CpuType;
                newPlatform.DisplayName = platform.DisplayName;
                newPlatform.HardwareIds = platform.HardwareIds;
                // LatestMeteringTimeStamp is copied unchanged, with no conversion.
                newPlatform.LatestMeteringTimeStamp = platform.LatestMeteringTimeStamp;
                newPlatform.LogicalCpuCores = platform.LogicalCpuCores;
                newPlatform.NodeAlias = platform.NodeAlias;
                newPlatform.PhysicalCpuCores = platform.PhysicalCpuCores;
                newPlatform.Version = platform.Version;
                platforms.Add(newPlatform);
            }

            return platforms;
        }
    }
}
