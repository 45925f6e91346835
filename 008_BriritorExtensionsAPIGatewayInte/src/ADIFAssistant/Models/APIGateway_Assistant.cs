/*
 * Keys under which the assistant view stores the chosen connection and data connections.
 */
namespace Briritor.Extensions.APIGatewayInterface.ADIFAssistant.Models
{
    public class APIGateway_Assistant
    {
        public const string Connection = "Connection";
        public const string DataConnections = "DataConnections";
    }
}
