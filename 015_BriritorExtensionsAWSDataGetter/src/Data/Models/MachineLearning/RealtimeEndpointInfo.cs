/*
 * Holds a model's real-time endpoint details as four strings, filled by ReadJson, which MLModel
 * calls when it meets the endpointinfo property.
 */
using QuanoLix;
using System;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.MachineLearning
{
    public class RealtimeEndpointInfo
    {
        public string CreatedAt { get; set; }
        public string EndpointStatus { get; set; }
        public string EndpointUrl { get; set; }
        /// <summary>
        /// Stored as a string like the other three fields; no numeric conversion is done here.
        /// </summary>
        public string PeakRequestsPerSecond { get; set; }


        #region Json read methods

        public void ReadJson(AlfaJsonReader reader)
        {
            int parentDepth = reader.Depth;

            // Runs until the object end at the entry depth, so the caller's loop resumes after
            // this nested object; without the depth check an inner end token would stop it early.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != parentDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "createdat":
                            CreatedAt = reader.ReadAsString();
                            break;
                        case "endpointstatus":
                            EndpointStatus = reader.ReadAsString();
                            break;
                        case "endpointurl":
                            EndpointUrl = reader.ReadAsString();
                            break;
                        case "peakrequestspersecond":
                            PeakRequestsPerSecond = reader.ReadAsString();
                            break;
                    }
                }
            }
        }
        #endregion
    }
}
