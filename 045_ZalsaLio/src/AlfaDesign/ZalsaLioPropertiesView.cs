using System.Windows.Forms;

using AlfaCore;

using PrideRen;

using BellaTra;

namespace AlfaDesign;
/// <summary>
/// Properties view whose grid is a plain TorlafenPropertyGrid on the view's model source.
/// </summary>
public class AlfaDesignPropertiesView(AlfaModelSource aMS) : AlfaPropertiesView(aMS)
{
    protected override AlfaPropertyGrid CreatePropertyGrid() => new AlfaPropertyGrid(ms);
}
