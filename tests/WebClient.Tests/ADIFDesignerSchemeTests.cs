using AlfaCore;
using QuanoLix;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// 046's ADIF designer checks the rights of a selected node through ADIF_BaseObject, falling
    /// back from the node's object to its entry and then to its scheme (CanCreateDeleteEntry ...),
    /// and keeps the scheme's assistant; it copies and pastes schemes as their XML.
    /// </summary>
    public class ADIFDesignerSchemeTests
    {
        [Fact]
        public void A_pasted_scheme_keeps_the_rights_and_assistant_the_designer_reads()
        {
            var scheme = new ADIF_ImportScheme
            {
                Name = "Import Persons",
                Description = "persons from HR",
                Accessibility = AlfaAccessibility.ReadWrite,
                Assistant = "Import assistant",
            };
            string xml = XmlSerializableUtils.WriteXml(scheme);

            var pasted = new ADIF_ImportScheme();
            XmlSerializableUtils.ReadXml(pasted, pasted.OBJXMLTAG, xml);

            ADIF_BaseObject asNodeObject = pasted;
            Assert.Equal("Import Persons", asNodeObject.Name);
            Assert.Equal(AlfaAccessibility.ReadWrite, asNodeObject.Accessibility);
            Assert.Equal("Import assistant", ((ADIF_Scheme)asNodeObject).Assistant);
            Assert.Equal("persons from HR", pasted.Description);
        }
    }
}
