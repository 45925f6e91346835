/*
 * Turns a blob-listing XML file into a ListOfBlobsResponse that holds one Blob per Blob element,
 * each blob's metadata, and the next-page marker. The public Unmarshall reads the whole file,
 * passes the text through StringExtensions.CleanInvalidXmlChars and walks it with a forward-only
 * XmlReader. Each private method takes the reader on a start tag, reads on through that element's
 * matching end tag, and hands child elements to the next method down. Results build up in the
 * per-thread _response, which the public method replaces before parsing and returns afterwards, so
 * the helpers only make sense inside that call. Element names are lowercased before matching, so
 * tag case does not matter.
 */
using System;
using System.IO;
using System.Xml;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using QuanoLix;

namespace Briritor.Extensions.AzureIntegration.Data.Unmarshallers
{
    /// <summary>
    /// Response Unmarshaller for ListOfBlobs operation.
    /// </summary>
    public class ListOfBlobsXmlUnmarshaller : AzureUnmarshaller<ListOfBlobsResponse>
    {
        /// <summary>
        /// One shared instance serves every caller; parse state lives in a field kept per thread, so
        /// concurrent callers do not overwrite each other's response.
        /// </summary>
        private static readonly ListOfBlobsXmlUnmarshaller _instance = new();

        /// <summary>
        /// Replaced at the start of each public Unmarshall call. The helpers add to it rather than
        /// return values, so they must run inside that call.
        /// </summary>
        [ThreadStatic]
        private static ListOfBlobsResponse _response;

        /// <summary>
        /// Private, so the only instance is the one exposed through Instance.
        /// </summary>
        private ListOfBlobsXmlUnmarshaller() { }

        /// <summary>
        /// Returns instance.
        /// </summary>
        public static ListOfBlobsXmlUnmarshaller Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Unmarshaller operation.
        /// </summary>
        public override ListOfBlobsResponse Unmarshall(string filePath)
        {
            // Must come before parsing because every helper writes into _response. A new object
            // also keeps an earlier call's blobs on this thread out of this result.
            _response = new ListOfBlobsResponse();
            // The whole file is read into one string and cleaned before the XmlReader sees it, so
            // memory use grows with file size.
            using (var stringReader = new StringReader(StringExtensions.CleanInvalidXmlChars(File.ReadAllText(filePath))))
            using (var reader = XmlReader.Create(stringReader))
                Unmarshall(reader);
            return _response;
        }

        /// <summary>
        /// Unmarshall operation.
        /// </summary>
        private void Unmarshall(XmlReader reader)
        {
            // Before the first Read the reader reports depth 0, the same depth as the root's end
            // tag. For <EnumerationResults><Blobs>…</Blobs></EnumerationResults>, the loop sees
            // the root at 0 and Blobs at 1, and it stops at </EnumerationResults> at 0.
            var originalDepth = reader.Depth;
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Called for every start tag at any depth, not only for the root's
                        // children, so Blobs or NextMarker is recognized wherever it appears.
                        // UnmarshallBlobs reads its whole subtree, so the Blob elements inside are
                        // not seen here again.
                        UnmarshallResponseElements(reader);
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == originalDepth)
                            return;
                        break;
                }
            }
        }

        /// <summary>
        /// Unmarshall response elements.
        /// </summary>
        private void UnmarshallResponseElements(XmlReader reader)
        {
            // Skips self-closing tags such as <NextMarker/>, which have no text node. Without this
            // check, the Read below would step past the tag onto whatever follows it.
            if (reader.IsEmptyElement) return;
            var reference = reader.Name.ToLowerInvariant();
            switch (reference)
            {
                case "blobs":
                    UnmarshallBlobs(reader);
                    break;
                case "nextmarker":
                    // Moves from the start tag onto its text child. For <NextMarker></NextMarker>
                    // it lands on the end tag instead, whose Value is an empty string.
                    reader.Read();
                    _response.NextPageMarker = reader.Value;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Unmarshall blobs.
        /// </summary>
        private void UnmarshallBlobs(XmlReader reader)
        {
            // The Blobs start tag and its matching end tag share a depth, which is how the loop
            // tells </Blobs> apart from the end tags of the elements nested inside it.
            var originalDepth = reader.Depth;
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Other element names are ignored, but this loop still visits their
                        // descendants, so a Blob nested inside another element is parsed too.
                        if (reader.Name.ToLowerInvariant().Equals("blob"))
                            UnmarshallBlob(reader);
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == originalDepth) return;
                        break;
                }
            }
        }

        /// <summary>
        /// Unmarshall blob.
        /// </summary>
        private void UnmarshallBlob(XmlReader reader)
        {
            var blob = new Blob();
            var originalDepth = reader.Depth;
            // A self-closing <Blob/> returns before the blob is added, so it contributes nothing
            // to the response.
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Every start tag below the Blob goes to UnmarshallBlobElements, at any
                        // depth. Fields wrapped in an intermediate element such as Properties are
                        // therefore still found: the wrapper's name falls to the default case, and
                        // the loop then reaches its children.
                        UnmarshallBlobElements(reader, blob);
                        break;
                    case XmlNodeType.EndElement:
                        // Deeper end tags such as </Properties> or </Name> are ignored. Only
                        // </Blob> at the starting depth adds the finished blob, so input that
                        // stops before it loses that blob.
                        if (reader.Depth == originalDepth)
                        {
                            _response.Blobs.Add(blob);
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Unmarshall blob attributes.
        /// </summary>
        private void UnmarshallBlobElements(XmlReader reader, Blob blob)
        {
            // Each case below reads one step ahead onto the element's text node. This check keeps
            // an empty element from making that read land on a node outside the element.
            if (reader.IsEmptyElement) return;
            var reference = reader.Name.ToLowerInvariant();
            switch (reference)
            {
                case "name":
                    reader.Read();
                    blob.Name = reader.Value;
                    break;
                case "snapshot":
                    reader.Read();
                    blob.Snapshot = reader.Value;
                    break;
                // Dates, lengths, the sequence number and the other fields up to BlobType are
                // stored as the raw text, without conversion.
                case "last-modified":
                    reader.Read();
                    blob.LastModified = reader.Value;
                    break;
                case "etag":
                    reader.Read();
                    blob.Etag = reader.Value;
                    break;
                case "content-length":
                    reader.Read();
                    blob.ContentLength = reader.Value;
                    break;
                case "content-type":
                    reader.Read();
                    blob.ContentType = reader.Value;
                    break;
                case "content-encoding":
                    reader.Read();
                    blob.ContentEncoding = reader.Value;
                    break;
                case "content-language":
                    reader.Read();
                    blob.ContentLanguage = reader.Value;
                    break;
                case "content-md5":
                    reader.Read();
                    blob.ContentMD5 = reader.Value;
                    break;
                case "cache-control":
                    reader.Read();
                    blob.CacheControl = reader.Value;
                    break;
                case "x-ms-blob-sequence-number":
                    reader.Read();
                    blob.BlobSequenceNumber = reader.Value;
                    break;
                case "blobtype":
                    reader.Read();
                    blob.BlobType = reader.Value;
                    break;
                case "leasestatus":
                    reader.Read();
                    blob.LeaseStatus = reader.Value;
                    break;
                case "leasestate":
                    reader.Read();
                    blob.LeaseState = reader.Value;
                    break;
                case "leaseduration":
                    reader.Read();
                    blob.LeaseDuration = reader.Value;
                    break;
                case "serverencrypted":
                    reader.Read();
                    // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
                    // FormatException for other text, which ends the whole Unmarshall call.
                    blob.ServerEncrypted = Convert.ToBoolean(reader.Value);
                    break;
                case "incrementalcopy":
                    reader.Read();
                    blob.IncrementalCopy = Convert.ToBoolean(reader.Value);
                    break;
                case "metadata":
                    // Each child element of Metadata becomes one name/value pair on this blob.
                    UnmarshallMetadata(reader, blob);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Unmarshall Metadata.
        /// </summary>
        private void UnmarshallMetadata(XmlReader reader, Blob blob)
        {
            var originalDepth = reader.Depth;
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        UnmarshallMetadataElements(reader, blob);
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == originalDepth) return;
                        break;
                }
            }
        }

        /// <summary>
        /// Unmarshall Metadata elements.
        /// </summary>
        private void UnmarshallMetadataElements(XmlReader reader, Blob blob)
        {
            // The child's own name, in its original case, becomes the key, and the text node after
            // it becomes the value. An empty child element is skipped and adds no item.
            if (reader.IsEmptyElement) return;
            var metadataItem = new MetadataItem();
            metadataItem.MetadataName = reader.Name;
            reader.Read();
            metadataItem.MetadataValue = reader.Value;
            blob.Metadata.Add(metadataItem);
        }
    }
}
