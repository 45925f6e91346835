using System.IO;
using System.Xml;
using AlfaExportUtil;
using Xunit;

namespace Consoles.Tests
{
    public class AlfaExportUtilManagerTests
    {
        /// <summary>
        /// A definition that exports through a direct query, with a record format and a header, is
        /// saved with those settings, so reading the saved file back gives the same export.
        /// </summary>
        [Fact]
        public void WriteXml_KeepsDirectSqlRecordFormatAndHeader()
        {
            using ConsoleRun run = new ConsoleRun();
            string definition = Path.Combine(run.Folder, "export.xml");
            File.WriteAllText(definition, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<AlfaExportDefinition DirectSql=\"select NAME from PERSON\" ExportAttributes=\"NAME\" ExportRecordFormat=\"[NAME]\" ExportHeader=\"Name\" ExportFile=\"out.txt\" ValueSeparator=\";\" />\n");
            string saved = Path.Combine(run.Folder, "saved.xml");

            AlfaExportUtilManager manager = new AlfaExportUtilManager(null);
            manager.ReadXml(definition);
            manager.WriteXml(saved);

            XmlDocument doc = new XmlDocument();
            doc.Load(saved);
            XmlElement def = doc.DocumentElement;
            Assert.Equal("select NAME from PERSON", def.GetAttribute("DirectSql"));
            Assert.Equal("[NAME]", def.GetAttribute("ExportRecordFormat"));
            Assert.Equal("Name", def.GetAttribute("ExportHeader"));
        }
    }
}
