using System;
using System.IO;
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Interfaces;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AzureIntegration.Clients
{
    /// <summary>
    /// Base for all service clients; every response is buffered to a uniquely named file under
    /// TempDir, parsed, then removed.
    /// </summary>
    public abstract class AzureClient
    {
        protected string TempDir { get; set; }
        public AzureClient(string tempDir)
        {
            TempDir = tempDir;
        }
        /// <summary>
        /// Executes Rest request and parses the response content
        /// </summary>
        protected T ExecuteRequest<T>(AzureRestRequest request, IAzureUnmarshaller<T> unmarshaller) where T: IAzureImportResponse
        {
            var jsonContent = request.Execute();
            // A new GUID per call keeps concurrent or repeated requests from overwriting each
            // other's buffer file.
            var tempFile = Path.Combine(TempDir, $"temp{Guid.NewGuid().ToString()}.data");
            try
            {
                // Save file
                FileHelper.SaveFileStream(tempFile, jsonContent);
                // Parse the file
                var result = unmarshaller.Unmarshall(tempFile);
                return result;
            }
            finally
            {
                // Delete the file
                // The file is deleted whether or not saving or parsing succeeds; if Execute
                // throws, no file has been created yet.
                FileHelper.DeleteFileIfExists(tempFile);
            }
        }
    }
}
