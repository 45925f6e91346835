/*
 * Converts one parameter-group status dictionary into a DBParameterGroupStatus holding its name
 * and apply status; DBInstanceUnmarshaller calls it for each entry of the DBParameterGroups
 * element.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;
using System.Collections.Generic;
using System;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.RDS
{
    using System.Collections.Concurrent;
    /// <summary>
    /// Response Unmarshaller for DBParameterGroupStatus Object
    /// </summary>   
    public class DBParameterGroupStatusUnmarshaller : IUnmarshaller<DBParameterGroupStatus, IDictionary<string, object>>
    {
        /// <summary>
        /// Unmarshaller the DBParameterGroupStatus response
        /// </summary>
        /// <returns>DBParameterGroupStatus object</returns>
		public DBParameterGroupStatus Unmarshall(IDictionary<string, object> sourceDictionary)
        {

            DBParameterGroupStatus dBParameterGroupStatus = new DBParameterGroupStatus();

            var sourceResult = new SafeSearchDictionary<string, object>(sourceDictionary);
            // A null source returns null instead of an empty status object.
            if (sourceDictionary == null)
                return null;

			// Both fields are copied as strings, and a value of another type becomes null through
			// the as cast.
			dBParameterGroupStatus.DBParameterGroupName = sourceResult["DBParameterGroupName"] as string;
			dBParameterGroupStatus.ParameterApplyStatus = sourceResult["ParameterApplyStatus"] as string;
            return dBParameterGroupStatus;
        }
	}
}
