/*
 * Extends DataGetterResponse with a list of clusters. The constructor creates the list empty and
 * nothing replaces it, so Clusters is never null and callers add to it through the getter.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class DescribeClustersData : DataGetterResponse
    {
        public List<Cluster> Clusters { get { return _clusters; } }

        private List<Cluster> _clusters;

        #region Constructor
        public DescribeClustersData() : base()
        {
            _clusters = new List<Cluster>();
        }
        #endregion 
    }
}
