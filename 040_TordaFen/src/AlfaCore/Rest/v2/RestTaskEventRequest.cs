using System.Collections.Generic;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Runs a task method: the assembly and class that hold it, the method's name and the
    /// parameters handed to it by name.
    /// </summary>
    public class RestTaskEventRequest : RestRequestBase
    {
        public string AssemblyName { get; set; } = "";

        public string AssemblyClass { get; set; } = "";

        public string MethodName { get; set; } = "";

        public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();
    }
}
