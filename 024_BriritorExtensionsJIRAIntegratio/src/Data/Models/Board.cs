using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// A board of the agile API.
    /// </summary>
    public class Board
    {
        public string DataConnectionName { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }
    }
}
