using System.IO;
using System.Xml;
using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 040: an unknown child right before a graphic object's end tag no longer makes the model
/// reader pass that end tag and swallow the elements after it.
/// </summary>
public class ArisGfxObjTests
{
    [Fact]
    public void UnknownGfxChildBeforeEndTagKeepsFollowingObjOcc()
    {
        string xml = "<Model><GfxObj Zorder=\"1\"><Extra/></GfxObj><ObjOcc ObjOcc.ID=\"O1\"/></Model>";
        using XmlReader rd = XmlReader.Create(new StringReader(xml));
        rd.MoveToContent();

        ArisModel model = new ArisModel();
        model.ReadXml(rd);

        Assert.Single(model.Nodes);
        Assert.Equal("O1", model.Nodes[0].ArisId);
    }
}
