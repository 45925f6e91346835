using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    /// <summary>
    /// Maps one CALVINO entry from a parsed EC2 response into a Calvino for the given region.
    /// </summary>
    public class CalvinoUnmarshaller : EC2Unmarshaller, IUnmarshaller<Calvino, IDictionary<string, object>>
    {
        public CalvinoUnmarshaller(string region) : base(region)
        {
        }

        public Calvino Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var calvino = new Calvino();
            var sourceSearchDictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            calvino.Region = Region;
            calvino.CidrBlock = sourceSearchDictionary["cidrBlock"] as string;
            calvino.DhcpOptionsId = sourceSearchDictionary["dhcpOptionsId"] as string;
            calvino.InstanceTenancy = sourceSearchDictionary["instanceTenancy"] as string;
            // A missing isDefault string converts to false.
            calvino.IsDefault = Convert.ToBoolean(sourceSearchDictionary["isDefault"] as string, CultureInfo.InvariantCulture);
            calvino.State = sourceSearchDictionary["state"] as string;
            calvino.CalvinoId = sourceSearchDictionary["calvinoId"] as string;
            var tagSet = sourceSearchDictionary["tagSet"];
            if (tagSet != null)
            {
                // Tags are keyed by the CALVINO id, which is read just above, so that assignment has
                // to stay first.
                calvino.Tags = GetTags(tagSet, calvino.CalvinoId, "AWS_CALVINO");
            }

            return calvino;
        }
    }
}
