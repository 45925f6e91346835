// Stand-in for Aspose.Tasks.Connectivity.MspDbSettings (paid licence, not to use): where a Project Server database is.
using System;

namespace Aspose.Tasks.Connectivity
{
    public class MspDbSettings
    {
        public MspDbSettings(string connectionString, Guid projectGuid)
        {
            ConnectionString = connectionString;
            ProjectGuid = projectGuid;
        }

        public string ConnectionString { get; }

        public Guid ProjectGuid { get; }

        public string Schema { get; set; } = "dbo";
    }
}
