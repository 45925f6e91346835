// Stand-in for the generated client of SharePoint's Copy web service (_vti_bin/Copy.asmx):
// CopyIntoItems uploads a file's bytes to one or more destination URLs.
using System;
using System.Collections.Generic;
using System.Xml;
using SharePointSoap;

namespace SP_Copy
{
    public class Copy : SoapClient
    {
        /// <summary>Sends the bytes and the field values; results holds one entry per destination.</summary>
        public uint CopyIntoItems(string SourceUrl, string[] DestinationUrls, FieldInformation[] Fields, byte[] Stream,
            out CopyResult[] Results)
        {
            string destinations = "";
            foreach (string url in DestinationUrls ?? new string[0])
                destinations += Param("string", url);
            string fields = "";
            foreach (FieldInformation field in Fields ?? new FieldInformation[0])
                fields += field.ToXml();

            XmlElement response = Invoke("CopyIntoItems",
                Param("SourceUrl", SourceUrl) + "<DestinationUrls>" + destinations + "</DestinationUrls>" +
                "<Fields>" + fields + "</Fields>" +
                "<Stream>" + Convert.ToBase64String(Stream ?? new byte[0]) + "</Stream>");

            List<CopyResult> results = new List<CopyResult>();
            XmlElement resultsElement = Child(response, "Results");
            if (resultsElement != null)
                foreach (XmlNode node in resultsElement.ChildNodes)
                    if (node is XmlElement e && e.LocalName == "CopyResult")
                        results.Add(CopyResult.FromXml(e));
            Results = results.ToArray();
            return UIntResult(response, "CopyIntoItems");
        }
    }
}
