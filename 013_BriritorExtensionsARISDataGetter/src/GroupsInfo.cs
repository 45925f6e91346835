using System;
using System.Xml;

namespace Briritor.Extensions.ARISDataGetter
{
    /// <summary>
    /// Class to represent an GroupsInfo object from the XML.
    /// </summary>
    public class GroupsInfo
    {
        /// <summary>
        /// Name of the group or RootGroup
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// If true, will include objects and models from sub-groups
        /// </summary>
        public bool Recursion { get; set; }

        /// <summary>
        /// Load data to create GroupsInfo object.
        /// </summary>
        internal void ReadXml(XmlTextReader reader)
        {
            // Tracks whether the element carried a Recursion attribute at all, so a missing
            // attribute can default to true while an explicit "false" is kept.
            bool bRecursionInXML = false;

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                string key = reader.Name;
                string val = reader.Value.Trim();

                if (String.Equals("Name", key, StringComparison.OrdinalIgnoreCase))
                {
                    GroupName = val;
                }
                if (String.Equals("Recursion", key, StringComparison.OrdinalIgnoreCase))
                {
                    // Convert.ToBoolean accepts only "true" or "false" in any case; any other text
                    // throws FormatException and stops the read.
                    Recursion = Convert.ToBoolean(val);
                    bRecursionInXML = true;
                }
            }

            // Set default Recursion value for group to true
            Recursion = bRecursionInXML == false || Recursion == true;

            // Returns the reader from the last attribute to the element so IsEmptyElement and Read
            // work on the element itself.
            reader.MoveToElement();

            if (reader.IsEmptyElement) return;

            int depth = reader.Depth;

            // Skips child content up to the end tag at the group's own depth, which leaves the reader
            // on the group's closing tag.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth) return;
            }
        }
    }
}
