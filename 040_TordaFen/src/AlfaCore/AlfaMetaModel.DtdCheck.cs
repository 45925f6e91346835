using System.Xml;

namespace AlfaCore
{
    public partial class AlfaMetaModel
    {
        /// <summary>
        /// Checks a meta-model file before it is read: a document with a DTD is refused (the
        /// XmlException of the prohibited DTD).
        /// </summary>
        public static void CheckXmlDtdProcessing(string aFileName)
        {
            XmlReaderSettings settings = new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit };
            using (XmlReader reader = XmlReader.Create(aFileName, settings))
            {
                while (reader.Read()) { }
            }
        }
    }
}
