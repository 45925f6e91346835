using System.IO;

namespace AlfaCore {
    public partial class AlfaMetaModel {
        /// <summary>
        /// The meta model as the text of one XML document (see WriteXml(AlfaMetaModelInfo)), e.g. to
        /// make an independent copy of its definitions with ReadFromXml.
        /// </summary>
        public string GetXml() {
            foreach (string text in WriteXml(new AlfaMetaModelInfo()).Values) {
                return text;
            }
            return "";
        }

        /// <summary>Reads the meta model from the text GetXml gives (DTDs refused).</summary>
        public void ReadFromXml(string anXml) {
            using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(anXml ?? ""))) {
                ReadXml(stream);
            }
        }
    }
}
