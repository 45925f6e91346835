/*
 * Plain property containers for a nested adapter configuration: AdapterResourceConfig holds a list
 * of ConfigDetailList entries, each naming an adapter type, connection factory type, display name
 * and node type and carrying its own Parameter list. ConfigurationList puts those same adapter
 * fields into one flat record with a single value, system name and alias names.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.webMethodsIS
{
    internal class AdapterResourceConfig
    {
        public List<ConfigDetailList> list { get; set; }
    }

    public class Parameter
    {
        public string value { get; set; }
        public string parameterType { get; set; }
        public string description { get; set; }
        public string displayName { get; set; }
        public string systemName { get; set; }
        /// <summary>
        /// Nullable, so an unset flag stays null rather than false.
        /// </summary>
        public bool? isPassword { get; set; }
        public List<string> resourceDomain { get; set; }
        public bool? isHidden { get; set; }
    }

    public class ConfigDetailList
    { 
        public List<Parameter> parameters { get; set; }
        public string connectionFactoryType { get; set; }
        public string adapterTypeName { get; set; }
        public string mcfDisplayName { get; set; }
        public string nodeType { get; set; }
    }

    public class ConfigurationList
    {
        public string AdapterTypeName { get; set; }
        public string ConnectionFactoryType { get; set; }
        public string McfDisplayName { get; set; }
        public string NodeType { get; set; }
        public string value { get; set; }
        public string SystemName { get; set; }
        public string Alias { get; set; }
        public string ConnectionAliasName { get; set; }
    }
}
