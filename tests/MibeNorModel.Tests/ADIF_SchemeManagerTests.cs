using System.IO;
using System.Xml;
using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// Writing the schemes to a file ends the document once; the root element is closed by the
/// inner writer.
/// </summary>
public class ADIF_SchemeManagerTests
{
    [Fact]
    public void WritingSchemesToAFileGivesAWellFormedDocument()
    {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
        try
        {
            ADIF_SchemeManager.WriteXml(new ADIF_SchemeArray(), file);

            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            Assert.Equal("AlfaAdifManager", doc.DocumentElement.Name);
        }
        finally
        {
            File.Delete(file);
        }
    }
}
