/*
 * Five string properties describing one connection alias, each null until set; nothing checks or
 * links them.
 */
using System.ComponentModel;

namespace Briritor.Extensions.webMethodsIS
{
    public class ConnectionAlias
    {

        public string ConnectorId { get; set; }


        public string ConnectionName { get; set; }


        public string DisplayName { get; set; }


        public string DefaultValue { get; set; }


        public string PropertyValue { get; set; }
    }
}
