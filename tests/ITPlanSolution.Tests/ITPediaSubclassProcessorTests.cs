/*
 * Builds an ITPediaConfig from an XML object held by the view manager, hands its Component class
 * mapping to an ITPediaManager, and runs the subclass processor on an import entry with
 * vendor_name and vendor_id columns. In the Vendor mapping, the name attribute is listed before
 * the key attribute vendor_id. The test expects a single subclass info with the name column, its
 * repository attribute Name, and ITPediaID as the attribute behind the ID column.
 */
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The ITPedia import reads its class mappings from the ITPediaConfig definition and finds,
    /// for each subclass mapping, the name column and the repository attribute of the ID column.
    /// </summary>
    public class ITPediaSubclassProcessorTests
    {
        [Fact]
        public void TheIdAttributeIsFoundWhenTheNameIsMappedFirst()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true)
            {
                Alias = new AlfaMSAlias(),
                ServiceProvider = new ServiceCollection().AddOptions().BuildServiceProvider()
            };
            // The definition is registered under the name ITPediaConfig, for
            // config.ReadXml(ms.Context) to pick up.
            ms.ViewManager.XmlObjects.Add(new AlfaXmlObject
            {
                Name = "ITPediaConfig",
                XmlDef = "<ITPediaConfig active=\"true\"><ClassMapping class=\"Component\">" +
                    "<SubClassMapping class=\"Vendor\" key_attr=\"vendor_id\">" +
                    "<AttributeMapping itp_attr=\"vendor_name\" alfa_attr=\"Name\" />" +
                    "<AttributeMapping itp_attr=\"vendor_id\" alfa_attr=\"ITPediaID\" />" +
                    "</SubClassMapping></ClassMapping></ITPediaConfig>"
            });
            ITPediaConfig config = new ITPediaConfig();
            config.ReadXml(ms.Context);
            ITPediaManager manager = new ITPediaManager(ms.Context) { aClassMapping = config.FindClassMappingByName("Component") };
            ADIF_ImportEntry entry = new ADIF_ImportEntry(new ADIF_ImportScheme());
            // The entry's columns follow the mapping order, with the name column before the ID
            // column.
            entry.Attributes.Add(new ADIF_Attribute("vendor_name", ADIF_DataType.String));
            entry.Attributes.Add(new ADIF_Attribute("vendor_id", ADIF_DataType.String));

            new ITPediaSubclassProcessor(ms.Context, manager).FindSubClassKeyColumns(entry);

            // Exactly one info is expected, one for the single SubClassMapping.
            ITPediaSubClassInfo info = Assert.Single(manager.SubClassesInfo);
            Assert.Equal("vendor_name", info.colITPObjName);
            Assert.Equal("Name", info.colAlfaClassObjName);
            Assert.Equal("ITPediaID", info.colAlfaClassObjID);
        }
    }
}
