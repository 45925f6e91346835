/*
 * Reads a JSON file of platform infos and paging links into a fresh response. It adds one Platform
 * per object under "platforminfos" and "platforminfo", and records whether a next page exists and
 * where it starts. The root loop handles two property names. "atom.link" goes to the link readers,
 * which gather PageLink objects into _pageLinks and then derive the paging fields. "platforminfos"
 * descends through UnmarshallProductInfos and UnmarshallProductInfo down to UnmarshallProducts.
 * Each reader stops at the closing token at the depth it recorded on entry, and both fields are
 * reset on every public call.
 */
using Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels;
using Briritor.Extensions.CommandCentralDataImport.Data.CommandCentralModels;
using Briritor.Extensions.CommandCentralDataImport.Data.Responses;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;
using QuanoLix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace Briritor.Extensions.CommandCentralDataImport.Data.Unmarshallers
{
    public class ListOfPlatformsJsonUnmarshaller : IJsonUnmarshaller, IUnmarshaller<string, ICommandCentralResponse>
    {
        private ICommandCentralResponse _response;
        /// <summary>
        /// Holds the links gathered during one call. The next-page check scans all of them, so the
        /// list is recreated per call.
        /// </summary>
        private List<PageLink> _pageLinks;

        /// <summary>
        /// State is reset before parsing, so one instance can be reused for successive pages
        /// without carrying over data or links.
        /// </summary>
        public ICommandCentralResponse Unmarshall(string filePath)
        {
            _response = new CommandCentralResponse();
            _pageLinks = new List<PageLink>();

            using (StringReader stringReader = new StringReader(File.ReadAllText(filePath).CleanInvalidXmlCharsEx()))
            {
                using (AlfaJsonReader reader = new AlfaJsonReader(stringReader))
                {
                    Unmarshall(reader);
                }
            }

            return _response;
        }

        private void Unmarshall(AlfaJsonReader reader)
        {
            int objectDepth = reader.Depth;
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                if (reader.IsProperty)
                {
                    // Matching ignores case. Other top-level properties are read past without
                    // effect, and the two sections may come in either order.
                    string currentProperty = reader.Value.ToString().ToLowerInvariant();
                    switch (currentProperty)
                    {
                        case "atom.link":
                            UnmarshallPageLinkInfo(reader);
                            break;

                        case "platforminfos":
                            UnmarshallProductInfos(reader);
                            break;
                    }
                }
            }
        }

        private void UnmarshallPageLinkInfo(AlfaJsonReader reader)
        {
            int objectDepth = reader.Depth;
            // This moves from the property name to its value. An array holds several links, a
            // single object holds one link, and any other value adds none.
            reader.Read();
            if (reader.IsArrayStart)
            {
                UnmarshallPageLinks(reader);
            }
            else if (reader.IsObjectStart)
            {
                UnmarshallPageLink(reader);
            }

            // ToLower lets "Next" match too. SingleOrDefault throws if two collected links are
            // "next", which also happens when a second atom.link section repeats one, because
            // _pageLinks keeps links from earlier sections.
            PageLink nextPageLink = _pageLinks.SingleOrDefault(p => p.Relation.ToLower().Equals("next"));
            if (nextPageLink == null)
            {
                _response.NextPageAvailable = false;
            }
            else
            {
                _response.NextPageAvailable = true;
                // The Uri constructor needs an absolute URI here. For a query of
                // ?start=40&size=20, the start value 40 becomes NextStartPage. If start is absent,
                // Get returns null and Int32.Parse throws.
                Uri nextPageUri = new Uri(nextPageLink.Href);
                _response.NextStartPage = Int32.Parse(HttpUtility.ParseQueryString(nextPageUri.Query).Get("start"));
            }
        }

        private void UnmarshallPageLinks(AlfaJsonReader reader)
        {
            // Walks the link array until its array end at the property's depth, reading each
            // object in it as one link.
            int parentPropertyDepth = reader.Depth;
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == parentPropertyDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallPageLink(reader);
                }
            }
        }

        private void UnmarshallPageLink(AlfaJsonReader reader)
        {
            int objectDepth = reader.Depth;
            // A link that lacks @href or @rel keeps that field unset, but it is still added to the
            // list.
            PageLink pageLink = new PageLink();
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                if (reader.IsProperty)
                {
                    string currentPropertyValue = reader.Value.ToString().ToLowerInvariant();
                    switch (currentPropertyValue)
                    {
                        case "@href":
                            pageLink.Href = reader.ReadAsString();
                            break;
                        case "@rel":
                            pageLink.Relation = reader.ReadAsString();
                            break;
                    }
                }
            }
            _pageLinks.Add(pageLink);
        }

        private void UnmarshallProductInfos(AlfaJsonReader reader)
        {
            // Reads inside the "platforminfos" object until its own end, acting only on a property
            // named "platforminfo".
            int parentPropertyDepth = reader.Depth;
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == parentPropertyDepth))
            {
                if (reader.IsProperty && ((string)reader.Value).ToLowerInvariant() == "platforminfo")
                {
                    UnmarshallProductInfo(reader);
                }
            }
        }

        private void UnmarshallProductInfo(AlfaJsonReader reader)
        {
            // Treats the "platforminfo" value as an array and reads each object start in it as one
            // platform.
            int parentPropertyDepth = reader.Depth;
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == parentPropertyDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallProducts(reader);
                }
            }
        }

        private void UnmarshallProducts(AlfaJsonReader reader)
        {
            int objectDepth = reader.Depth;
            // Each object becomes a Platform whatever the method is called. All listed fields,
            // including the CPU counts, are kept as strings.
            Platform product = new Platform();
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                if (reader.IsProperty)
                {
                    string currentPropertyValue = reader.Value.ToString().ToLowerInvariant();
                    switch (currentPropertyValue)
                    {
                        case "nodealias":
                            product.NodeAlias = reader.ReadAsString();
                            break;
                        case "code":
                            product.Code = reader.ReadAsString();
                            break;
                        case "displayname":
                            product.DisplayName = reader.ReadAsString();
                            break;
                        case "version":
                            product.Version = reader.ReadAsString();
                            break;
                        case "cpuarchitecture":
                            product.CpuArchitecture = reader.ReadAsString();
                            break;
                        case "cpucores":
                            product.CpuCores = reader.ReadAsString();
                            break;
                        case "cputype":
                            product.CpuType = reader.ReadAsString();
                            break;
                        case "hardwareids":
                            product.HardwareIds = reader.ReadAsString();
                            break;
                        case "latestmeteringtimestamp":
                            product.LatestMeteringTimeStamp = reader.ReadAsString();
                            break;
                        case "logicalcpucores":
                            product.LogicalCpuCores = reader.ReadAsString();
                            break;
                        case "physicalcpucores":
                            product.PhysicalCpuCores = reader.ReadAsString();
                            break;
                    }
                }
            }
            _response.Data.Add(product);
        }
    }
}
