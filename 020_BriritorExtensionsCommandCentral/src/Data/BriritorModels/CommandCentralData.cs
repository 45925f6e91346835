/*
 * Root container for XML serialization, holding one list for each kind of imported record:
 * environments, environment-to-node pairs, nodes, products, runtime components and licenses. Every
 * list starts empty, so a new instance can be filled with Add calls without null checks.
 * XmlElement on a list makes XmlSerializer write each item as a sibling element with that name,
 * with no wrapping element around the group.
 */
using System.Xml.Serialization;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels
{
    public class CommandCentralData
    {
        private List<CCEnvironment> _environments = new List<CCEnvironment>();
        private List<RuntimeComponent> _components = new List<RuntimeComponent>();
        private List<Product> _products = new List<Product>();
        private List<Node> _nodes = new List<Node>();
        private List<License> _licenses = new List<License>();
        private List<EnvironmentsNodesRelation> _environmentsNodesRelations = new List<EnvironmentsNodesRelation>();

        /// <summary>
        /// For example, two environments produce two consecutive Environments elements, one for
        /// each CCEnvironment.
        /// </summary>
        [XmlElement("Environments")]
        public List<CCEnvironment> Environments
        {
            get => _environments;
            set => _environments = value;
        }

        [XmlElement("EnvironmentsNodesRelations")]
        public List<EnvironmentsNodesRelation> EnvironmentsNodesRelations
        {
            get => _environmentsNodesRelations;
            set => _environmentsNodesRelations = value;
        }

        [XmlElement("Nodes")]
        public List<Node> Nodes
        {
            get => _nodes;
            set => _nodes = value;
        }

        [XmlElement("Products")]
        public List<Product> Products
        {
            get => _products;
            set => _products = value;
        }

        [XmlElement("RuntimeComponents")]
        public List<RuntimeComponent> RuntimeComponents
        {
            get => _components;
            set => _components = value;
        }
        
        [XmlElement("Licenses")]
        public List<License> Licenses
        {
            get => _licenses;
            set => _licenses = value;
        }
    }
}
