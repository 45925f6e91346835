/*
 * Container for XML output holding Redshift clusters and tags in two lists created with the
 * object.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.Redshift;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class RedshiftData
    {

        #region Instance collection

        private List<Cluster> _clusters = new List<Cluster>();

        /// <summary>
        /// Each cluster is written as its own AWS_REDSHIFT_CLUSTERS element with no wrapper; the
        /// getter-only list is filled in place.
        /// </summary>
        [XmlElement("AWS_REDSHIFT_CLUSTERS")]
        public List<Cluster> Clusters
        {
            get { return _clusters; }
        }
        #endregion

        #region Tag collection

        private List<Tag> _tags = new List<Tag>();

        [XmlElement("AWS_REDSHIFT_TAGS")]
        public List<Tag> Tags
        {
            get { return _tags; }
        }
        #endregion

    }
}
