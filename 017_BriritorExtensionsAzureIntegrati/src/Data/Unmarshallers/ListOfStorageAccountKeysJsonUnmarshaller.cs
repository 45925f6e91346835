#nullable enable
#pragma warning disable CS8602
using System.IO;
using QuanoLix;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using Newtonsoft.Json;

namespace Briritor.Extensions.AzureIntegration.Data.Unmarshallers
{
    /// <summary>
    /// Unmarshaller to parse ListOfStorageAccountKeys JSON response.
    /// </summary>
    public class ListOfStorageAccountKeysJsonUnmarshaller : AzureUnmarshaller<ListOfStorageAccountKeysResponse>
    {
        /// <summary>
        /// There is only one shared instance, and _response is replaced on each call; it is kept
        /// per thread, so concurrent calls do not mix their responses.
        /// </summary>
        private static readonly ListOfStorageAccountKeysJsonUnmarshaller _instance = new ListOfStorageAccountKeysJsonUnmarshaller();
        [System.ThreadStatic]
        private static ListOfStorageAccountKeysResponse? _response;

        public static ListOfStorageAccountKeysJsonUnmarshaller Instance => _instance;
        private ListOfStorageAccountKeysJsonUnmarshaller()
        {
        }

        public override ListOfStorageAccountKeysResponse Unmarshall(string filePath)
        {
            _response = new ListOfStorageAccountKeysResponse();
            // The JSON text is passed through the extended cleanup of invalid characters before it
            // is deserialized.
            var strJson = File.ReadAllText(filePath).CleanInvalidXmlCharsEx();
            // The whole document maps onto StorageAccountKeys through Json.NET. If the text is the
            // JSON literal null, the result is null.
            _response.StorageAccountKeys = JsonConvert.DeserializeObject<StorageAccountKeys>(strJson);
            return _response;
        }
    }
}
