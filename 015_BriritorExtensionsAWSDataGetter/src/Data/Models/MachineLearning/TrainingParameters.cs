/*
 * Holds a model's training settings as strings and fills them from a JSON object in ReadJson,
 * which MLModel calls for its trainingparameters property. Keys other than algorithm carry an
 * "sgd." prefix both in the JSON matching and in the XML element names, and each value is kept as
 * text with no numeric parsing.
 */
using QuanoLix;
using System;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.MachineLearning
{
    public class TrainingParameters
    {
        [XmlElement("algorithm")]
        public string Algorithm { get; set; }

        /// <summary>
        /// XML element names may contain dots, so these names are written exactly as given, for
        /// example sgd.maxPasses.
        /// </summary>
        [XmlElement("sgd.maxMLModelSizeInBytes")]
        public string MaxMLModelSizeInBytes { get; set; }

        [XmlElement("sgd.maxPasses")]
        public string MaxPasses { get; set; }

        [XmlElement("sgd.shuffleType")]
        public string ShuffleType { get; set; }

        [XmlElement("sgd.l1RegularizationAmount")]
        public string L1RegularizationAmount { get; set; }

        [XmlElement("sgd.l2RegularizationAmount")]
        public string L2RegularizationAmount { get; set; }


        #region Json read methods

        public void ReadJson(AlfaJsonReader reader)
        {
            int parentDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != parentDepth))
            {
                if (reader.IsProperty)
                {
                    // The whole key, prefix included, is lowered before matching: "sgd.maxPasses"
                    // becomes "sgd.maxpasses" and fills MaxPasses, while a key without the prefix
                    // matches nothing.
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "algorithm":
                            Algorithm = reader.ReadAsString();
                            break;
                        case "sgd.maxmlmodelsizeinbytes":
                            MaxMLModelSizeInBytes = reader.ReadAsString();
                            break;
                        case "sgd.maxpasses":
                            MaxPasses = reader.ReadAsString();
                            break;
                        case "sgd.shuffletype":
                            ShuffleType = reader.ReadAsString();
                            break;
                        case "sgd.l1regularizationamount":
                            L1RegularizationAmount = reader.ReadAsString();
                            break;
                        case "sgd.l2regularizationamount":
                            L2RegularizationAmount = reader.ReadAsString();
                            break;
                    }
                }
            }
        }
        #endregion
    }
}
