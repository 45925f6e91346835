/*
 * Reads a runtime components JSON file into a CommandCentralResponse. The public Unmarshall loads
 * the file, passes the text through StringExtensions.CleanInvalidXmlCharsEx, and walks it with an
 * AlfaJsonReader whose top-level loop dispatches on property names in any letter case. An
 * atom.link property yields page links that set the next-page flag and start value. A
 * runtimecomponentinfos property yields components, one record for each listed environment. Each
 * nested method records the reader depth on entry and reads up to the matching object or array end
 * at that depth, so it hands control back just past its own element.
 */
using System.Web;
using Briritor.Extensions.CommandCentralDataImport.Data.CommandCentralModels;
using Briritor.Extensions.CommandCentralDataImport.Data.Responses;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.Unmarshallers
{
    public class ListOfRuntimeComponentsJsonUnmarshaller : IJsonUnmarshaller, IUnmarshaller<string,ICommandCentralResponse>
    {
        /// <summary>
        /// Result and page links for the file being parsed. Both are replaced at the start of each
        /// public Unmarshall, so one instance handles one file at a time, and the helper methods
        /// write into these fields instead of returning values.
        /// </summary>
        private ICommandCentralResponse _response;
        private List<PageLink> _pageLinks;
        
        public ICommandCentralResponse Unmarshall(string filePath)
        {
            _response = new CommandCentralResponse();
            _pageLinks = new List<PageLink>();
            // The whole file is read into memory before parsing starts. Both readers are disposed
            // when parsing ends or throws.
            using (StringReader reader = new StringReader(QuanoLix.StringExtensions.CleanInvalidXmlCharsEx(File.ReadAllText(filePath))))
            {
                using (QuanoLix.AlfaJsonReader jsonReader = new QuanoLix.AlfaJsonReader(reader))
                {
                    this.Unmarshall(jsonReader);
                }
            }

            return _response;
        }
        
        private void Unmarshall(QuanoLix.AlfaJsonReader reader)
        {
            // Depth of the starting token. The loop ends only at an object end at this depth, so
            // closing a nested object does not stop it.
            int entryDepth = reader.Depth;

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == entryDepth))
            {
                if (reader.IsProperty)
                {
                    // Names are lowered first, so Atom.Link matches atom.link. Other properties
                    // are not handled, and the loop reads on through their tokens.
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "atom.link":
                            UnmarshallPageLinkInfo(reader);
                            break;
                        case "runtimecomponentinfos":
                            UnmarshallComponentInfos(reader);
                            break;
                    }
                }
            }
        }

        private void UnmarshallPageLinkInfo(QuanoLix.AlfaJsonReader reader)
        {
            // Moves from the property name to its value, which may be an array of links or a
            // single link object.
            reader.Read();

            if (reader.IsArrayStart)
            {
                UnmarshallPageLinks(reader);
            }
            else if (reader.IsObjectStart)
            {
                UnmarshallPageLink(reader);
            }
            
            // Searches every link read so far in this file for the one whose relation is next, in
            // any letter case. SingleOrDefault throws if more than one matches.
            var nextLink = _pageLinks.SingleOrDefault(p => p.Relation.ToLower().Equals("next"));

            // Without a next link this is the last page, and NextStartPage keeps its current
            // value, which is 0 on a fresh response.
            if(nextLink == null)
            {
                _response.NextPageAvailable = false;
                return;
            }

            _response.NextPageAvailable = true;
            var uri = new Uri(nextLink.Href);
            // Takes start from the query of the next href: a query of ?start=50 gives
            // NextStartPage 50. int.Parse throws if start is missing or not a number.
            _response.NextStartPage = int.Parse(HttpUtility.ParseQueryString(uri.Query).Get("start"));
        }
        
        private void UnmarshallPageLinks(QuanoLix.AlfaJsonReader reader)
        {
            // Records the array's depth, so closing a nested array does not end the loop. Each
            // object inside the array becomes one link.
            int topLevelDepth = reader.Depth;

            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == topLevelDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallPageLink(reader);
                }
            }
        }

        private void UnmarshallPageLink(QuanoLix.AlfaJsonReader reader)
        {
            int entryDepth = reader.Depth;

            // A property missing from the object leaves that PageLink field null.
            var pageLink = new PageLink();

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == entryDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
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
            
            // Added even when incomplete, so every link object read ends up in _pageLinks.
            _pageLinks.Add(pageLink);
        }

        private void UnmarshallComponentInfos(QuanoLix.AlfaJsonReader reader)
        {
            // Walks the runtimecomponentinfos value and passes each runtimecomponentinfo property
            // inside it, at any depth, to UnmarshallComponentInfo.
            int entryDepth = reader.Depth;

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == entryDepth))
            {
                if (reader.IsProperty && reader.Value.ToString().ToLowerInvariant() == "runtimecomponentinfo")
                {
                    UnmarshallComponentInfo(reader);
                }
            }
        }

        /// <summary>
        /// Runs over the runtimecomponentinfo array, or takes its single object, and reads each object
        /// as one component.
        /// </summary>
        private void UnmarshallComponentInfo(QuanoLix.AlfaJsonReader reader)
        {
            // After this Read the reader sits on the value. In the array case, the depth recorded
            // below is that of the array start.
            reader.Read();

            if (reader.IsObjectStart)
            {
                UnmarshallComponents(reader);
                return;
            }

            int topLevelDepth = reader.Depth;

            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == topLevelDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallComponents(reader);
                }
            }
        }
        
        private void UnmarshallComponents(QuanoLix.AlfaJsonReader reader)
        {
            int entryDepth = reader.Depth;

            // Collects the fields into one template component. The environment aliases, empty
            // unless an environments property appears, decide how many records the template
            // becomes.
            var tableEntry = new RuntimeComponent();
            IList<string> environmentAliases = new List<string>();
            
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == entryDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "environments":
                            // A second environments property in the same object replaces the
                            // earlier alias list rather than adding to it.
                            environmentAliases = UnmarshallComponentEnvironments(reader);
                            break;

                        case "nodealias":
                            tableEntry.NodeAlias = reader.ReadAsString();
                            break;

                        case "category":
                            tableEntry.Category = reader.ReadAsString();
                            break;
                        case "displayname":
                            tableEntry.DisplayName = reader.ReadAsString();
                            break;
                        case "id":
                            tableEntry.Id = reader.ReadAsString();
                            break;
                        case "productid":
                            tableEntry.ProductId = reader.ReadAsString();
                            break;
                        case "runtimeparentid":
                            tableEntry.RuntimeParentId = reader.ReadAsString();
                            break;
                    }
                }
            }
            
            // For example, a component listing environments dev and prod adds two records that
            // differ only in EnvironmentAlias. With no environments, the template itself is added,
            // and its EnvironmentAlias stays null.
            var components = this.CreateComponentsForEnvironments(environmentAliases, tableEntry);
            
            _response.Data.AddRange(components);
        }
        
        private IList<string> UnmarshallComponentEnvironments(QuanoLix.AlfaJsonReader reader)
        {
            IList<string> environmentAliases = new List<string>();
            
            // Moves to the value. A value that is neither an array nor an object returns an empty
            // list, so the component gets no environment.
            reader.Read();

            if (reader.IsArrayStart)
            {
                environmentAliases = UnmarshallEnvironments(reader);
            }
            else if (reader.IsObjectStart)
            {
                environmentAliases.Add(UnmarshallEnvironment(reader));
            }

            return environmentAliases;
        }

        private IList<string> UnmarshallEnvironments(QuanoLix.AlfaJsonReader reader)
        {
            int topLevelDepth = reader.Depth;

            var environments = new List<string>();
            
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == topLevelDepth))
            {
                // Every @alias property inside the array is collected in reading order, whichever
                // object holds it. Objects without @alias add nothing.
                if (reader.IsProperty)
                {
                    if (reader.Value.ToString().ToLowerInvariant() == "@alias")
                    {
                        environments.Add(reader.ReadAsString());
                    }
                }
            }

            return environments;
        }

        private string UnmarshallEnvironment(QuanoLix.AlfaJsonReader reader)
        {
            int entryDepth = reader.Depth;
            // An object with no @alias returns this empty string, which still counts as one
            // environment, so the record gets an empty EnvironmentAlias rather than null.
            string environmentAlias = string.Empty;

            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == entryDepth))
            {
                if (reader.IsProperty)
                {
                    if (reader.Value.ToString().ToLowerInvariant() == "@alias")
                    {
                        environmentAlias = reader.ReadAsString();
                    }
                }
            }

            return environmentAlias;
        }
        
        /// <summary>
        /// Builds the records for Data: the template alone when no environments were read,
        /// otherwise one new copy per alias.
        /// </summary>
        private IList<RuntimeComponent> CreateComponentsForEnvironments(IList<string> environments, RuntimeComponent cloneableComponent)
        {
            var components = new List<RuntimeComponent>();

            if (environments.Count == 0)
            {
                components.Add(cloneableComponent);
                return components;
            }
            
            // Aliases are not deduplicated, so an alias listed twice yields two identical records.
            foreach (var environment in environments)
            {
                // Each alias gets a new object, so the records are independent. Any field added to
                // RuntimeComponent needs a matching copy line here, or the copies will lack it.
                var component = new RuntimeComponent();
                component.EnvironmentAlias = environment;
                component.Category = cloneableComponent.Category;
                component.DisplayName = cloneableComponent.DisplayName;
                component.Id = cloneableComponent.Id;
                component.NodeAlias = cloneableComponent.NodeAlias;
                component.ProductId = cloneableComponent.ProductId;
                component.RuntimeParentId = cloneableComponent.RuntimeParentId;
                components.Add(component);
            }

            return components;
        }
    }
}
