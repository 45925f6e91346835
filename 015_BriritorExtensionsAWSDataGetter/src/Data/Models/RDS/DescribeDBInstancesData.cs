/*
 * Response carrying the list of DBInstance items, created with the object.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using QuanoLix;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.RDS
{
    public class DescribeDBInstancesData : DataGetterResponse
    {
        #region Tags instance collection

        private List<Tag> _tags = new List<Tag>();
        #endregion

        #region DB Instance instance collection

        /// <summary>
        /// Exposed only through a getter, so callers fill this list in place instead of replacing
        /// it.
        /// </summary>
        private List<DBInstance> _dbInstances = new List<DBInstance>();

        public List<DBInstance> DBInstances
        {
            get { return _dbInstances; }
        }
        #endregion
    }
}
