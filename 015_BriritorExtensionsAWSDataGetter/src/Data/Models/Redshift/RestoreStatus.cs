/*
 * Holds progress figures for a Redshift restore, read from XML. ReadXml walks the nodes under the
 * current element until its closing tag and sends each child start tag to ReadElement, which reads
 * the child's text, trims it and converts it to the field's type.
 */
using QuanoLix;
using System;
using System.Globalization;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Redshift
{
    public class RestoreStatus
    {
        public double? CurrentRestoreRateInMegaBytesPerSecond { get; set; }
        public long? ElapsedTimeInSeconds { get; set; }
        public long? EstimatedTimeToCompletionInSeconds { get; set; }
        public long? ProgressInMegaBytes { get; set; }
        public long? SnapshotSizeInMegaBytes { get; set; }
        public string Status { get; set; }


        #region Common methods

        public void ReadXml(XmlReader reader)
        {
            int parentDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:
                        if (reader.Depth == parentDepth)
                            return;
                        break;
                    case XmlNodeType.Element:
                        ReadElement(reader);
                        break;
                }
            }
        }
        private void ReadElement(XmlReader reader)
        {
            // Only self-closing tags count as empty; <Status></Status> is not, so Read lands on
            // its end tag, Value is the empty string, and numeric fields then throw
            // FormatException.
            if (reader.IsEmptyElement)
                return;
            switch (reader.Name.ToLowerInvariant())
            {
                case "currentrestorerateinmegabytespersecond":
                    // Parsed with the invariant culture so "." is always the decimal point: "12.5"
                    // gives 12.5 whatever the machine's culture.
                    reader.Read();
                    CurrentRestoreRateInMegaBytesPerSecond = Convert.ToDouble(reader.Value.Trim(), CultureInfo.InvariantCulture);
                    break;
                case "elapsedtimeinseconds":
                    // Int64 conversion; values beyond the Int32 range, such as "3000000000", still
                    // fit, but text with a decimal point throws FormatException.
                    reader.Read();
                    ElapsedTimeInSeconds = Convert.ToInt64(reader.Value.Trim());
                    break;
                case "estimatedtimetocompletioninseconds":
                    reader.Read();
                    EstimatedTimeToCompletionInSeconds = Convert.ToInt64(reader.Value.Trim());
                    break;
                case "progressinmegabytes":
                    reader.Read();
                    ProgressInMegaBytes = Convert.ToInt64(reader.Value.Trim());
                    break;
                case "snapshotsizeinmegabytes":
                    reader.Read();
                    SnapshotSizeInMegaBytes = Convert.ToInt64(reader.Value.Trim());
                    break;
                case "status":
                    reader.Read();
                    Status = reader.Value.Trim();
                    break;
            }
        }
        #endregion
    }
}
