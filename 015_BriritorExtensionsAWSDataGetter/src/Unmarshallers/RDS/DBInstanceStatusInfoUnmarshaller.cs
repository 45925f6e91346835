/*
 * Maps one status-info dictionary into a DBInstanceStatusInfo; DBInstanceUnmarshaller calls it
 * once per status entry, whether StatusInfos holds one entry or an array.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.RDS
{
    using System.Collections.Concurrent;
    /// <summary>
    /// Response Unmarshaller for DBInstanceStatusInfo Object
    /// </summary>   
    public class DBInstanceStatusInfoUnmarshaller : IUnmarshaller<DBInstanceStatusInfo, IDictionary<string, object>>
    {
        /// <summary>
        /// Unmarshaller the DBInstanceStatusInfo response
        /// </summary>
        /// <returns>DBInstanceStatusInfo object</returns>
		public DBInstanceStatusInfo Unmarshall(IDictionary<string, object> sourceDictionary)
        {

            DBInstanceStatusInfo dBInstanceStatusInfo = new DBInstanceStatusInfo();

            var sourceResult = new SafeSearchDictionary<string, object>(sourceDictionary);
            // A null source returns null instead of an object with default fields.
            if (sourceDictionary == null)
                return null;

			dBInstanceStatusInfo.Message = sourceResult["Message"] as string;
			// Convert.ToBoolean turns a null string into false, so a non-string Normal reads as
			// false; text must be true or false in any case, and a value such as 1 throws
			// FormatException.
			dBInstanceStatusInfo.Normal = System.Convert.ToBoolean(sourceResult["Normal"] as string, CultureInfo.InvariantCulture);
			dBInstanceStatusInfo.Status = sourceResult["Status"] as string;
			dBInstanceStatusInfo.StatusType = sourceResult["StatusType"] as string;
            return dBInstanceStatusInfo;
        }
	}
}
