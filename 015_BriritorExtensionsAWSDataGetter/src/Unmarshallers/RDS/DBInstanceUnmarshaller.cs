/*
 * Builds a DBInstance from one parsed instance dictionary by copying scalar fields, converting
 * numeric and boolean text with the invariant culture, and handing nested elements to the matching
 * child unmarshallers. Repeated elements (security groups, parameter groups, option groups, status
 * infos and read-replica identifiers) go through private helpers that accept either a single entry
 * or an array of entries and return a list. Every instance is stamped with the region given to the
 * constructor, and the tag set is read last using the instance identifier.
 * DescribeDBInstancesUnmarshaller creates one of these in each Unmarshall call and uses it for
 * every instance.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.RDS
{
    using System.Collections.Concurrent;
    /// <summary>
    /// Response Unmarshaller for DBInstance Object
    /// </summary>   
    public class DBInstanceUnmarshaller : AmazonServiceResponseUnmarshaller, IUnmarshaller<DBInstance, IDictionary<string, object>>
    {
		/// <summary>
		/// Hands the region to the base class; Unmarshall copies this.Region onto each DBInstance
		/// it builds.
		/// </summary>
		public DBInstanceUnmarshaller (string region) : base(region) { }

        /// <summary>
        /// Unmarshaller the DBInstance response
        /// </summary>
        /// <returns>DBInstance object</returns>
		public DBInstance Unmarshall(IDictionary<string, object> sourceDictionary)
        {

            DBInstance dBInstance = new DBInstance();

            // No null test follows, so callers must pass a non-null source dictionary.
            var sourceResult = new SafeSearchDictionary<string, object>(sourceDictionary);

			// The three child unmarshallers are created once per call and reused for the nested
			// PendingModifiedValues, DBSubnetGroup and Endpoint elements.
			PendingModifiedValuesUnmarshaller pendingModifiedValuesUnmarshaller = new PendingModifiedValuesUnmarshaller();

			DBSubnetGroupUnmarshaller dBSubnetGroupUnmarshaller = new DBSubnetGroupUnmarshaller();

			EndpointUnmarshaller endpointUnmarshaller = new EndpointUnmarshaller();

            // Region does not come from the dictionary, so every instance built by this
            // unmarshaller carries the same region.
            dBInstance.Region = this.Region;

			// Numeric fields go through Convert.ToInt32 with the invariant culture: the text "7"
			// gives 7, a value that is not a string gives 0, and non-numeric text throws
			// FormatException.
			dBInstance.BackupRetentionPeriod = System.Convert.ToInt32(sourceResult["BackupRetentionPeriod"] as string, CultureInfo.InvariantCulture);
			dBInstance.CACertificateIdentifier = sourceResult["CACertificateIdentifier"] as string;
			dBInstance.CharacterSetName = sourceResult["CharacterSetName"] as string;
			// Boolean fields accept "true" or "false" in any letter case, and a non-string value
			// gives false.
			dBInstance.CopyTagsToSnapshot = System.Convert.ToBoolean(sourceResult["CopyTagsToSnapshot"] as string, CultureInfo.InvariantCulture);
			dBInstance.DBClusterIdentifier = sourceResult["DBClusterIdentifier"] as string;
			dBInstance.DBInstanceStatus = sourceResult["DBInstanceStatus"] as string;
			dBInstance.DbiResourceId = sourceResult["DbiResourceId"] as string;
			dBInstance.DBName = sourceResult["DBName"] as string;
			dBInstance.MultiAZ = System.Convert.ToBoolean(sourceResult["MultiAZ"] as string, CultureInfo.InvariantCulture);
			// A null value skips the helper and leaves CalvinoSecurityGroups at the model's
			// default.
			if (sourceResult["CalvinoSecurityGroups"] != null)
			{
				dBInstance.CalvinoSecurityGroups = GetCalvinoSecurityGroups(sourceResult["CalvinoSecurityGroups"]);
			}
			// The identifier is set here, well before the tag set is read at the end, because
			// GetTags receives it.
			dBInstance.DBInstanceIdentifier = sourceResult["DBInstanceIdentifier"] as string;
			dBInstance.DbInstancePort = System.Convert.ToInt32(sourceResult["DbInstancePort"] as string, CultureInfo.InvariantCulture);
			dBInstance.PreferredBackupWindow = sourceResult["PreferredBackupWindow"] as string;
			dBInstance.PreferredMaintenanceWindow = sourceResult["PreferredMaintenanceWindow"] as string;
			dBInstance.AvailabilityZone = sourceResult["AvailabilityZone"] as string;
			// Read-replica identifiers are plain strings, so this element goes to a helper that
			// wraps each string instead of to a child unmarshaller.
			if (sourceResult["ReadReplicaDBInstanceIdentifiers"] != null)
			{
				dBInstance.ReadReplicaDBInstanceIdentifiers = GetReadReplicaDBInstanceIdentifiers(sourceResult["ReadReplicaDBInstanceIdentifiers"]);
			}
			dBInstance.ReadReplicaSourceDBInstanceIdentifier = sourceResult["ReadReplicaSourceDBInstanceIdentifier"] as string;
			dBInstance.SecondaryAvailabilityZone = sourceResult["SecondaryAvailabilityZone"] as string;
			// LatestRestorableTime, like InstanceCreateTime further down, is kept as raw text with
			// no date parsing.
			dBInstance.LatestRestorableTime = sourceResult["LatestRestorableTime"] as string;
			dBInstance.Engine = sourceResult["Engine"] as string;
			if (sourceResult["PendingModifiedValues"] != null)
			{
				// The nested value must be a Dictionary<string, object>. Any other type reaches
				// the child unmarshaller as null, and PendingModifiedValuesUnmarshaller then
				// returns null.
				dBInstance.PendingModifiedValues = pendingModifiedValuesUnmarshaller.Unmarshall(sourceResult["PendingModifiedValues"] as Dictionary<string, object>);
			}
			dBInstance.LicenseModel = sourceResult["LicenseModel"] as string;
			if (sourceResult["DBSubnetGroup"] != null)
			{
				dBInstance.DBSubnetGroup = dBSubnetGroupUnmarshaller.Unmarshall(sourceResult["DBSubnetGroup"] as Dictionary<string, object>);
			}
			dBInstance.EngineVersion = sourceResult["EngineVersion"] as string;
			dBInstance.EnhancedMonitoringResourceArn = sourceResult["EnhancedMonitoringResourceArn"] as string;
			if (sourceResult["Endpoint"] != null)
			{
				// EndpointUnmarshaller also returns null for a null dictionary, which leaves
				// Endpoint null.
				dBInstance.Endpoint = endpointUnmarshaller.Unmarshall(sourceResult["Endpoint"] as Dictionary<string, object>);
			}
			if (sourceResult["DBParameterGroups"] != null)
			{
				dBInstance.DBParameterGroups = GetDBParameterGroups(sourceResult["DBParameterGroups"]);
			}
			if (sourceResult["OptionGroupMemberships"] != null)
			{
				dBInstance.OptionGroupMemberships = GetOptionGroupMemberships(sourceResult["OptionGroupMemberships"]);
			}
			if (sourceResult["DBSecurityGroups"] != null)
			{
				dBInstance.DBSecurityGroups = GetDBSecurityGroups(sourceResult["DBSecurityGroups"]);
			}
			dBInstance.PubliclyAccessible = System.Convert.ToBoolean(sourceResult["PubliclyAccessible"] as string, CultureInfo.InvariantCulture);
			dBInstance.AutoMinorVersionUpgrade = System.Convert.ToBoolean(sourceResult["AutoMinorVersionUpgrade"] as string, CultureInfo.InvariantCulture);
			dBInstance.StorageType = sourceResult["StorageType"] as string;
			dBInstance.TdeCredentialArn = sourceResult["TdeCredentialArn"] as string;
			dBInstance.InstanceCreateTime = sourceResult["InstanceCreateTime"] as string;
			dBInstance.Iops = System.Convert.ToInt32(sourceResult["Iops"] as string, CultureInfo.InvariantCulture);
			dBInstance.KmsKeyId = sourceResult["KmsKeyId"] as string;
			dBInstance.AllocatedStorage = System.Convert.ToInt32(sourceResult["AllocatedStorage"] as string, CultureInfo.InvariantCulture);
			dBInstance.MasterUsername = sourceResult["MasterUsername"] as string;
			dBInstance.MonitoringInterval = System.Convert.ToInt32(sourceResult["MonitoringInterval"] as string, CultureInfo.InvariantCulture);
			dBInstance.MonitoringRoleArn = sourceResult["MonitoringRoleArn"] as string;
			dBInstance.DBInstanceClass = sourceResult["DBInstanceClass"] as string;
			if (sourceResult["StatusInfos"] != null)
			{
				dBInstance.StatusInfos = GetDBInstanceStatusInfos(sourceResult["StatusInfos"]);
			}
			dBInstance.StorageEncrypted = System.Convert.ToBoolean(sourceResult["StorageEncrypted"] as string, CultureInfo.InvariantCulture);
			if (sourceResult["TagSet"] != null)
			{
				// GetTags comes from the base class and receives the raw TagSet value, the
				// identifier set above and the fixed label "AWS_RDS_INSTANCE".
				dBInstance.Tags = GetTags(sourceResult["TagSet"], dBInstance.DBInstanceIdentifier, "AWS_RDS_INSTANCE");
			}
            return dBInstance;
        }

		/// <summary>
		/// Reads the CalvinoSecurityGroupMembership key, which holds one dictionary for a single
		/// membership or an object array for several; both forms produce a list.
		/// </summary>
		private List<CalvinoSecurityGroupMembership> GetCalvinoSecurityGroups(object sourceCalvinoSecurityGroups)
		{
			List<CalvinoSecurityGroupMembership> sourceList = new List<CalvinoSecurityGroupMembership>();

			var sourceData = sourceCalvinoSecurityGroups as Dictionary<string, object>;
			CalvinoSecurityGroupMembershipUnmarshaller calvinoSecurityGroupMembershipUnmarshaller = new CalvinoSecurityGroupMembershipUnmarshaller();

			// The dictionary cast tells the forms apart: a dictionary means one membership, and
			// null means the value is taken as an array.
			Dictionary<string, object> dictionaryWithDataMembers = sourceData["CalvinoSecurityGroupMembership"] as Dictionary<string, object>;
	        if (dictionaryWithDataMembers == null) // Collection
	        {
		        foreach (var listItem in (sourceData["CalvinoSecurityGroupMembership"] as object[]))
		        {
			        // Items are unmarshalled in array order, so the list keeps the source order.
			        sourceList.Add(calvinoSecurityGroupMembershipUnmarshaller.Unmarshall(listItem as Dictionary<string, object>));
		        }
	        }
	        else // Obj
	        {
		        sourceList.Add(calvinoSecurityGroupMembershipUnmarshaller.Unmarshall(dictionaryWithDataMembers));
	        }

			return sourceList;

		}
		/// <summary>
		/// Read-replica identifiers sit under a Member key, with one identifier arriving as a
		/// string and several as an object array; for example, two replicas give an array of two
		/// strings and a list of two wrappers.
		/// </summary>
		private List<ReadReplicaDBInstanceIdentifier> GetReadReplicaDBInstanceIdentifiers(object sourceReadReplicaDBInstanceIdentifiers)
		{
			List<ReadReplicaDBInstanceIdentifier> sourceList = new List<ReadReplicaDBInstanceIdentifier>();

			var sourceData = sourceReadReplicaDBInstanceIdentifiers as Dictionary<string, object>;

	        // The string cast decides the form: non-null means exactly one identifier, and null
	        // means the value is taken as an array.
	        var colSourceData = sourceData["Member"] as string;

	        if (colSourceData == null) // Collection
	        {
		        foreach (var listItem in (sourceData["Member"] as object[]))
		        {
			        var item = new ReadReplicaDBInstanceIdentifier();
			        // An array item that is not a string still adds a wrapper, with a null Value.
			        item.Value = listItem as string;

			        sourceList.Add(item);
		        }
	        }
	        else // Obj
	        {
				var item = new ReadReplicaDBInstanceIdentifier();
				item.Value = colSourceData;
		        sourceList.Add(item);

	        }

			return sourceList;

		}
		/// <summary>
		/// Parameter groups follow the same single-or-array rule under the DBParameterGroup key,
		/// and DBParameterGroupStatusUnmarshaller builds each entry.
		/// </summary>
		private List<DBParameterGroupStatus> GetDBParameterGroups(object sourceDBParameterGroups)
		{
			List<DBParameterGroupStatus> sourceList = new List<DBParameterGroupStatus>();

			var sourceData = sourceDBParameterGroups as Dictionary<string, object>;

			Dictionary<string, object> dictionaryWithDataMembers = sourceData["DBParameterGroup"] as Dictionary<string, object>;
			DBParameterGroupStatusUnmarshaller dBParameterGroupStatusUnmarshaller = new DBParameterGroupStatusUnmarshaller();
	        if (dictionaryWithDataMembers == null) // Collection
	        {
		        foreach (var listItem in (sourceData["DBParameterGroup"] as object[]))
		        {
			        sourceList.Add(dBParameterGroupStatusUnmarshaller.Unmarshall(listItem as Dictionary<string, object>));
		        }
	        }
	        else // Obj
	        {
		        sourceList.Add(dBParameterGroupStatusUnmarshaller.Unmarshall(dictionaryWithDataMembers));
	        }

			return sourceList;

		}
		/// <summary>
		/// Option group memberships use the OptionGroupMembership key with the same single-or-array
		/// handling.
		/// </summary>
		private List<OptionGroupMembership> GetOptionGroupMemberships(object sourceOptionGroupMemberships)
		{
			List<OptionGroupMembership> sourceList = new List<OptionGroupMembership>();

			var sourceData = sourceOptionGroupMemberships as Dictionary<string, object>;

			Dictionary<string, object> dictionaryWithDataMembers = sourceData["OptionGroupMembership"] as Dictionary<string, object>;
			OptionGroupMembershipUnmarshaller optionGroupMembershipUnmarshaller = new OptionGroupMembershipUnmarshaller();
	        if (dictionaryWithDataMembers == null) // Collection
	        {
		        foreach (var listItem in (sourceData["OptionGroupMembership"] as object[]))
		        {
			        sourceList.Add(optionGroupMembershipUnmarshaller.Unmarshall(listItem as Dictionary<string, object>));
		        }
	        }
	        else // Obj
	        {
		        sourceList.Add(optionGroupMembershipUnmarshaller.Unmarshall(dictionaryWithDataMembers));
	        }

			return sourceList;

		}
		/// <summary>
		/// DB security group memberships use the DBSecurityGroupMembership key with the same
		/// handling.
		/// </summary>
		private List<DBSecurityGroupMembership> GetDBSecurityGroups(object sourceDBSecurityGroups)
		{
			List<DBSecurityGroupMembership> sourceList = new List<DBSecurityGroupMembership>();

			var sourceData = sourceDBSecurityGroups as Dictionary<string, object>;

			Dictionary<string, object> dictionaryWithDataMembers = sourceData["DBSecurityGroupMembership"] as Dictionary<string, object>;
			DBSecurityGroupMembershipUnmarshaller dBSecurityGroupMembershipUnmarshaller = new DBSecurityGroupMembershipUnmarshaller();
	        if (dictionaryWithDataMembers == null) // Collection
	        {
		        foreach (var listItem in (sourceData["DBSecurityGroupMembership"] as object[]))
		        {
			        sourceList.Add(dBSecurityGroupMembershipUnmarshaller.Unmarshall(listItem as Dictionary<string, object>));
		        }
	        }
	        else // Obj
	        {
		        sourceList.Add(dBSecurityGroupMembershipUnmarshaller.Unmarshall(dictionaryWithDataMembers));
	        }

			return sourceList;

		}
		/// <summary>
		/// Status infos are keyed by Member, like read-replica identifiers, but each entry is a
		/// dictionary handed to DBInstanceStatusInfoUnmarshaller.
		/// </summary>
		private List<DBInstanceStatusInfo> GetDBInstanceStatusInfos(object sourceDBInstanceStatusInfos)
		{
			List<DBInstanceStatusInfo> sourceList = new List<DBInstanceStatusInfo>();

			var sourceData = sourceDBInstanceStatusInfos as Dictionary<string, object>;

			Dictionary<string, object> dictionaryWithDataMembers = sourceData["Member"] as Dictionary<string, object>;
			DBInstanceStatusInfoUnmarshaller dBInstanceStatusInfoUnmarshaller = new DBInstanceStatusInfoUnmarshaller();
	        if (dictionaryWithDataMembers == null) // Collection
	        {
		        foreach (var listItem in (sourceData["Member"] as object[]))
		        {
			        sourceList.Add(dBInstanceStatusInfoUnmarshaller.Unmarshall(listItem as Dictionary<string, object>));
		        }
	        }
	        else // Obj
	        {
		        // A single status entry still yields a one-element list, so callers can iterate
		        // StatusInfos without checking which form arrived.
		        sourceList.Add(dBInstanceStatusInfoUnmarshaller.Unmarshall(dictionaryWithDataMembers));
	        }

			return sourceList;

		}
	}
}
