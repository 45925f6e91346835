/*
 * Reads a JSON file of product infos and paging links into a fresh response. It adds Product
 * entries to Data and records whether a next page exists and where it starts. The root loop sends
 * "atom.link" to the link readers, which collect PageLink objects and derive the paging fields. It
 * sends "productinfos" down through UnmarshallProductInfos and UnmarshallProductInfo to
 * UnmarshallProducts. Each product object may list environments, and CreateProductsForEnvironments
 * turns one parsed product into one entry per environment alias. Each reader stops at the closing
 * token at the depth it recorded on entry, and both fields are reset on every public call.
 */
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
    public class ListOfProductsJsonUnmarshaller : IJsonUnmarshaller, IUnmarshaller<string, ICommandCentralResponse>
    {
        private ICommandCentralResponse _response;
        /// <summary>
        /// Holds the links gathered during one call. The next-page check scans all of them, so the
        /// list is recreated per call.
        /// </summary>
        private List<PageLink> _pageLinks;

        /// <summary>
        /// State is reset before parsing, so one instance can be reused for successive pages
        /// without carrying over products or links.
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

                        case "productinfos":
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
            // "next", which also happens when a repeated atom.link section adds a second one.
            PageLink nextPageLink = _pageLinks.SingleOrDefault(p => p.Relation.ToLower().Equals("next"));
            if (nextPageLink == null)
            {
                _response.NextPageAvailable = false;
            }
            else
            {
                _response.NextPageAvailable = true;
                // The href must be an absolute URI. For a query of ?start=40&size=20,
                // NextStartPage becomes 40. If start is missing, Get returns null and Int32.Parse
                // throws.
                Uri nextPageUri = new Uri(nextPageLink.Href);
                _response.NextStartPage = Int32.Parse(HttpUtility.ParseQueryString(nextPageUri.Query).Get("start"));
            }
        }

        private void UnmarshallPageLinks(AlfaJsonReader reader)
        {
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
            // A link that lacks @href or @rel keeps that field unset, but it is still added.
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
            // Reads inside the "productinfos" object until its own end, acting only on a property
            // named "productinfo".
            int parentPropertyDepth = reader.Depth;
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == parentPropertyDepth))
            {
                if (reader.IsProperty && ((string)reader.Value).ToLowerInvariant() == "productinfo")
                {
                    UnmarshallProductInfo(reader);
                }
            }
        }

        private void UnmarshallProductInfo(AlfaJsonReader reader)
        {
            // Treats the "productinfo" value as an array and reads each object start in it as one
            // product.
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
            Product product = new Product();
            // The list starts empty, so a product with no environments property yields exactly one
            // entry. A repeated environments key replaces the earlier list.
            IList<string> environments = new List<string>();
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                if (reader.IsProperty)
                {
                    string currentPropertyValue = reader.Value.ToString().ToLowerInvariant();
                    switch (currentPropertyValue)
                    {
                        case "environments":
                            // The whole environments value is read here, so the @alias names
                            // inside it never reach this switch.
                            environments = UnmarshallProductEnvironments(reader);
                            break;
                        case "nodealias":
                            product.NodeAlias = reader.ReadAsString();
                            break;
                        case "canonicalid":
                            product.CanonicalId = reader.ReadAsString();
                            break;
                        case "code":
                            product.Code = reader.ReadAsString();
                            break;
                        case "displayname":
                            product.DisplayName = reader.ReadAsString();
                            break;
                        case "group":
                            product.Group = reader.ReadAsString();
                            break;
                        case "id":
                            product.Id = reader.ReadAsString();
                            break;
                        case "installtime":
                            product.InstallTime = reader.ReadAsString();
                            break;
                        case "parentid":
                            product.ParentId = reader.ReadAsString();
                            break;
                        case "version":
                            product.Version = reader.ReadAsString();
                            break;
                    }
                }
            }
            // Entries are built only after the object's closing token, so every parsed field is
            // known before the copies are made.
            IList<Product> products = CreateProductsForEnvironments(environments, product);
            _response.Data.AddRange(products);
        }

        private IList<string> UnmarshallProductEnvironments(AlfaJsonReader reader)
        {
            // This reads the value token. An array gives every alias in it, one object gives one
            // alias, and any other value, such as null, gives an empty list.
            int objectDepth = reader.Depth;
            IList<string> environments = new List<string>();
            reader.Read();
            if (reader.IsArrayStart)
            {
                environments = UnmarshallEnvironments(reader);
            }
            else if (reader.IsObjectStart)
            {
                environments.Add(UnmarshallEnvironment(reader));
            }
            return environments;
        }

        private IList<string> UnmarshallEnvironments(AlfaJsonReader reader)
        {
            // Collects every @alias property met before the array ends at the property's depth,
            // whichever object in the array holds it. An object without @alias adds nothing.
            int parentPropertyDepth = reader.Depth;
            IList<string> environments = new List<string>();
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == parentPropertyDepth))
            {
                if (reader.IsProperty && ((string)reader.Value).ToLowerInvariant() == "@alias")
                {
                    environments.Add(reader.ReadAsString());
                }
            }
            return environments;
        }

        private string UnmarshallEnvironment(AlfaJsonReader reader)
        {
            int objectDepth = reader.Depth;
            // This stays string.Empty when the object has no @alias. That alias still counts as
            // one environment and produces one product with an empty EnvironmentAlias.
            string environment = string.Empty;
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                if (reader.IsProperty && ((string)reader.Value).ToLowerInvariant() == "@alias")
                {
                    environment = reader.ReadAsString();
                }
            }
            return environment;
        }

        private IList<Product> CreateProductsForEnvironments(IList<string> environments, Product cloneableProduct)
        {
            List<Product> products = new List<Product>();
            // With no environments, the parsed product itself is returned and its EnvironmentAlias
            // is left unset.
            if (environments.Count == 0)
            {
                products.Add(cloneableProduct);
                return products;
            }
            // For environments A and B this yields two products that differ only in
            // EnvironmentAlias. Duplicate aliases yield duplicate products.
            foreach (string environment in environments)
            {
                Product product = new Product();
                product.EnvironmentAlias = environment;

                // Only these nine fields are copied. A field newly parsed in UnmarshallProducts
                // needs a copy line here too, or it is lost whenever environments exist.
                product.CanonicalId = cloneableProduct.CanonicalId;
                product.Code = cloneableProduct.Code;
                product.DisplayName = cloneableProduct.DisplayName;
                product.Group = cloneableProduct.Group;
                product.Id = cloneableProduct.Id;
                product.InstallTime = cloneableProduct.InstallTime;
                product.NodeAlias = cloneableProduct.NodeAlias;
                product.ParentId = cloneableProduct.ParentId;
                product.Version = cloneableProduct.Version;

                products.Add(product);
            }
            return products;
        }
    }
}
