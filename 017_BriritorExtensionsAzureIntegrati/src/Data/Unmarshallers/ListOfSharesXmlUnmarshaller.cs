/*
 * Turns a saved XML share listing from a file into a ListOfSharesResponse holding each share's
 * name, last-modified time, etag, quota and metadata, plus the next-page marker. Once
 * CleanInvalidXmlChars has been applied, an XmlReader is driven through one method per level:
 * root, shares list, share, metadata. Each method notes its starting depth and stops at the end
 * tag of that depth, so nested calls consume exactly their own subtree before control returns.
 * Results accumulate in the per-thread _response, which the public Unmarshall creates before the
 * walk begins.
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
    /// Unmarshaller to parse List of Shares XML response
    /// </summary>
    public class ListOfSharesXmlUnmarshaller : AzureUnmarshaller<ListOfSharesResponse>
    {
        /// <summary>
        /// The shared singleton keeps per-call state in _response, kept per thread so calls may
        /// run at the same time.
        /// </summary>
        private static readonly ListOfSharesXmlUnmarshaller _instance = new ListOfSharesXmlUnmarshaller();
        /// <summary>
        /// Null on each thread until Unmarshall(string) assigns it, which the helpers' direct
        /// `_response.` accesses depend on.
        /// </summary>
        [System.ThreadStatic]
        private static ListOfSharesResponse? _response;

        public static ListOfSharesXmlUnmarshaller Instance => _instance;

        private ListOfSharesXmlUnmarshaller()
        {
        }

        /// <summary>
        /// The file is loaded completely into a string and cleaned before an XmlReader is built
        /// over it.
        /// </summary>
        public override ListOfSharesResponse Unmarshall(string filePath)
        {
            _response = new ListOfSharesResponse();
            using (var stream = new StringReader((File.ReadAllText(filePath)).CleanInvalidXmlChars()))
            using (XmlReader? reader = XmlReader.Create(stream))
            {
                Unmarshall(reader);
            }

            return _response;
        }

        private void Unmarshall(XmlReader reader)
        {
            // The reader has not moved yet, so this is depth 0, the depth of the root element's
            // end tag that ends the walk.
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
                        // Any element not consumed deeper down reaches this dispatch, whatever its
                        // depth.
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

            // Names are lowercased before matching, so shares and nextmarker are accepted in any
            // letter case.
            switch (reader.Name.ToLowerInvariant())
            {
                case "shares":
                    this.UnmarshallShares(reader);
                    return;
                case "nextmarker":
                    // The marker is the Value of the text node after the start tag, or an empty
                    // string when the element has no text.
                    reader.Read();
                    _response.NextPageMarker = reader.Value;
                    return;
            }
        }
        private void UnmarshallShares(XmlReader reader)
        {
            // This holds the shares element's depth; the loop ends at the end tag with that depth.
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
                        // Only share elements create entries; other children are passed over.
                        if (reader.Name.ToLowerInvariant().Equals("share"))
                        {
                            this.UnmarshallShare(reader);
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

        private void UnmarshallShare(XmlReader reader)
        {
            var share = new Share();

            int containerDepth = reader.Depth;
            // A self-closing share element returns before the Add, so it yields no entry.
            if (reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Elements at any depth inside the share are matched against the field
                        // names, not just its direct children.
                        this.UnmarshallShareElements(reader, share);
                        break;
                    case XmlNodeType.EndElement:
                        // The Add happens only on the share's own end tag; deeper end tags, such
                        // as a name's, are passed over.
                        if (reader.Depth == containerDepth)
                        {
                            _response!.Shares.Add(share);
                            return;
                        }

                        break;
                }
            }
        }

        private void UnmarshallShareElements(XmlReader reader, Share share)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            switch (reader.Name.ToLowerInvariant())
            {
                case "name":
                    reader.Read();
                    share.Name = reader.Value;
                    return;
                case "last-modified":
                    reader.Read();
                    share.LastModified = reader.Value;
                    return;
                case "etag":
                    reader.Read();
                    share.Etag = reader.Value;
                    return;
                case "quota":
                    reader.Read();
                    // Quota is stored as the element's raw text without numeric conversion.
                    share.Quota = reader.Value;
                    return;
                case "metadata":
                    // A separate method keeps metadata children from being taken for share fields
                    // of the same name.
                    this.UnmarshallMetadata(reader, share);
                    return;
            }
        }

        private void UnmarshallMetadata(XmlReader reader, Share share)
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
                        this.UnmarshallMetadataElements(reader, share);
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

        private void UnmarshallMetadataElements(XmlReader reader, Share share)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            var metadatItem = new MetadataItem();
            // The element name, in its original case, becomes the key, and the next text node
            // becomes the value.
            metadatItem.MetadataName = reader.Name;

            reader.Read();
            metadatItem.MetadataValue = reader.Value;

            // The Add assumes a new Share already holds a non-null Metadata list.
            share.Metadata.Add(metadatItem);
        }
    }
}
