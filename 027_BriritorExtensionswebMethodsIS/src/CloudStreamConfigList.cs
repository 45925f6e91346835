/*
 * Holds connectors and connection aliases; the constructor creates both lists empty, so a new
 * instance never starts with null lists.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.webMethodsIS
{
    public class CloudStreamConfigList
    {
    public CloudStreamConfigList()
        {
            this.ConnectorList = new List<Connectors>();
            this.ConnectionAliasList = new List<ConnectionAlias>();
        }

    public List<Connectors> ConnectorList { get; set; }

    public List<ConnectionAlias> ConnectionAliasList { get; set; }

    }
}
