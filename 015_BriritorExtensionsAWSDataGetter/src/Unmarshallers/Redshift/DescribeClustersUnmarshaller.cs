/*
 * Reads a Redshift DescribeClusters XML file from disk and collects the Cluster elements found
 * inside Clusters elements into one DescribeClustersResponse. Unmarshall opens the file and passes
 * the reader to AddClusters, which finds each Clusters element and hands it to AddCluster.
 * AddCluster builds a region-tagged Cluster for each child and lets it read its own XML. The
 * response is a field created once per unmarshaller and never reset, so repeated Unmarshall calls
 * on one instance add to the same Clusters list.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.Redshift;
using Briritor.Extensions.AWSDataGetter.Data.Response.Redshift;
using System.IO;
using System.Xml;


namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.Redshift
{
    /// <summary>
    /// Unmarshaller for DescribeClustersResponse Object
    /// </summary>
    public class DescribeClustersUnmarshaller : IUnmarshaller<DescribeClustersResponse, string>
    {
        private string _region;
        DescribeClustersResponse _describeClustersResponse = new DescribeClustersResponse();

        public DescribeClustersUnmarshaller(string region)
        {
            _region = region;
        }

        /// <summary>
        /// The argument is a file path, and a missing file makes the StreamReader constructor throw
        /// before any XML is read.
        /// </summary>
        public DescribeClustersResponse Unmarshall(string filePath)
        {
            using (var stream = new StreamReader(filePath))
            {
                using (var reader = XmlReader.Create(stream))
                {
                    AddClusters(reader);
                }
            }

            return _describeClustersResponse;
        }

        /// <summary>
        /// Unmarshalls the received content stream and adds it to Clusters
        /// </summary>
        /// <param name="reader">The stream with the XML value of the file containing all the clusters in Redshift</param>
        private void AddClusters(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;

            // When called before the first Read, the reader sits at depth 0, so the end tag that
            // stops this loop is the root element's.
            var originalDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Together the two tests accept any letter casing, such as clusters or
                        // CLUSTERS.
                        if (string.Equals(reader.Name, "Clusters", System.StringComparison.Ordinal) ||
                            string.Equals(reader.Name, "Clusters", System.StringComparison.OrdinalIgnoreCase))
                        {
                            AddCluster(reader);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == originalDepth)
                            return;
                        break;
                }
            }
        }
        /// <summary>
        /// Adds an unmarshalled Cluster to the list of _describeClustersResponse.Clusters
        /// </summary>
        /// <param name="reader"> The XMLReader</param>
        private void AddCluster(XmlReader reader)
        {
            // An empty Clusters element has no end tag, so returning here keeps the loop below
            // from reading on past it into sibling elements.
            if (reader.IsEmptyElement)
                return;

            // The depth of the Clusters element marks where its closing tag appears, and that tag
            // ends the scan.
            var originalDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "Cluster", System.StringComparison.Ordinal) ||
                            string.Equals(reader.Name, "Cluster", System.StringComparison.OrdinalIgnoreCase))
                        {
                            // Each Cluster receives the constructor's region before reading its
                            // own fields from the reader.
                            var cluster = new Cluster(_region);
                            cluster.ReadXml(reader);
                            _describeClustersResponse.Clusters.Add(cluster);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == originalDepth)
                            return;
                        break;
                }
            }
        }

    }
}
