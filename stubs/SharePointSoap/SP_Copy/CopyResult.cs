// Stand-in for the generated CopyResult of SharePoint's Copy web service: the outcome for one destination.
using System;
using System.Xml;

namespace SP_Copy
{
    public class CopyResult
    {
        public CopyErrorCode ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string DestinationUrl { get; set; }

        /// <summary>Reads the attributes of a &lt;CopyResult&gt; element; an unknown code reads as Unknown.</summary>
        internal static CopyResult FromXml(XmlElement element)
        {
            CopyErrorCode code;
            if (!Enum.TryParse(element.GetAttribute("ErrorCode"), out code))
                code = CopyErrorCode.Unknown;
            return new CopyResult
            {
                ErrorCode = code,
                ErrorMessage = element.GetAttribute("ErrorMessage"),
                DestinationUrl = element.GetAttribute("DestinationUrl"),
            };
        }
    }
}
