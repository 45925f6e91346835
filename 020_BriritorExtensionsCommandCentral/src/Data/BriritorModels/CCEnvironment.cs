/*
 * Environment record serialized to XML, with its alias, name, description and data connection name
 * as strings.
 */
using System.Xml.Serialization;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels
{
    public class CCEnvironment : IBriritorData
    {
        private List<string> _nodeAliases;

        public string DataConnectionName { get; set; }

        public string Alias { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// XmlSerializer skips this list, and the field is never initialized, so it stays null
        /// unless code sets it.
        /// </summary>
        [XmlIgnore]
        public List<string> NodeAliases
        {
            get => _nodeAliases;
            set => _nodeAliases = value;
        }
    }
}
