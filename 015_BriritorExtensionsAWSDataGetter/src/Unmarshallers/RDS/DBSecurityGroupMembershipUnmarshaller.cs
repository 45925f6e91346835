/*
 * Converts one DB security group membership dictionary into a DBSecurityGroupMembership carrying
 * its group name and status; DBInstanceUnmarshaller calls it for each entry of DBSecurityGroups,
 * whether one entry or an array arrives.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;
using System.Collections.Generic;
using System;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.RDS
{
    using System.Collections.Concurrent;
    /// <summary>
    /// Response Unmarshaller for DBSecurityGroupMembership Object
    /// </summary>   
    public class DBSecurityGroupMembershipUnmarshaller : IUnmarshaller<DBSecurityGroupMembership, IDictionary<string, object>>
    {
        /// <summary>
        /// Unmarshaller the DBSecurityGroupMembership response
        /// </summary>
        /// <returns>DBSecurityGroupMembership object</returns>
		public DBSecurityGroupMembership Unmarshall(IDictionary<string, object> sourceDictionary)
        {

            DBSecurityGroupMembership dBSecurityGroupMembership = new DBSecurityGroupMembership();

            var sourceResult = new SafeSearchDictionary<string, object>(sourceDictionary);
            // A null source returns null rather than a membership with empty fields.
            if (sourceDictionary == null)
                return null;

			// Values are copied without conversion, and a non-string value becomes null.
			dBSecurityGroupMembership.DBSecurityGroupName = sourceResult["DBSecurityGroupName"] as string;
			dBSecurityGroupMembership.Status = sourceResult["Status"] as string;
            return dBSecurityGroupMembership;
        }
	}
}
