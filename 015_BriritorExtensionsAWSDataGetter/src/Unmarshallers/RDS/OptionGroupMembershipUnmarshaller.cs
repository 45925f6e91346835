/*
 * Converts one option group membership dictionary into an OptionGroupMembership holding its name
 * and status; DBInstanceUnmarshaller calls it for each entry under OptionGroupMemberships.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;
using System.Collections.Generic;
using System;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.RDS
{
    using System.Collections.Concurrent;
    /// <summary>
    /// Response Unmarshaller for OptionGroupMembership Object
    /// </summary>   
    public class OptionGroupMembershipUnmarshaller : IUnmarshaller<OptionGroupMembership, IDictionary<string, object>>
    {
        /// <summary>
        /// Unmarshaller the OptionGroupMembership response
        /// </summary>
        /// <returns>OptionGroupMembership object</returns>
		public OptionGroupMembership Unmarshall(IDictionary<string, object> sourceDictionary)
        {

            OptionGroupMembership optionGroupMembership = new OptionGroupMembership();

            var sourceResult = new SafeSearchDictionary<string, object>(sourceDictionary);
            // A null source returns null instead of an empty membership.
            if (sourceDictionary == null)
                return null;

			// Both values are taken as strings without conversion, and any other type becomes null
			// through the as cast.
			optionGroupMembership.OptionGroupName = sourceResult["OptionGroupName"] as string;
			optionGroupMembership.Status = sourceResult["Status"] as string;
            return optionGroupMembership;
        }
	}
}
