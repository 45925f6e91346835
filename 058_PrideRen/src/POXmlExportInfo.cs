using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// What a presentation object gives an XML export (a publication document): its export text
    /// and the files (images) that text refers to. Made by AlfaPresentationExport.GetXmlExportInfo.
    /// </summary>
    public class POXmlExportInfo
    {
        /// <summary>The export text of the object; "" when it has none.</summary>
        public string Text { get; set; } = "";

        /// <summary>The full names of the files the export text refers to.</summary>
        public AlfaStrArray ExternalFiles { get; set; } = new AlfaStrArray();
    }
}
