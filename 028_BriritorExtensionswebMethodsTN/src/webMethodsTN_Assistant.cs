/*
 * Holds as constants the two view field keys that the import assistant handler writes as literals.
 */
namespace Briritor.Extensions.webMethodsTN
{
    public class webMethodsTN_Assistant
    {
        //Fields
        public const string Connection = "Connection";
        public const string DataConnections = "DataConnections";
    }
}
