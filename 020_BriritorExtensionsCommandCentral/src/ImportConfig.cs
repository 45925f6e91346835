using System.Xml.Linq;

namespace Briritor.Extensions.CommandCentralDataImport
{
    /// <summary>
    /// The Command Central import configuration (XML object ZensaZoCommandCentralConfig), read once
    /// in the constructor after the server variables were applied. Each DataConnection element
    /// becomes one data connection; its attributes carry the settings by property name, matched
    /// without regard to case.
    /// </summary>
    public class ImportConfig
    {
        private readonly List<DataConnection> _dataConnections = new List<DataConnection>();

        /// <summary>
        /// Names of the server variables that had no value when the configuration was read.
        /// </summary>
        private readonly List<string> _invalidServerVars;

        public IList<DataConnection> DataConnections => _dataConnections;

        public ImportConfig(string xmlObject, List<string> invalidServerVars)
        {
            if (string.IsNullOrEmpty(xmlObject))
            {
                throw new ArgumentNullException(nameof(xmlObject));
            }

            _invalidServerVars = invalidServerVars ?? new List<string>();

            var document = XDocument.Parse(xmlObject);
            foreach (var element in document.Descendants()
                .Where(e => string.Equals(e.Name.LocalName, "DataConnection", StringComparison.OrdinalIgnoreCase)))
            {
                _dataConnections.Add(ReadDataConnection(element));
            }
        }

        private static DataConnection ReadDataConnection(XElement element)
        {
            var dataConnection = new DataConnection();
            foreach (var attribute in element.Attributes())
            {
                var value = attribute.Value.Trim();
                switch (attribute.Name.LocalName.ToLowerInvariant())
                {
                    case "name":
                        dataConnection.Name = value;
                        break;
                    case "username":
                        dataConnection.Username = value;
                        break;
                    case "password":
                        dataConnection.Password = value;
                        break;
                    case "serverurl":
                        dataConnection.ServerUrl = value;
                        break;
                    case "servercertificatepath":
                        dataConnection.ServerCertificatePath = value;
                        break;
                    case "pagesize":
                        // A missing or unreadable page size leaves 0, which asks for the full list.
                        int.TryParse(value, out var pageSize);
                        dataConnection.PageSize = pageSize;
                        break;
                    case "briritortempdir":
                        dataConnection.BriritorTempDir = value;
                        break;
                }
            }

            return dataConnection;
        }
    }
}
