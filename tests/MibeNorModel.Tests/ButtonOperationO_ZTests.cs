using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class ButtonOperationO_ZTests
{
    /// <summary>
    /// A report whose view holds a user-added Delete button changes objects; the usage check
    /// counted deletes and creates only under other names (ObjectDelete, ObjectCreate) that no
    /// button carries, so such a report was taken for one that uses no function.
    /// </summary>
    [Fact]
    public void ReportWithAUserAddedDeleteButtonIsSingleSource()
    {
        AlfaPresentationDef po = new AlfaPresentationDef();
        po.Buttons.Add(new AlfaButton { Operation = ButtonOperation.Delete });
        AlfaViewDef view = new AlfaViewDef();
        view.PresentationObjects.Add(po);

        Assert.Equal(FunctionUsageType.SingleSource, new AlfaReport { ViewDef = view }.GetUsageType());
    }
}
