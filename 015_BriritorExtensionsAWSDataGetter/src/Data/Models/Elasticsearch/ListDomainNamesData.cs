/*
 * Holds domain names in a list that starts empty and changes only through its contents.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Elasticsearch
{
    public class ListDomainNamesData
    {
        private List<string> _domainNames = new List<string>();

        public List<string> DomainNames => _domainNames;
    }
}
