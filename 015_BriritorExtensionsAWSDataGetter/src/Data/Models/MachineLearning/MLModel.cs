/*
 * Describes one machine learning model, with two fields the caller sets (connection name and
 * region) and the rest read from a JSON object by ReadJson. ReadJson matches property names
 * without regard to case and hands the nested endpoint and training parameter objects to the
 * ReadJson methods of RealtimeEndpointInfo and TrainingParameters, which consume them on the same
 * reader. For XML output the two nested objects get fixed element names and the Tags list is left
 * out.
 */
using QuanoLix;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.MachineLearning
{
    public class MLModel
    {
        #region Constructors

        public MLModel()
        {
        }

        /// <summary>
        /// Sets only Region; every other field stays at its default until assigned or read.
        /// </summary>
        public MLModel(string region)
        {
            this.Region = region;
        }
        #endregion

        #region Custom properties

        /// <summary>
        /// Not part of the JSON input: ReadJson never touches these two, so the caller fills them.
        /// </summary>
        public string DataConnectionName { get; set; }
        public string Region { get; set; }

        #endregion
        public string Algorithm { get; set; }
        public string CreatedAt { get; set; }
        public string CreatedByIamUser { get; set; }

        /// <summary>
        /// Serialized under this fixed element name; stays null when the JSON has no endpointinfo
        /// property.
        /// </summary>
        [XmlElement("AWS_MACHINELEARNING_MODEL_ENDPOINT_INFO")]
        public RealtimeEndpointInfo EndpointInfo { get; set; }
        public string InputDataLocationS3 { get; set; }
        public string LastUpdatedAt { get; set; }
        public string Message { get; set; }
        public string MLModelId { get; set; }
        public string MLModelType { get; set; }
        public string Name { get; set; }
        public double? ScoreThreshold { get; set; }
        public string ScoreThresholdLastUpdatedAt { get; set; }
        public long? SizeInBytes { get; set; }
        public string Status { get; set; }
        public string TrainingDataSourceId { get; set; }

        [XmlElement("AWS_MACHINELEARNING_MODEL_TRAINING_PARAMETERS")]
        public TrainingParameters TrainingParameters { get; set; }

        #region Json read methods

        /// <summary>
        /// Reads tokens until the end of the object at the entry depth; each recognised property
        /// name, lowered first, sets one field, and unknown names are passed over.
        /// </summary>
        public void ReadJson(AlfaJsonReader reader)
        {
            int parentDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != parentDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "algorithm":
                            Algorithm = reader.ReadAsString();
                            break;
                        case "createdat":
                            CreatedAt = reader.ReadAsString();
                            break;
                        case "createdbyiamuser":
                            CreatedByIamUser = reader.ReadAsString();
                            break;
                        // A fresh object is made and handed the same reader, so it reads the
                        // nested object's tokens and this loop then carries on from where it
                        // stopped.
                        case "endpointinfo":
                            EndpointInfo = new RealtimeEndpointInfo();
                            EndpointInfo.ReadJson(reader);
                            break;
                        case "inputdatalocations3":
                            InputDataLocationS3 = reader.ReadAsString();
                            break;
                        case "lastupdatedat":
                            LastUpdatedAt = reader.ReadAsString();
                            break;
                        case "message":
                            Message = reader.ReadAsString();
                            break;
                        case "mlmodelid":
                            MLModelId = reader.ReadAsString();
                            break;
                        case "mlmodeltype":
                            MLModelType = reader.ReadAsString();
                            break;
                        case "name":
                            Name = reader.ReadAsString();
                            break;
                        case "scorethreshold":
                            ScoreThreshold = reader.ReadAsDouble();
                            break;
                        case "scorethresholdlastupdatedat":
                            ScoreThresholdLastUpdatedAt = reader.ReadAsString();
                            break;
                        // The value is read as a string and converted, so a numeric string such as
                        // "1048576" gives 1048576; Convert.ToInt64 turns a null string into 0 and
                        // throws FormatException on text that is not an integer.
                        case "sizeinbytes":
                            SizeInBytes = Convert.ToInt64(reader.ReadAsString());
                            break;
                        case "status":
                            Status = reader.ReadAsString();
                            break;
                        case "trainingdatasourceid":
                            TrainingDataSourceId = reader.ReadAsString();
                            break;
                        case "trainingparameters":
                            this.TrainingParameters = new TrainingParameters();
                            this.TrainingParameters.ReadJson(reader);
                            break;
                    }
                }
            }
        }
        #endregion

        #region Tags instance collection

        private List<Tag> _tags = new List<Tag>();

        /// <summary>
        /// Left out of XML serialization; starts empty and ReadJson never fills it.
        /// </summary>
        [XmlIgnore]
        public List<Tag> Tags
        {
            get { return _tags; }
        }
        #endregion
    }
}
