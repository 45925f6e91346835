/*
 * Builds a DBSubnetGroup from one parsed dictionary by copying its four text fields. When a
 * Subnets element is present, it turns that element into a list of Subnet objects through
 * SubnetUnmarshaller. DBInstanceUnmarshaller calls it for the nested DBSubnetGroup element.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;
using System.Collections.Generic;
using System;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.RDS
{
    using System.Collections.Concurrent;
    /// <summary>
    /// Response Unmarshaller for DBSubnetGroup Object
    /// </summary>   
    public class DBSubnetGroupUnmarshaller : IUnmarshaller<DBSubnetGroup, IDictionary<string, object>>
    {
        /// <summary>
        /// Unmarshaller the DBSubnetGroup response
        /// </summary>
        /// <returns>DBSubnetGroup object</returns>
		public DBSubnetGroup Unmarshall(IDictionary<string, object> sourceDictionary)
        {


            DBSubnetGroup dBSubnetGroup = new DBSubnetGroup();

            // Unlike SubnetUnmarshaller, no null test guards the source here, so this method never
            // returns null.
            var sourceResult = new SafeSearchDictionary<string, object>(sourceDictionary);
             
			dBSubnetGroup.CalvinoId = sourceResult["CalvinoId"] as string;
			dBSubnetGroup.SubnetGroupStatus = sourceResult["SubnetGroupStatus"] as string;
			dBSubnetGroup.DBSubnetGroupDescription = sourceResult["DBSubnetGroupDescription"] as string;
			dBSubnetGroup.DBSubnetGroupName = sourceResult["DBSubnetGroupName"] as string;
			if (sourceResult["Subnets"] != null)
			{
				dBSubnetGroup.Subnets = GetSubnets(sourceResult["Subnets"]);
			}

            return dBSubnetGroup;
        }
		/// <summary>
		/// Reads the Subnet key under Subnets, where one subnet arrives as a dictionary and several
		/// as an object array; for example, three subnets give an array of three dictionaries and a
		/// three-item list.
		/// </summary>
		private List<Subnet> GetSubnets(object sourceSubnets)
		{
			List<Subnet> sourceList = new List<Subnet>();

			var sourceData = sourceSubnets as Dictionary<string, object>;

			Dictionary<string, object> dictionaryWithDataMembers = sourceData["Subnet"] as Dictionary<string, object>;
			SubnetUnmarshaller subnetUnmarshaller = new SubnetUnmarshaller();
	        // A failed dictionary cast means the value is taken as an array of subnet
	        // dictionaries.
	        if (dictionaryWithDataMembers == null) // Collection
	        {
		        foreach (var listItem in (sourceData["Subnet"] as object[]))
		        {
			        sourceList.Add(subnetUnmarshaller.Unmarshall(listItem as Dictionary<string, object>));
		        }
	        }
	        else // Obj
	        {
		        sourceList.Add(subnetUnmarshaller.Unmarshall(dictionaryWithDataMembers));
	        }

			return sourceList;

		}
	}
}
