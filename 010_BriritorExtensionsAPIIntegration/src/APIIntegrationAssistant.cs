/*
 * String constants used as keys for a connection's name, connection, filter and resources, and for
 * the data-connection and edit-data-connection entries.
 */
namespace Briritor.Extensions.APIIntegration
{
    public class APIIntegrationAssistant
    {
        public const string Name = "Name";
        public const string Connection = "Connection";
        public const string Filter = "Filter";
        public const string Resources = "Resources";

        public const string DataConnection = "DataConnection";
        public const string EditDataConnection = "EditDataConnection";
    }
}
