/*
 * Reads a domain's EBS storage options from a JSON object, matching lowered property names and
 * ignoring others. The flags come from ReadAsBoolean, while volume type, size and IOPS are all
 * kept as strings.
 */
using System;
using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Elasticsearch
{
    public class EBSOptions
    {
        public bool? EBSEnabled { get; set; }

        public bool? EncryptionEnabled { get; set; }

        public string VolumeType { get; set; }

        public string VolumeSize { get; set; }

        public string Iops { get; set; }

        public void ReadJson(AlfaJsonReader reader)
        {
            var entryDepth = reader.Depth;

            // The loop ends at an object end at the entry depth; object ends at other depths do
            // not stop it.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != entryDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "ebsenabled":
                            EBSEnabled = reader.ReadAsBoolean();
                            break;

                        case "encryptionenabled":
                            EncryptionEnabled = reader.ReadAsBoolean();
                            break;

                        case "volumetype":
                            VolumeType = reader.ReadAsString();
                            break;

                        // Size is stored as text, so no numeric conversion or range check happens
                        // here.
                        case "volumesize":
                            VolumeSize = reader.ReadAsString();
                            break;

                        case "iops":
                            Iops = reader.ReadAsString();
                            break;

                    }
                }
            }
        }

    }
}
