/*
 * Response part carrying a monitor command string that defaults to start; the nested constants
 * give start and stop.
 */
namespace MibeNor.Model.Response
{
    public class ServerMonitorCommandModel : ResponseModelPart
    {
        public static class ServerMonitorCommandModelTypes
        {
            public const string Start = "start";
            public const string Stop = "stop";
        }

        public string Command { set; get; } = "start";
    }
}
