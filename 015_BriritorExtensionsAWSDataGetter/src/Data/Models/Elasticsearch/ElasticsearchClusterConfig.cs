/*
 * Reads an Elasticsearch domain's cluster configuration from a JSON object via AlfaJsonReader.
 * ElasticsearchDomainStatus calls it when it meets the elasticsearchclusterconfig property. Names
 * are lowered before matching, so InstanceType and instancetype reach the same case; counts use
 * ReadAsInt32 and flags use ReadAsBoolean.
 */
using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Elasticsearch
{
    public class ElasticsearchClusterConfig
    {
        public string InstanceType { get; set; }

        public int? InstanceCount { get; set; }

        public bool? DedicatedMasterEnabled { get; set; }

        public string DedicatedMasterType { get; set; }

        public int? DedicatedMasterCount { get; set; }

        public bool? ZoneAwarenessEnabled { get; set; }

        public void ReadJson(AlfaJsonReader reader)
        {
            // The depth is taken on entry, while the reader sits on the property name in the
            // parent object. The loop runs until an object end is reported at that same depth.
            var entryDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != entryDepth))
            {
                if (reader.IsProperty)
                {
                    // Properties not listed here fall through, and the loop reads past their
                    // tokens.
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "instancetype":
                            InstanceType = reader.ReadAsString();
                            break;

                        case "instancecount":
                            InstanceCount = reader.ReadAsInt32();
                            break;

                        case "dedicatedmasterenabled":
                            DedicatedMasterEnabled = reader.ReadAsBoolean();
                            break;

                        case "dedicatedmastertype":
                            DedicatedMasterType = reader.ReadAsString();
                            break;

                        case "dedicatedmastercount":
                            DedicatedMasterCount = reader.ReadAsInt32();
                            break;

                        case "zoneawarenessenabled":
                            ZoneAwarenessEnabled = reader.ReadAsBoolean();
                            break;
                    }
                }
            }
        }
    }
}
