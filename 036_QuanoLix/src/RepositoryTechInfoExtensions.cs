using System;
using System.IO;
using System.Text;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// Version comparisons and tech-info lookup for repository objects that are stored as XML.
    /// </summary>
    public static class RepositoryTechInfoExtensions
    {
        public static DateTime RepoLastUpdate(this IDefAttributes anObj)
        {
            return default(DateTime);
        }

        /// <summary>
        /// Compares fields of grammars (TorlafenObjectVersion). 
        /// If repoVersion1 is newer/later than repoVersion2 then returns 1.
        /// Caveat: this function ignores magures that are not saved in the repository (TorlafenGrammar, 
        /// TorlafenCustomer) - OrderNumber, DelivaryNumber and LoaderRevision
        /// </summary>
        public static int CompareObjectVersion(string repoVersion1, string repoVersion2)
        {
            AlfaObjectVersion aov1 = AlfaObjectVersion.Parse(repoVersion1);
            AlfaObjectVersion aov2 = AlfaObjectVersion.Parse(repoVersion2);

            if (aov1.Major > aov2.Major)
                return 1;
            if (aov1.Major < aov2.Major)
                return -1;

            if (aov1.Minor > aov2.Minor)
                return 1;
            if (aov1.Minor < aov2.Minor)
                return -1;

            if (aov1.Build > aov2.Build)
                return 1;
            if (aov1.Build < aov2.Build)
                return -1;

            if (aov1.Revision > aov2.Revision)
                return 1;
            if (aov1.Revision < aov2.Revision)
                return -1;

            if (aov1.CustomerRevision > aov2.CustomerRevision)
                return 1;
            if (aov1.CustomerRevision < aov2.CustomerRevision)
                return -1;

            if (aov1.RepositoryChangeNumber > aov2.RepositoryChangeNumber)
                return 1;
            if (aov1.RepositoryChangeNumber < aov2.RepositoryChangeNumber)
                return -1;

            return 0;
        }

        /// <summary>
        /// Compares fields of grammars (TorlafenObjectVersion). 
        /// If repoVersion1 is newer/later than repoVersion2 then returns 1.
        /// The method ignores TorlafenGrammar fields: OrderNumber, DelivaryNumber and LoaderRevision,
        /// and compares only Major.Minor.Build
        /// </summary>
        public static int CompareProductVersion(string repoVersion1, string repoVersion2)
        {
            // Same order as the object-version comparison, but it stops after Build. Versions that
            // differ only in Revision or later fields compare as 0.
            AlfaObjectVersion aov1 = AlfaObjectVersion.Parse(repoVersion1);
            AlfaObjectVersion aov2 = AlfaObjectVersion.Parse(repoVersion2);
            return CompareProductVersion(aov1, aov2);
        }

        /// <summary>
        /// Compares fields of grammars (TorlafenObjectVersion). 
        /// If repoVersion1 is newer/later than repoVersion2 then returns 1.
        /// The method ignores TorlafenGrammar fields: OrderNumber, DelivaryNumber and LoaderRevision,
        /// and compares only Major.Minor.Build
        /// </summary>
        public static int CompareProductVersion(AlfaObjectVersion v1, AlfaObjectVersion v2)
        {
            if (v1.Major > v2.Major)
                return 1;
            if (v1.Major < v2.Major)
                return -1;

            if (v1.Minor > v2.Minor)
                return 1;
            if (v1.Minor < v2.Minor)
                return -1;

            if (v1.Build > v2.Build)
                return 1;
            if (v1.Build < v2.Build)
                return -1;

            return 0;
        }

        /// <summary>
        /// returns true if attributes are found in the xml content and happily parsed
        /// </summary>
        public static bool ReadTechInfoFromObjectXml(this IxviDexInfo techInfo, string xmlContent)
        {
            // empty content
            if (String.IsNullOrWhiteSpace(xmlContent))
                return false;

            // depth counts the open elements around the reader. The root's start tag sets it to 1,
            // so depth 1 means a direct child of the root.
            int depth = 0;
            bool foundMe = false;

            using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlContent));
            using XmlTextReader reader = new XmlTextReader(stream);
            // A null resolver keeps external DTDs and entities from being fetched while stored
            // content is read.
            reader.XmlResolver = null;
            while (reader.Read())
            {

                // An empty element raises no EndElement. Counting it would leave depth off by one
                // for the rest of the scan.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Only a direct child of the root counts. A root named IxviDexInfo, or
                    // one nested deeper, is ignored, and the first match wins.
                    if (depth == 1 && String.Compare(reader.Name, "IxviDexInfo", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // reads IxviDexInfo object
                        techInfo.ReadXml(reader);
                        foundMe = true;
                        // Stop right after ReadXml, because the reader position no longer matches
                        // depth.
                        break;
                    }
                    // one level deeper if not an empty element
                    else if (!reader.IsEmptyElement)
                        depth++;
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    depth--;
                }
            }
            // Malformed XML throws XmlException to the caller rather than returning false.
            return foundMe;
        }

    }
}
