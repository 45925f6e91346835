/*
 * Client control model for the server event monitor; the nested class holds the command strings
 * for starting and stopping monitoring.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class ServerEventMonitorCommandClientModel : AlfaControlClientModelBase
    {
        public ServerEventMonitorCommandClientModel()
        {
        }

        public static class CommandTypes
        {
            public const string Start = "server-monitor-start";
            public const string Stop = "server-monitor-stop";
        }
    }
}
