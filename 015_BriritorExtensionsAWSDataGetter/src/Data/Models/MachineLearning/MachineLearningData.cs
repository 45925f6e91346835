/*
 * Container for XML output that holds models and tags in two lists created with the object.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Briritor.Extensions.AWSDataGetter.Data.Models.MachineLearning;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.MachineLearning
{
    public class MachineLearningData
    {

        #region Instance collection

        private List<MLModel> _mlModels = new List<MLModel>();

        /// <summary>
        /// XmlElement on a list writes each item directly as a repeated AWS_MACHINELEARNING_MODELS
        /// element, with no wrapping element.
        /// </summary>
        [XmlElement("AWS_MACHINELEARNING_MODELS")]
        public List<MLModel> MLModels
        {
            get { return _mlModels; }
        }
        #endregion

        #region Tag collection

        private List<Tag> _tags = new List<Tag>();

        [XmlElement("AWS_MACHINELEARNING_TAGS")]
        public List<Tag> Tags
        {
            get { return _tags; }
        }
        #endregion

    }
}
