/*
 * Maps one hosted-zone dictionary to a HostedZone model. String fields are copied, the nested
 * Config dictionary is handed to ConfigUnmarshaller, and the record count is parsed. Any TagSet is
 * turned into tags through the inherited GetTags helper. ListHostedZonesUnmarshaller calls this
 * once per zone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.AWSDataGetter.Data.Models.Route53;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.Route53;

public class HostedZoneUnmarshaller : AmazonServiceResponseUnmarshaller,
    IUnmarshaller<HostedZone, IDictionary<string, object>>
{
    public HostedZone Unmarshall(IDictionary<string, object> sourceDictionary)
    {
        var result = new HostedZone();
        var source = new SafeSearchDictionary<string, object>(sourceDictionary);
        var configUnmarshaller = new ConfigUnmarshaller();

        if (sourceDictionary == null) return null;
        result.Id = source["Id"] as string;
        result.Name = source["Name"] as string;
        result.CallerReference = source["CallerReference"] as string;

        // Config is only unmarshalled when present. A value that is not a Dictionary<string,
        // object> becomes null through the cast, and ConfigUnmarshaller then returns null.
        var configContent = source["Config"];
        if (configContent != null)
            result.Config = configUnmarshaller.Unmarshall(configContent as Dictionary<string, object>);

        // A null count string converts to 0 rather than throwing.
        result.ResourceRecordSetCount =
            Convert.ToUInt64(source["ResourceRecordSetCount"] as string, CultureInfo.InvariantCulture);

        var tagSet = source["TagSet"];
        // The zone Id read above and a fixed resource-type string go along with the tag set, so Id
        // has to be assigned before this call.
        if (tagSet != null) result.Tags = GetTags(tagSet, result.Id, "AWS_ROUTE53_HOSTED_ZONE");
        return result;
    }
}
