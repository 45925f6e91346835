using QuanoLix;
using QuanoLix.Widgets;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 036: a saved view widget, which always carries its Name, is linked to its view again when it
/// is loaded.
/// </summary>
public class AlfaWidgetTests
{
    [Fact]
    public void LoadedNamedWidgetKeepsItsView()
    {
        var view = new AlfaViewDef { Name = "W1", Caption = "Sales" };
        var saved = new AlfaWidget();
        saved.SetFromView(view);

        var loaded = new AlfaWidget();
        XmlSerializableUtils.Copy(saved, AlfaWidget.XMLTAG, loaded);

        Assert.NotNull(loaded.ViewDef);
        Assert.Equal("Sales", loaded.ViewDef.Caption);
    }
}
