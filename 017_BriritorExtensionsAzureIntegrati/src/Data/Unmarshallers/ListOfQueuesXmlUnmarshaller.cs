/*
 * Parses a saved XML queue listing from a file into a ListOfQueuesResponse, collecting each
 * queue's name and metadata plus the next-page marker. After CleanInvalidXmlChars, an XmlReader is
 * walked by nested methods for the root, the queues list, a queue and its metadata. Each one
 * stores the depth at which it was entered and returns on the end tag at that depth, leaving the
 * reader positioned so its caller's loop carries on. All results go into the per-thread _response,
 * which only the public Unmarshall creates.
 */
#nullable enable
#pragma warning disable CS8602
using System.IO;
using System.Xml;
using QuanoLix;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Data.Responses;

namespace Briritor.Extensions.AzureIntegration.Data.Unmarshallers
{
    /// <summary>
    /// Unmarshaller to parse List of Queues XML response
    /// </summary>
    public class ListOfQueuesXmlUnmarshaller : AzureUnmarshaller<ListOfQueuesResponse>
    {
        /// <summary>
        /// Only one instance exists, and _response is reset on every call. It is kept per thread,
        /// so calls on different threads may overlap.
        /// </summary>
        private static readonly ListOfQueuesXmlUnmarshaller _instance = new ListOfQueuesXmlUnmarshaller();

        [System.ThreadStatic]
        private static ListOfQueuesResponse? _response;

        public static ListOfQueuesXmlUnmarshaller Instance => _instance;

        private ListOfQueuesXmlUnmarshaller()
        {
        }

        /// <summary>
        /// The response is created before parsing because every helper writes into _response
        /// instead of returning values.
        /// </summary>
        public override ListOfQueuesResponse Unmarshall(string filePath)
        {
            _response = new ListOfQueuesResponse();
            using (var stream = new StringReader((File.ReadAllText(filePath)).CleanInvalidXmlChars()))
            using (var reader = XmlReader.Create(stream))
            {
                Unmarshall(reader);
            }

            return _response;
        }

        private void Unmarshall(XmlReader reader)
        {
            // At this point no node has been read, so the depth is 0, matching the root element's
            // end tag that stops the loop.
            int rootDepth = reader.Depth;
            if (reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Elements left over by the nested methods, at any depth, are offered to
                        // the top-level switch, so a nextmarker outside the queues list is found
                        // wherever it sits.
                        UnmarshallResponseElements(reader);
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == rootDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }

        private void UnmarshallResponseElements(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            switch (reader.Name.ToLowerInvariant())
            {
                case "queues":
                    UnmarshallQueues(reader);
                    return;
                case "nextmarker":
                    // This steps onto the text node holding the marker; if the element is empty
                    // the reader lands on its end tag and the marker becomes an empty string.
                    reader.Read();
                    _response.NextPageMarker = reader.Value;
                    return;
            }
        }
        private void UnmarshallQueues(XmlReader reader)
        {
            int queuesDepth = reader.Depth;
            if (reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // The match is case-insensitive because of the lowercasing; elements other
                        // than queue inside the list are skipped.
                        if (reader.Name.ToLowerInvariant().Equals("queue"))
                        {
                            UnmarshallQueue(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == queuesDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }

        private void UnmarshallQueue(XmlReader reader)
        {
            var queue = new Queue();

            int queueDepth = reader.Depth;
            // A self-closing queue element returns here and is never added to Queues.
            if (reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Every element below the queue reaches the field switch, including ones
                        // nested inside wrapper elements.
                        UnmarshallQueueElements(reader, queue);
                        break;
                    case XmlNodeType.EndElement:
                        // Only the queue's own end tag has the recorded depth; end tags of its
                        // name or metadata children are deeper and do not trigger the Add.
                        if (reader.Depth == queueDepth)
                        {
                            _response!.Queues.Add(queue);
                            return;
                        }

                        break;
                }
            }
        }

        private void UnmarshallQueueElements(XmlReader reader, Queue queue)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            // Only name and metadata are read for a queue; any other element name is ignored.
            switch (reader.Name.ToLowerInvariant())
            {
                case "name":
                    reader.Read();
                    queue.Name = reader.Value;
                    return;

                case "metadata":
                    // Metadata children are parsed separately so one called name cannot replace
                    // the queue's Name.
                    UnmarshallMetadata(reader, queue);
                    return;
            }
        }

        private void UnmarshallMetadata(XmlReader reader, Queue queue)
        {
            int metadataDepth = reader.Depth;
            if (reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        UnmarshallMetadataElements(reader, queue);
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == metadataDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }

        private void UnmarshallMetadataElements(XmlReader reader, Queue queue)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            var metadatItem = new MetadataItem();
            // The metadata key is the element name as written, with its case kept, and the value
            // is the following text node.
            metadatItem.MetadataName = reader.Name;

            reader.Read();
            metadatItem.MetadataValue = reader.Value;

            queue.Metadata.Add(metadatItem);
        }
    }
}
