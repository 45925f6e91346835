/*
 * Holds an optional enabled flag plus log group and log stream names, read from one JSON object by
 * ReadJson; properties missing from the input stay null.
 */
using QuanoLix;
using System;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class CloudWatchLoggingOptions
    {
        public bool? Enabled { get; set; }
        public string LogGroupName { get; set; }
        public string LogStreamName { get; set; }


        #region Json read methods

        public void ReadJson(AlfaJsonReader reader)
        {
            int parentDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != parentDepth))
            {
                if (reader.IsProperty)
                {
                    // Names are lowered before matching, so "LogGroupName" and "logGroupName" both
                    // fill LogGroupName; a name with no case here is passed over and the loop
                    // reads on.
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "enabled":
                            Enabled = reader.ReadAsBoolean();
                            break;
                        case "loggroupname":
                            LogGroupName = reader.ReadAsString();
                            break;
                        case "logstreamname":
                            LogStreamName = reader.ReadAsString();
                            break;
                    }
                }
            }
        }
        #endregion
    }
}
