/*
 * Reads a Route 53 resource-record-set listing from an XML file into a
 * ListResourceRecordSetsResponse. The public Unmarshall loads the whole file, opens an XmlReader
 * over it and lets a private pass fill the shared _response field. Nested elements go down a chain
 * of helpers: record sets, then each record set, then its alias target, geolocation and resource
 * records, then each record. Every helper notes the reader depth at its start element, returns at
 * once for an empty element, and reads forward to the end element at that same depth. Each helper
 * therefore consumes exactly its own subtree and leaves the reader on its closing tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Briritor.Extensions.AWSDataGetter.Data.Models.Route53;
using Briritor.Extensions.AWSDataGetter.Data.Response.Route53;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.Route53;

public class ListResourceRecordSetsUnmarshaller : IUnmarshaller<ListResourceRecordSetsResponse,string>
{
    /// <summary>
    /// Result shared by the public entry point and every private helper; each public call replaces
    /// it with a new response, so the helpers only make sense inside that call.
    /// </summary>
    private ListResourceRecordSetsResponse _response;
    public ListResourceRecordSetsResponse Unmarshall(string filePath)
    {

        _response = new ListResourceRecordSetsResponse();
        // The file is read fully into a string before parsing, so the whole document sits in
        // memory at once.
        using (var stringReader = new StringReader(File.ReadAllText(filePath)))
        {
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                Unmarshall(xmlReader);
            }
        }

        return _response;
    }

    /// <summary>
    /// Called before the reader has read any node, so depth is 0 and the loop covers the whole
    /// document; it returns at the end element at depth 0, which is the root's closing tag.
    /// </summary>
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
                    // Names are compared in lower case, so matching ignores case. Paging elements
                    // are recognised at any depth outside a ResourceRecordSets block. That block's
                    // contents are consumed by AddResourceRecordSets and never reach this switch.
                    switch (reader.Name.ToLower())
                    {
                        case "istruncated":
                            // ReadString returns the element's text and leaves the reader on its
                            // end tag, which the next Read steps past; text other than true or
                            // false throws FormatException.
                            _response.IsTruncated = Convert.ToBoolean(reader.ReadString());
                            break;
                        case "nextrecordidentifier":
                            // The NextRecordIdentifier element is stored in NextMarker.
                            _response.NextMarker = reader.ReadString();
                            break;
                        case "nextrecordname":
                            _response.NextRecordName = reader.ReadString();
                            break;
                        case "nextrecordtype":
                            _response.NextRecordType = reader.ReadString();
                            break;
                        case "resourcerecordsets":
                            AddResourceRecordSets(reader);
                            break;
                    }

                    break;
                // Inner end tags sit deeper than the start depth and are passed over.
                case XmlNodeType.EndElement:
                    if (reader.Depth == depth)
                        return;
                    break;
            }
        }
    }

    /// <summary>
    /// Entered with the reader on the ResourceRecordSets start tag; it adds one parsed record set
    /// per ResourceRecordSet child and stops at the matching end tag. An empty
    /// &lt;ResourceRecordSets/&gt; has no end tag, so the early return keeps the loop from running
    /// on through the rest of the document.
    /// </summary>
    private void AddResourceRecordSets(XmlReader reader)
    {
        var depth = reader.Depth;
        if (reader.IsEmptyElement)
            return;
        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    if (string.Equals(reader.Name, "ResourceRecordSet", StringComparison.OrdinalIgnoreCase))
                    {
                        // An empty ResourceRecordSet element yields null, which is still added to
                        // the list.
                        var recordSet = UnmarshallResourceRecordSet(reader);
                        _response.ResourceRecordSets.Add(recordSet);
                    }

                    break;
                case XmlNodeType.EndElement:
                    if (reader.Depth == depth)
                        return;
                    break;
            }
        }
    }

    /// <summary>
    /// Fills a ResourceRecordSet from its child elements until the end tag at the start depth.
    /// Unrecognised children are skipped. The nested AliasTarget, GeoLocation and ResourceRecords
    /// elements go to helpers that consume their whole subtree.
    /// </summary>
    private ResourceRecordSet UnmarshallResourceRecordSet(XmlReader reader)
    {
        var depth = reader.Depth;
        if (reader.IsEmptyElement)
            return null;

        var resourceRecordSet = new ResourceRecordSet();
        var iterate = true;
        while (iterate)
        {
            reader.Read();
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    switch (reader.Name.ToLower())
                    {
                        case "aliastarget":
                            // The helper returns with the reader on the AliasTarget end tag, which
                            // is deeper than this record set's depth, so this loop carries on
                            // rather than stopping.
                            resourceRecordSet.AliasTarget = UnmarshallAliasTarget(reader);
                            break;
                        case "failover":
                            resourceRecordSet.Failover = reader.ReadString();
                            break;
                        case "geolocation":
                            resourceRecordSet.GeoLocation = UnmarshallGeoLocation(reader);
                            break;
                        case "healthcheckid":
                            resourceRecordSet.HealthCheckId = reader.ReadString();
                            break;
                        case "multivalueanswer":
                            resourceRecordSet.MultiValueAnswer = Convert.ToBoolean(reader.ReadString());
                            break;
                        case "name":
                            resourceRecordSet.Name = reader.ReadString();
                            break;
                        case "region":
                            resourceRecordSet.Region = reader.ReadString();
                            break;
                        case "resourcerecords":
                            resourceRecordSet.ResourceRecords = UnmarshallResourceRecords(reader);
                            break;
                        case "setidentifier":
                            resourceRecordSet.SetIdentifier = reader.ReadString();
                            break;
                        case "trafficpolicyinstanceid":
                            resourceRecordSet.TrafficPolicyInstanceId = reader.ReadString();
                            break;
                        case "ttl":
                            // TTL and Weight are parsed with Convert.ToInt64; empty or non-numeric
                            // text throws FormatException.
                            resourceRecordSet.TTL = Convert.ToInt64(reader.ReadString());
                            break;
                        case "type":
                            resourceRecordSet.Type = reader.ReadString();
                            break;
                        case "weight":
                            resourceRecordSet.Weight = Convert.ToInt64(reader.ReadString());
                            break;
                    }

                    break;
                case XmlNodeType.EndElement:
                    if (reader.Depth == depth)
                        iterate = false;
                    break;
            }
        }

        return resourceRecordSet;
    }

    /// <summary>
    /// Reads DNSName, EvaluateTargetHealth and HostedZoneId from an AliasTarget element; an empty
    /// &lt;AliasTarget/&gt; yields null rather than an object with unset fields.
    /// </summary>
    private AliasTarget UnmarshallAliasTarget(XmlReader reader)
    {
        var depth = reader.Depth;
        if (reader.IsEmptyElement)
            return null;

        var aliasTarget = new AliasTarget();
        var iterate = true;
        while (iterate)
        {
            reader.Read();
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    switch (reader.Name.ToLower())
                    {
                        case "dnsname":
                            aliasTarget.DNSName = reader.ReadString();
                            break;
                        case "evaluatetargethealth":
                            // Accepts true or false in any letter case; other text throws
                            // FormatException.
                            aliasTarget.EvaluateTargetHealth = Convert.ToBoolean(reader.ReadString());
                            break;
                        case "hostedzoneid":
                            aliasTarget.HostedZoneId = reader.ReadString();
                            break;
                    }

                    break;
                case XmlNodeType.EndElement:
                    if (reader.Depth == depth)
                        iterate = false;
                    break;
            }
        }

        return aliasTarget;
    }

    /// <summary>
    /// Uses the same depth-bounded loop as the alias helper to fill the continent, country and
    /// subdivision codes; an empty element yields null.
    /// </summary>
    private GeoLocation UnmarshallGeoLocation(XmlReader reader)
    {
        var depth = reader.Depth;
        if (reader.IsEmptyElement)
            return null;

        var geoLocation = new GeoLocation();
        var iterate = true;
        while (iterate)
        {
            reader.Read();
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    switch (reader.Name.ToLower())
                    {
                        case "continentcode":
                            geoLocation.ContinentCode = reader.ReadString();
                            break;
                        case "countrycode":
                            geoLocation.CountryCode = reader.ReadString();
                            break;
                        case "subdivisioncode":
                            geoLocation.SubdivisionCode = reader.ReadString();
                            break;
                    }

                    break;
                case XmlNodeType.EndElement:
                    if (reader.Depth == depth)
                        iterate = false;
                    break;
            }
        }

        return geoLocation;
    }

    /// <summary>
    /// Collects one ResourceRecord per ResourceRecord child. Unlike the single-object helpers, an
    /// empty &lt;ResourceRecords/&gt; gives an empty list rather than null.
    /// </summary>
    private List<ResourceRecord> UnmarshallResourceRecords(XmlReader reader)
    {
        var resourceRecords = new List<ResourceRecord>();
        var depth = reader.Depth;
        if (reader.IsEmptyElement)
            return resourceRecords;
        var iterate = true;
        while (iterate)
        {
            reader.Read();
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    if (string.Equals(reader.Name, "ResourceRecord", StringComparison.OrdinalIgnoreCase))
                    {
                        var record = UnmarshallResourceRecord(reader);
                        resourceRecords.Add(record);
                    }

                    break;
                case XmlNodeType.EndElement:
                    if (reader.Depth == depth)
                        iterate = false;
                    break;
            }
        }

        return resourceRecords;
    }

    /// <summary>
    /// Reads only the Value child of one ResourceRecord and ignores its other children; an empty
    /// element yields null.
    /// </summary>
    private ResourceRecord UnmarshallResourceRecord(XmlReader reader)
    {
        var depth = reader.Depth;
        if (reader.IsEmptyElement)
            return null;
        var resourceRecord = new ResourceRecord();
        var iterate = true;
        while (iterate)
        {
            reader.Read();
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    if (string.Equals(reader.Name, "Value", StringComparison.OrdinalIgnoreCase))
                    {
                        resourceRecord.Value = reader.ReadString();
                    }

                    break;
                case XmlNodeType.EndElement:
                    if (reader.Depth == depth)
                        iterate = false;
                    break;
            }
        }

        return resourceRecord;
    }
}
