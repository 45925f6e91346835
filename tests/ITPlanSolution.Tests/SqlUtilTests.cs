using System.IO;
using System.Xml;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// An instance element of the ITPlan import ends at its own end tag: the end tag of an unknown
    /// child element with content must not end the read, or the Role and Cost children after it
    /// are never added.
    /// </summary>
    public class SqlUtilTests
    {
        private static ITPlanInstance Read(string anXml)
        {
            XmlTextReader reader = new XmlTextReader(new StringReader(anXml));
            while (reader.Read() && reader.NodeType != XmlNodeType.Element)
            {
            }
            ITPlanInstance inst = new ITPlanInstance();
            inst.ReadXml(reader);
            return inst;
        }

        [Fact]
        public void ChildrenAfterAnUnknownChildWithContentAreRead()
        {
            ITPlanInstance inst = Read(
                "<Instance ClassName=\"Application\">" +
                "<Note>some text</Note>" +
                "<Role RoleType=\"Owner\" ResponsibleType=\"User\" Responsible=\"jdoe\" />" +
                "<Cost CostType=\"Run\" />" +
                "</Instance>");

            Assert.Single(inst.Roles);
            Assert.Equal("Owner", inst.Roles[0].RoleType);
            Assert.Single(inst.Costs);
        }

        [Fact]
        public void TheReaderIsLeftOnTheInstanceEndTag()
        {
            XmlTextReader reader = new XmlTextReader(new StringReader(
                "<Import><Instance ClassName=\"Application\"><Note><Line>a</Line></Note></Instance><Next /></Import>"));
            while (reader.Read() && reader.Name != "Instance")
            {
            }
            new ITPlanInstance().ReadXml(reader);

            Assert.Equal(XmlNodeType.EndElement, reader.NodeType);
            Assert.Equal("Instance", reader.Name);
        }
    }
}
