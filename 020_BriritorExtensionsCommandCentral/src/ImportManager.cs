/*
 * Pulls environment, node, platform, product, runtime component and license lists from
 * CommandCentral and returns them as Briritor model lists. For each list, ClientFactory builds a
 * client from a named REST endpoint key and the shared context, and ImporterFactory wraps that
 * client in an importer whose Import result gives the data and paging state. Every fetch first
 * resets _context.StartPage to 0, then advances it page by page before it creates each next
 * client. Node data is then enriched with platform details matched by node alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.CommandCentralDataImport
{
    public class ImportManager
    {
        /// <summary>
        /// Every fetch writes StartPage on this one context, so two fetches running at once on the
        /// same manager would overwrite each other's page position.
        /// </summary>
        Data.ImportContext _context;

        public Data.ImportContext Context
        { 
            get { return _context; }
        }

        /// <summary>
        /// The importer factory instance to use.
        /// </summary>
        public Interfaces.IDataImporterFactory ImporterFactory { get; set; }

        /// <summary>
        /// THe CommandCentral client factory.
        /// </summary>
        public Interfaces.ICommandCentralClientFactory ClientFactory { get; set; }


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">The context to be used for data import</param>
        public ImportManager(Data.ImportContext context)
        {
            // Rejecting null here means the fetch methods can dereference _context without a null
            // check.
            if(context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;

            // Both factories have public setters, so they can be replaced after construction; the
            // next fetch uses the replacement.
            ImporterFactory = new Factories.DataImporterFactory();
            ClientFactory = new Factories.CommandCentralClientFactory();
        }

        /// <summary>
        /// Function to get the set of environment data.
        /// </summary>
        public IList<Data.BriritorModels.CCEnvironment> GetEnvironmentsData()
        {                                               
            return GetListOfEnvironments();
        }

        private IList<Data.BriritorModels.CCEnvironment> GetListOfEnvironments()
        {
            _context.StartPage = 0;
            // StartPage is set before the client is created, so this client starts at page 0
            // whatever an earlier fetch left behind. Only this first page is returned, because
            // NextPageAvailable is never checked.
            var client = ClientFactory.Create("ListOfEnvironmentsRest", _context);
            var importer = ImporterFactory.Create<Data.BriritorModels.CCEnvironment>(client,_context.DataConnectionName);
            var response = importer.Import();
            return response.Data;
        }

        /// <summary>
        /// One relation is produced for each environment and node alias pair, with no
        /// de-duplication. For example, environment A with aliases n1 and n2 plus environment B
        /// with n1 gives (A,n1), (A,n2), (B,n1). An empty input gives an empty list.
        /// </summary>
        public IList<Data.BriritorModels.EnvironmentsNodesRelation> GetEnvironmentNodesRelations(IEnumerable<Data.BriritorModels.CCEnvironment> environments)
        {
            List<Data.BriritorModels.EnvironmentsNodesRelation> environmentsNodes = new List<Data.BriritorModels.EnvironmentsNodesRelation>();
            foreach (var env in environments)
            {
                foreach (var nodealias in env.NodeAliases)
                {
                    var envNodeRelation = new Data.BriritorModels.EnvironmentsNodesRelation();
                    envNodeRelation.EnvironmentAlias = env.Alias;
                    envNodeRelation.NodeAlias = nodealias;
                    environmentsNodes.Add(envNodeRelation);
                }
            }        
            return environmentsNodes; 
        }
        /// <summary>
        /// Function to get the set of nodes data.
        /// </summary>
        public IList<Data.BriritorModels.Node> GetNodesData()
        {
            // Both helpers reset StartPage to 0, so fetching platforms after nodes does not
            // inherit the node paging position.
            var nodes = GetListOfNodes();
            var platforms = GetListOfPlatforms();

            //Append the platform information to node
            AppendPlatformInfoToNodes(nodes, platforms);
            
            return nodes;
        }

        private IList<Data.BriritorModels.Node> GetListOfNodes()
        {
            // Nodes are fetched from every page, in the same way as platforms.
            _context.StartPage = 0;
            var client = ClientFactory.Create("ListOfNodesRest", _context);
            var importer = ImporterFactory.Create<Data.BriritorModels.Node>(client, _context.DataConnectionName);
            var response = importer.Import();
            var nodes = response.Data;
            // A fresh client and importer are built for each page after StartPage is updated. For
            // example, with three pages the loop runs twice and appends pages two and three to the
            // first page's list.
            while (response.NextPageAvailable)
            {
                _context.StartPage = response.NextStartPage;
                client = ClientFactory.Create("ListOfNodesRest", _context);
                importer = ImporterFactory.Create<Data.BriritorModels.Node>(client, _context.DataConnectionName);
                response = importer.Import();
                nodes.AddRange(response.Data);
            }
            return nodes;
        }

        /// <summary>
        /// Imports the page the given client points at, and if another page exists, recurses with a
        /// new client and appends the later pages after this one. The recursion depth equals the
        /// page count, so three pages give page1 + (page2 + page3).
        /// </summary>
        private IList<Data.BriritorModels.CCPlatform> GetListOfPlatforms(Interfaces.ICommandCentralClient client)
        {
            var importer = ImporterFactory.Create<Data.BriritorModels.CCPlatform>(client, _context.DataConnectionName);
            var response = importer.Import();

            if (response.NextPageAvailable)
            {
                _context.StartPage = response.NextStartPage;
                var clientForNextItem = ClientFactory.Create("ListOfPlatformsRest", _context);
                response.Data.AddRange(GetListOfPlatforms(clientForNextItem)); 
            }

            return response.Data;
        }

        private IList<Data.BriritorModels.CCPlatform> GetListOfPlatforms()
        {
            _context.StartPage = 0;
            var client = ClientFactory.Create("ListOfPlatformsRest", _context);
            return GetListOfPlatforms(client);
        }

        /// <summary>
        /// A null platform list leaves the nodes unchanged, and a node with no platform of the same
        /// alias keeps its existing values. SingleOrDefault throws InvalidOperationException if two
        /// platforms share a node alias. Each node scans the whole platform list.
        /// </summary>
        private void AppendPlatformInfoToNodes(IList<Data.BriritorModels.Node> nodes, IList<Data.BriritorModels.CCPlatform> platforms)
        {
            if (platforms == null)
                return;

            foreach (var node in nodes)
            {
                var platformInfo = platforms.SingleOrDefault(p => p.NodeAlias.Equals(node.Alias));
                if (platformInfo != null)
                {
                    node.PlatformCode = platformInfo.Code;
                    node.CpuArchitecture = platformInfo.CpuArchitecture;
                    node.CpuCores = platformInfo.CpuCores;
                    node.CpuType = platformInfo.CpuType;
                    node.PlatformDisplayName = platformInfo.DisplayName;
                    node.HardwareIds = platformInfo.HardwareIds;
                    node.LatestMeteringTimeStamp = platformInfo.LatestMeteringTimeStamp;
                    node.LogicalCpuCores = platformInfo.LogicalCpuCores;
                    node.PhysicalCpuCores = platformInfo.PhysicalCpuCores;
                    node.PlatformVersion = platformInfo.Version;
                }
            }
        }

        public IList<Data.BriritorModels.Product> GetProductsData()
        {
            return GetListOfProducts();
        }

        private IList<Data.BriritorModels.Product> GetListOfProducts()
        {
            _context.StartPage = 0;
            var client = ClientFactory.Create("ListOfProductsRest", _context);
            // Products page through the same recursive pattern as platforms, starting from page 0.
            return GetListOfProducts(client);
        }

        private IList<Data.BriritorModels.Product> GetListOfProducts(Interfaces.ICommandCentralClient client)
        {
            var importer = ImporterFactory.Create<Data.BriritorModels.Product>(client, _context.DataConnectionName);
            var response = importer.Import();

            if (response.NextPageAvailable)
            {
                _context.StartPage = response.NextStartPage;
                var clientForNextItem = ClientFactory.Create("ListOfProductsRest", _context);
                response.Data.AddRange(GetListOfProducts(clientForNextItem)); 
            }

            return response.Data;
        }

        public IList<Data.BriritorModels.RuntimeComponent> GetRuntimeComponentsData()
        {
            return GetListOfRuntimeComponents();
        }

        private IList<Data.BriritorModels.RuntimeComponent> GetListOfRuntimeComponents()
        {
            _context.StartPage = 0;
            var client = ClientFactory.Create("ListOfRuntimeComponentsRest", _context);
            // Runtime components also start at page 0 and collect every page recursively.
            return GetListOfRuntimeComponents(client);
        }

        private IList<Data.BriritorModels.RuntimeComponent> GetListOfRuntimeComponents(Interfaces.ICommandCentralClient client)
        {
            var importer = ImporterFactory.Create<Data.BriritorModels.RuntimeComponent>(client, _context.DataConnectionName);
            var response = importer.Import();

            if (response.NextPageAvailable)
            {
                // StartPage must be updated before the next client is created so that client
                // requests the following page rather than repeating this one.
                _context.StartPage = response.NextStartPage;
                var clientForNextItem = ClientFactory.Create("ListOfRuntimeComponentsRest", _context);
                response.Data.AddRange(GetListOfRuntimeComponents(clientForNextItem)); 
            }

            return response.Data;
        }

        public IList<Data.BriritorModels.License> GetLicensesData()
        {
            return GetListOfLicenses();
        }

        private IList<Data.BriritorModels.License> GetListOfLicenses()
        {
            // Like environments, licenses return only the first page, and any further pages
            // reported by the response are ignored.
            _context.StartPage = 0;
            var client = ClientFactory.Create("ListOfLicensesRest", _context);
            var importer = ImporterFactory.Create<Data.BriritorModels.License>(client, _context.DataConnectionName);
            var response = importer.Import();
            return response.Data;
        }
    }
}
