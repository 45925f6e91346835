/*
 * Reads only the automated snapshot start hour from a JSON object, matching its lowered name.
 * Every other property is passed over until the object end at the entry depth.
 */
using System;
using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Elasticsearch
{
    public class SnapshotOptions
    {
        public int? AutomatedSnapshotStartHour { get; set; }

        public void ReadJson(AlfaJsonReader reader)
        {
            var entryDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != entryDepth))
            {
                if (reader.IsProperty && reader.Value.ToString().ToLower() == "automatedsnapshotstarthour")
                {
                    AutomatedSnapshotStartHour = reader.ReadAsInt32();
                }
            }
        }
    }
}
