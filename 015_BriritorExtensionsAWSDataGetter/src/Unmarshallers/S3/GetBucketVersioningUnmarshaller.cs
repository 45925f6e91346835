/*
 * Reads an S3 bucket-versioning XML file into a GetBucketVersioningResponse, using the same file
 * load, XmlReader and depth-bounded scan as the other file-based unmarshallers. When a
 * VersioningConfiguration element is found, a new BucketVersioning is stored on the shared
 * _response and reads its own content through ReadXml.
 */
using System;
using System.IO;
using System.Xml;
using Briritor.Extensions.AWSDataGetter.Data.Models.S3;
using Briritor.Extensions.AWSDataGetter.Data.Response.S3;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.S3;

public class GetBucketVersioningUnmarshaller : IUnmarshaller<GetBucketVersioningResponse, string>
{
    private GetBucketVersioningResponse _response;

    public GetBucketVersioningResponse Unmarshall(string filePath)
    {
        _response = new GetBucketVersioningResponse();
        using (var stringReader = new StringReader(File.ReadAllText(filePath)))
        {
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                Unmarshall(xmlReader);
            }
        }

        return _response;
    }

    private void Unmarshall(XmlReader reader)
    {
        var depth = reader.Depth;

        if (reader.IsEmptyElement)
            return;

        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    // A later VersioningConfiguration element would replace the earlier one; if
                    // none appears, Versioning keeps its default.
                    if (string.Equals(reader.Name, "VersioningConfiguration", StringComparison.OrdinalIgnoreCase))
                    {
                        _response.Versioning = new BucketVersioning();
                        _response.Versioning.ReadXml(reader);
                    }

                    break;
                case XmlNodeType.EndElement:
                    if (reader.Depth == depth)
                        return;
                    break;
            }
        }
    }
}
