/*
 * Converts the nested PendingModifiedValues dictionary of a DB instance into a
 * PendingModifiedValues object. Numeric fields are parsed as integers and MultiAZ as a boolean,
 * both with the invariant culture, and the rest are copied as strings. DBInstanceUnmarshaller
 * calls it only when that element is present.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.RDS
{
    using System.Collections.Concurrent;
    /// <summary>
    /// Response Unmarshaller for PendingModifiedValues Object
    /// </summary>   
    public class PendingModifiedValuesUnmarshaller : IUnmarshaller<PendingModifiedValues, IDictionary<string, object>>
    {
        /// <summary>
        /// Unmarshaller the PendingModifiedValues response
        /// </summary>
        /// <returns>PendingModifiedValues object</returns>
		public PendingModifiedValues Unmarshall(IDictionary<string, object> sourceDictionary)
        {

            PendingModifiedValues pendingModifiedValues = new PendingModifiedValues();

            var sourceResult = new SafeSearchDictionary<string, object>(sourceDictionary);
            // A null source returns null, so a nested value that is not a dictionary leaves
            // PendingModifiedValues null on the instance.
            if (sourceDictionary == null)
                return null;

			// A non-string AllocatedStorage, BackupRetentionPeriod, Iops or Port gives 0, the same
			// as a real 0; text such as "100" gives 100, and non-numeric text throws
			// FormatException.
			pendingModifiedValues.AllocatedStorage = System.Convert.ToInt32(sourceResult["AllocatedStorage"] as string, CultureInfo.InvariantCulture);
			pendingModifiedValues.BackupRetentionPeriod = System.Convert.ToInt32(sourceResult["BackupRetentionPeriod"] as string, CultureInfo.InvariantCulture);
			pendingModifiedValues.CACertificateIdentifier = sourceResult["CACertificateIdentifier"] as string;
			pendingModifiedValues.DBInstanceClass = sourceResult["DBInstanceClass"] as string;
			pendingModifiedValues.DBInstanceIdentifier = sourceResult["DBInstanceIdentifier"] as string;
			pendingModifiedValues.EngineVersion = sourceResult["EngineVersion"] as string;
			pendingModifiedValues.Iops = System.Convert.ToInt32(sourceResult["Iops"] as string, CultureInfo.InvariantCulture);
			pendingModifiedValues.MasterUserPassword = sourceResult["MasterUserPassword"] as string;
			// MultiAZ accepts true or false in any letter case, and a non-string value gives
			// false.
			pendingModifiedValues.MultiAZ = System.Convert.ToBoolean(sourceResult["MultiAZ"] as string, CultureInfo.InvariantCulture);
			pendingModifiedValues.Port = System.Convert.ToInt32(sourceResult["Port"] as string, CultureInfo.InvariantCulture);
			pendingModifiedValues.StorageType = sourceResult["StorageType"] as string;
            return pendingModifiedValues;
        }
	}
}
