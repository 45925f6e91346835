/*
 * Wraps all resource groups as repeated ResourceGroups elements with no wrapper; the list starts
 * empty, but its setter may replace it, null included.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    [Serializable]
    public class ResourceManagementData
    {
        private List<ResourceGroup> _resourceGroups = new List<ResourceGroup>();
        [XmlElement("ResourceGroups")]
        public List<ResourceGroup> ResourceGroups { get { return _resourceGroups; } set { _resourceGroups = value; } }
    }
}
