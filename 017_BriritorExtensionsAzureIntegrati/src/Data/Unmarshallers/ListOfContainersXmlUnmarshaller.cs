/*
 * Reads a saved XML container listing from a file into a ListOfContainersResponse. The file text
 * passes through CleanInvalidXmlChars and is then walked by an XmlReader through one method per
 * nesting level: the root, the containers list, a single container and its metadata. Each level
 * records the reader's depth on entry and reads forward until it reaches the end tag at that same
 * depth. A nested method therefore leaves the reader on its own closing tag, and the caller's loop
 * resumes from there. Containers and the next-page marker go into the per-thread _response, which
 * Unmarshall(string) must create before any helper runs.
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
    ///  Unmarshaller to parse List of Containers XML response
    /// </summary>
    public class ListOfContainersXmlUnmarshaller : AzureUnmarshaller<ListOfContainersResponse>
    {
        /// <summary>
        /// A single shared instance serves every caller, and _response is kept per thread, so
        /// overlapping calls on different threads do not mix their results.
        /// </summary>
        private static readonly ListOfContainersXmlUnmarshaller _instance = new ListOfContainersXmlUnmarshaller();
        /// <summary>
        /// Each thread's copy starts as null, so the `_response.` dereferences in the helpers rely
        /// on Unmarshall(string) assigning it first.
        /// </summary>
        [System.ThreadStatic]
        private static ListOfContainersResponse? _response;

        public static ListOfContainersXmlUnmarshaller Instance => _instance;

        private ListOfContainersXmlUnmarshaller()
        {
        }

        /// <summary>
        /// The whole file is read into memory before parsing. The returned object is the one
        /// assigned at the start of this call, so a later call on the same thread replaces the
        /// field but not objects already returned.
        /// </summary>
        public override ListOfContainersResponse Unmarshall(string filePath)
        {
            _response = new ListOfContainersResponse();
            using (var stream = new StringReader((File.ReadAllText(filePath)).CleanInvalidXmlChars()))
            using (var reader = XmlReader.Create(stream))
            {
                Unmarshall(reader);
            }

            return _response;
        }

        private void Unmarshall(XmlReader reader)
        {
            // Before the first Read the reader sits at depth 0, the same depth the root element
            // and its end tag report, so the root's end tag ends this loop. Example depths: root
            // (0) > containers (1) > container (2) > name (3).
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
                        // Every element not consumed by a nested method arrives here at any depth,
                        // so a nextmarker is recognized wherever it sits outside the containers
                        // list.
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

            // Lowercasing makes the match case-insensitive, so NextMarker and nextmarker both hit
            // the second case; other element names are ignored.
            switch (reader.Name.ToLowerInvariant())
            {
                case "containers":
                    UnmarshallContainers(reader);
                    return;
                case "nextmarker":
                    // Read moves onto the text node, whose Value is the marker; an element with no
                    // text leaves the reader on its end tag, where Value is empty.
                    reader.Read();
                    _response.NextPageMarker = reader.Value;
                    return;
            }
        }
        private void UnmarshallContainers(XmlReader reader)
        {
            int containersDepth = reader.Depth;
            if (reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Only container elements are parsed; any other child of the list is
                        // stepped over node by node by this loop.
                        if (reader.Name.ToLowerInvariant().Equals("container"))
                        {
                            UnmarshallContainer(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == containersDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }

        private void UnmarshallContainer(XmlReader reader)
        {
            var container = new Container();

            int containerDepth = reader.Depth;
            // A self-closing container returns before the Add below, so it contributes no entry to
            // the list.
            if (reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // This runs for every element inside the container, not only direct
                        // children, so a field wrapped in an intermediate element is still matched
                        // by name.
                        UnmarshallContainerElements(reader, container);
                        break;
                    case XmlNodeType.EndElement:
                        // End tags of fields are deeper, for example 3 for a name inside a
                        // container at 2, so only the container's own end tag adds it.
                        if (reader.Depth == containerDepth)
                        {
                            _response!.Containers.Add(container);
                            return;
                        }

                        break;
                }
            }
        }

        private void UnmarshallContainerElements(XmlReader reader, Container container)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            switch (reader.Name.ToLowerInvariant())
            {
                // Each field is copied as raw text from the node after the start tag; dates and
                // etags are not parsed or validated here.
                case "name":
                    reader.Read();
                    container.Name = reader.Value;
                    return;
                case "last-modified":
                    reader.Read();
                    container.LastModified = reader.Value;
                    return;
                case "etag":
                    reader.Read();
                    container.Etag = reader.Value;
                    return;
                case "leasestatus":
                    reader.Read();
                    container.LeaseStatus = reader.Value;
                    return;
                case "leasestate":
                    reader.Read();
                    container.LeaseState = reader.Value;
                    return;
                case "leaseduration":
                    reader.Read();
                    container.LeaseDuration = reader.Value;
                    return;
                case "publicaccess":
                    reader.Read();
                    container.PublicAccess = reader.Value;
                    return;
                case "metadata":
                    // Handing metadata to its own method keeps a metadata child named, for
                    // example, name from overwriting the container's Name; on return the reader is
                    // on the metadata end tag.
                    UnmarshallMetadata(reader, container);
                    return;
            }
        }
        private void UnmarshallMetadata(XmlReader reader, Container container)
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
                        UnmarshallMetadataElements(reader, container);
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

        private void UnmarshallMetadataElements(XmlReader reader, Container container)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            var metadatItem = new MetadataItem();
            // The key keeps the element's original case, unlike the lowercased field matching, and
            // the value is the text node that follows.
            metadatItem.MetadataName = reader.Name;

            reader.Read();
            metadatItem.MetadataValue = reader.Value;

            // A new Container must already hold a non-null Metadata list for this Add to work.
            container.Metadata!.Add(metadatItem);
        }
    }
}
