/*
 * Container for XML output holding database instances and tags in two lists created with the
 * object.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.RDS
{
    public class RdsData
    {

        #region Instance collection

        private List<DBInstance> _dbInstances = new List<DBInstance>();

        /// <summary>
        /// Items are written as repeated AWS_RDS_INSTANCES elements with no wrapper, and
        /// XmlSerializer fills this read-only list in place when reading.
        /// </summary>
        [XmlElement("AWS_RDS_INSTANCES")]
        public List<DBInstance> DBInstances
        {
            get { return _dbInstances; }
        }
        #endregion

        #region Tag collection

        private List<Tag> _tags = new List<Tag>();

        [XmlElement("AWS_RDS_TAGS")]
        public List<Tag> Tags
        {
            get { return _tags; }
        }
        #endregion

    }
}
