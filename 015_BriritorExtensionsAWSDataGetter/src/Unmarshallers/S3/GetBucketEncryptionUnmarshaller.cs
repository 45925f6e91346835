/*
 * Reads an S3 bucket-encryption XML file into a GetBucketEncryptionResponse. The public method
 * loads the file, opens an XmlReader and runs a private pass that scans from the document start to
 * the root's closing tag. Each Rule element becomes a ServerSideEncryptionRule that parses itself
 * through ReadXml and is appended to the shared _response.
 */
using System;
using System.IO;
using System.Xml;
using Briritor.Extensions.AWSDataGetter.Data.Models.S3;
using Briritor.Extensions.AWSDataGetter.Data.Response.S3;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.S3;

public class GetBucketEncryptionUnmarshaller : IUnmarshaller<GetBucketEncryptionResponse, string>
{
    private GetBucketEncryptionResponse _response;

    public GetBucketEncryptionResponse Unmarshall(string filePath)
    {
        _response = new GetBucketEncryptionResponse();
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
                    // Rule elements are matched at any depth and in any letter case. How far
                    // ReadXml advances the reader decides which node this loop sees next.
                    if (string.Equals(reader.Name, "Rule", StringComparison.OrdinalIgnoreCase))
                    {
                        var rule = new ServerSideEncryptionRule();
                        rule.ReadXml(reader);
                        _response.Rules.Add(rule);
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
