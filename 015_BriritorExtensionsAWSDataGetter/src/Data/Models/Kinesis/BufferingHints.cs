/*
 * Holds an optional buffering interval in seconds and size in megabytes, filled from one JSON
 * object by ReadJson; a property absent from the input leaves its value null.
 */
using QuanoLix;
using System;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class BufferingHints
    {
        public int? IntervalInSeconds { get; set; }
        public int? SizeInMBs { get; set; }


        #region Json read methods

        public void ReadJson(AlfaJsonReader reader)
        {
            int parentDepth = reader.Depth;

            // Ends at the object end at the depth recorded on entry, or when the reader has no
            // more tokens.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != parentDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "intervalinseconds":
                            IntervalInSeconds = reader.ReadAsInt32();
                            break;
                        case "sizeinmbs":
                            SizeInMBs = reader.ReadAsInt32();
                            break;
                    }
                }
            }
        }
        #endregion
    }
}
