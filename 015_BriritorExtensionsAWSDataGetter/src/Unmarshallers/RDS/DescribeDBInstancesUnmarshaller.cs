/*
 * Turns the parsed DescribeDBInstances dictionary into a DescribeDBInstancesResponse by walking
 * DescribeDBInstancesResponse, then DescribeDBInstancesResult, then DBInstances. Each DBInstance
 * entry is unmarshalled by a DBInstanceUnmarshaller that carries this unmarshaller's region. When
 * an outer key is missing, or the result or DBInstances value is not a dictionary, the response is
 * returned as created, with no instances added and no marker.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;
using System.Collections.Generic;
using System;
using Briritor.Extensions.AWSDataGetter.Data.Response.RDS;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.RDS
{
    using System.Collections.Concurrent;
    /// <summary>
    /// Response Unmarshaller for DescribeDBInstancesResponse Object
    /// </summary>   
    public class DescribeDBInstancesUnmarshaller : AmazonServiceResponseUnmarshaller, IUnmarshaller<DescribeDBInstancesResponse, IDictionary<string, object>>
    {
		/// <summary>
		/// The region stored here is passed to each DBInstanceUnmarshaller, so every returned
		/// DBInstance carries it.
		/// </summary>
		public DescribeDBInstancesUnmarshaller (string region) {
			this.Region = region;
		}

        /// <summary>
        /// Unmarshaller the DescribeDBInstances response
        /// </summary>
        /// <returns>DescribeDBInstancesResponse object</returns>
		public DescribeDBInstancesResponse Unmarshall(IDictionary<string, object> sourceDictionary)
        {

            List<DBInstance> dBInstances = new List<DBInstance>();
			DescribeDBInstancesResponse response = new DescribeDBInstancesResponse();
            var sourceData = sourceDictionary;
            
		    DBInstanceUnmarshaller dBInstanceUnmarshaller = new DBInstanceUnmarshaller(this.Region);

			object result;

			// A missing outer key counts as a response without data, and the early return gives
			// back the response unchanged.
			if (!sourceData.TryGetValue("DescribeDBInstancesResponse", out result))
			{
				return response;
			}

			var productsData = result as Dictionary<string, object>;
			if (!productsData.TryGetValue("DescribeDBInstancesResult", out result))
			{
				return response;
			}
			var SourceResult = result as Dictionary<string, object>;
			// A result value that is not a dictionary also ends unmarshalling early.
			if (SourceResult == null)
			{
				return response;
			}

			var dBInstancesDict = SourceResult["DBInstances"] as Dictionary<string, object>;
			if (dBInstancesDict == null)
			{
				return response;
			}

			// An object array means several instances; anything else is taken as one instance
			// dictionary, so a single instance still gives a one-element DBInstances list.
			if (dBInstancesDict["DBInstance"] as object[] != null)
			{
				object[] dBInstanceObjs = (object[])dBInstancesDict["DBInstance"];
				foreach (var dBInstanceObj in dBInstanceObjs)
				{
					dBInstances.Add(dBInstanceUnmarshaller.Unmarshall(dBInstanceObj as Dictionary<string, object>));
				}

			}
			else
			{
				var dBInstanceDict = dBInstancesDict["DBInstance"] as Dictionary<string, object>;
				dBInstances.Add(dBInstanceUnmarshaller.Unmarshall(dBInstanceDict));
			}


			// Instances are added in source order once all of them have been unmarshalled.
			response.DBInstances.AddRange(dBInstances);

			// Marker is looked up inside the result element.
			// When present, it holds the paging position for the next page.
			if (SourceResult.TryGetValue("Marker", out result))
			{
				response.Marker = result as string;
			}

			return response;
        }
	}
}
