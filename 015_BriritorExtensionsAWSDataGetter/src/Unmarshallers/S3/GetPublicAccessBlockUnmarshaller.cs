/*
 * Reads an S3 public-access-block XML file into a GetPublicAccessBlockResponse. The file is loaded
 * whole, and an XmlReader scans it from the document start until the root's closing tag.
 */
using System;
using System.IO;
using System.Xml;
using Briritor.Extensions.AWSDataGetter.Data.Models.S3;
using Briritor.Extensions.AWSDataGetter.Data.Response.S3;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.S3;

public class GetPublicAccessBlockUnmarshaller : IUnmarshaller<GetPublicAccessBlockResponse, string>
{
    private GetPublicAccessBlockResponse _response;

    public GetPublicAccessBlockResponse Unmarshall(string filePath)
    {
        _response = new GetPublicAccessBlockResponse();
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
                    // When the PublicAccessBlockConfiguration element is matched, in any letter
                    // case, a new configuration object is stored on _response before its ReadXml
                    // reads the settings. Without a match, Configuration keeps its default.
                    if (string.Equals(reader.Name, "PublicAccessBlockConfiguration", StringComparison.OrdinalIgnoreCase))
                    {
                        _response.Configuration = new PublicAccessBlockConfiguration();
                        _response.Configuration.ReadXml(reader);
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
