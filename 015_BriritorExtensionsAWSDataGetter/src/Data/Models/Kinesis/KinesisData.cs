/*
 * Collects the streams, delivery streams and tags gathered for Kinesis into one XML-serializable
 * container.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class KinesisData
    {
        /// <summary>
        /// Each list is getter-only and created with the object, so it is never null and callers
        /// add to it; XmlElement writes each item as a repeated element with no wrapper.
        /// </summary>
        [XmlElement("AWS_KINESIS_STREAMS")]
        public List<StreamDescription> Streams
        {
            get
            {
                return _streams;
            }
        }

        [XmlElement("AWS_KINESIS_DELIVERY_STREAMS")]
        public List<DeliveryStreamDescription> DeliveryStreams
        {
            get
            {
                return _deliveryStreams;
            }
        }

        [XmlElement("AWS_KINESIS_TAGS")]
        public List<Tag> Tags
        {
            get
            {
                return _tags;
            }
        }


        private List<StreamDescription> _streams
            = new List<StreamDescription>();

        private List<DeliveryStreamDescription> _deliveryStreams
          = new List<DeliveryStreamDescription>();

        private List<Tag> _tags
            = new List<Tag>();

    }
}
