/*
 * Reads one parameter's apply status, error description and name. ReadXml stops at the end tag at
 * its starting depth, and ReadElement copies the trimmed text of each recognised child, matched
 * without regard to case.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class ClusterParameterStatus
    {
        public string ParameterApplyErrorDescription { get; set; }
        public string ParameterApplyStatus { get; set; }
        public string ParameterName  { get; set; }
        
        public void ReadXml(XmlReader reader)
        {
            int currentDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        ReadElement(reader);
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == currentDepth)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        private void ReadElement(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            // Unrecognised names do nothing. An empty child, already filtered above, leaves its
            // property null rather than an empty string.
            switch (reader.Name.ToLower())
            {
                case "parameterapplyerrordescription":
                    reader.Read();
                    ParameterApplyErrorDescription = reader.Value.Trim();
                    return;
                case "parameterapplystatus":
                    reader.Read();
                    ParameterApplyStatus = reader.Value.Trim();
                    return;
                case "parametername":
                    reader.Read();
                    ParameterName = reader.Value.Trim();
                    return;
            }
        }
    }
}
