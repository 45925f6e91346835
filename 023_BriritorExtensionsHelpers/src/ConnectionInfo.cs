/*
 * Connection fields inherited by the API operation, method and parameter classes. Public fields
 * are serialized under their own names, and IntegrationConnection under "integrationConnection".
 * databaseConnectionName and usageRef stay out of JSON.
 */
using QuanoLix;
using Newtonsoft.Json;
namespace Briritor.Extensions.Helpers
{
    public class ConnectionInfo
    {
        public bool IsMasterRepository { get; set; }

        [JsonProperty("integrationConnection")]
        public string IntegrationConnection;

        public string databaseConnection;

        [JsonIgnore]
        public string databaseConnectionName;

        public string dataConnectionName;

        public string connectionName;

        [JsonIgnore]
        public AlfaReference usageRef;
    }
}
