using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// An app registered by a developer.
    /// </summary>
    public class ApigeeDevelopersApp
    {
        public string DeveloperId { get; set; }
        public string AppName { get; set; }
    }
}
