/*
 * Builds a Route 53 Config model from a parsed key/value dictionary, reading Comment as text and
 * PrivateZone as a boolean; a null dictionary yields null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Briritor.Extensions.AWSDataGetter.Data.Models.Route53;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.Route53;

public class ConfigUnmarshaller : IUnmarshaller<Config, IDictionary<string, object>>
{
    public Config Unmarshall(IDictionary<string, object> sourceDictionary)
    {
        var result = new Config();
        var source = new SafeSearchDictionary<string, object>(sourceDictionary);

        if (sourceDictionary == null)
            return null;

        result.Comment = source["Comment"] as string;

        // Convert.ToBoolean gives false for a null string, so a null or non-string PrivateZone
        // value reads as false.
        result.PrivateZone =
            Convert.ToBoolean(source["PrivateZone"] as string, CultureInfo.InvariantCulture);

        return result;
    }
}
